/*
 * Declares a DatePicker subtype that adds no members or behavior of its own.
 */
using Microsoft.Maui.Controls;

namespace Cyritia.Main.Mobile.Driver.Renderers
{
    public class BorderlessDatePicker : DatePicker
    {
        public BorderlessDatePicker() : base()
        {
        }
    }
}
