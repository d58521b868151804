/*
 * Holds a page's text, default flag, button list and optional close button as plain settable
 * state; Buttons starts as an empty list but can be replaced.
 */
using MvvmHelpers;
using System.Collections.Generic;

namespace Cyritia.Main.Mobile.Driver.CoreFunctionality.Shipments.Designs
{
    public class Page
    {
        private List<Button> _buttons = new List<Button>();
        /// <summary>
        /// Text is null until assigned, since the field has no initializer.
        /// </summary>
        private string _text;

        private bool _default;

        private Button? _closeButton;

        public Button? CloseButton
        {
            get { return _closeButton; }
            set { _closeButton = value; }
        }

        public bool Default
        {
            get { return _default; }
            set { _default = value; }
        }

        public string Text
        {
            get { return _text; }
            set { _text = value; }
        }

        public List<Button> Buttons
        {
            get { return _buttons; }
            set { _buttons = value; }
        }
    }
}
