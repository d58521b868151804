/*
 * Bottom menu view whose XAML is compiled at build time and loaded on construction.
 */
using Microsoft.Maui.Controls.Xaml;

namespace Cyritia.Main.Mobile.Driver.Views.Menus
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RejectShipmentMenu : BottomMenuView
    {
        public RejectShipmentMenu()
        {
            // Builds the controls declared in the paired XAML markup.
            InitializeComponent();
        }
    }
}
