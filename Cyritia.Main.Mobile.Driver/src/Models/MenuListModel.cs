using System.Collections.ObjectModel;

namespace Cyritia.Main.Mobile.Driver.Models
{
    /// <summary>
    /// Header and items for one menu; the constructor gives a readable header without any setup.
    /// </summary>
    public class MenuListModel
    {
        /// <summary>
        /// The list of menu items that will be shown.
        /// </summary>
        public ObservableCollection<MenuItemModel> MenuItems { get; set; }

        /// <summary>
        /// Sets the header, optional.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Sets the font size for the header.
        /// </summary>
        public double FontSize { get; set; }

        /// <summary>
        /// Sets the font family for the header.
        /// </summary>
        public string FontFamily { get; set; }

        /// <summary>
        /// Not set by the constructor, so it stays at the enum's default value.
        /// </summary>
        public Microsoft.Maui.Controls.FontAttributes FontAttribute { get; set; }

        /// <summary>
        /// Defaults of 16 and bold Roboto apply until a caller overrides them after construction.
        /// </summary>
        public MenuListModel()
        {
            this.FontSize = 16;
            this.FontFamily = CyritiaFonts.RobotoBold;
        }
    }
}
