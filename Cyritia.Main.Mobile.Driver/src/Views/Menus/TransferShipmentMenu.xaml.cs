/*
 * Bottom menu bound to a TransferShipmentMenuViewModel built from a given id.
 */
using static Cyritia.Main.AdjustedTime.Time;
using Cyritia.Main.Mobile.Driver.Models;
using Cyritia.Main.Mobile.Driver.ViewModels;

namespace Cyritia.Main.Mobile.Driver.Views.Menus;

public partial class TransferShipmentMenu : BottomMenuView
{
    private TransferShipmentMenuViewModel _vm;
    public TransferShipmentMenu(string id)
    {
        InitializeComponent();
        // The chained assignment makes the field and BindingContext hold the same instance.
        BindingContext = _vm = new TransferShipmentMenuViewModel(id);
    }
    
    /// <summary>
    /// Chains with an empty string, so the view model never receives a null id.
    /// </summary>
    public TransferShipmentMenu() : this("")
    {
        
    }
}
