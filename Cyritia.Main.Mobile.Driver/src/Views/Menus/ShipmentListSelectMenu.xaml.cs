/*
 * Bottom menu whose markup is built and then bound to its own new ShipmentListSelectViewModel.
 */
using Cyritia.Main.Mobile.Driver.ViewModels;

namespace Cyritia.Main.Mobile.Driver.Views.Menus;

public partial class ShipmentListSelectMenu : BottomMenuView
{
    public ShipmentListSelectMenu()
    {
        InitializeComponent();
        BindingContext = new ShipmentListSelectViewModel();
    }
}
