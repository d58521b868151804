using System.Windows.Input;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Cyritia.Main.Mobile.Driver.Models
{
    /// <summary>
    /// Menu entry bound by a menu view; nullable styling properties mean unset, leaving the view's
    /// own default in place.
    /// </summary>
    public class MenuItemModel
    {
        /// <summary>
        /// The text of the Menu item. A secondary text line would be in grey.
        /// </summary>
        public string PrimaryText { get; set; }

        /// <summary>
        /// The font size for the primary text.
        /// </summary>
        public double? FontSize { get; set; }

        public string FontFamily { get; set; }

        public FontAttributes? FontAttribute { get; set; }

        /// <summary>
        /// Sets the secondary text of the menu item. This would be in grey.
        /// </summary>
        public string SecondaryText { get; set; }

        public double? SecondaryFontSize { get; set; }

        public string SecondaryFontFamily { get; set; }

        public FontAttributes? SecondaryFontAttribute { get; set; }

        /// <summary>
        /// Invoked with CommandParameter when the entry is chosen; it may be null for entries that
        /// only show text.
        /// </summary>
        public ICommand Command { get; set; }

        public object CommandParameter { get; set; }

        public string TertiaryText { get; set; }

        public Color TertiaryTextColor { get; set; }

        /// <summary>
        /// Null is distinct from false here, so a missing value leaves enabled state to the view.
        /// </summary>
        public bool? IsEnabled { get; set; }

        public LineBreakMode? PrimaryTextLineBreak { get; set; }
    }
}
