/*
 * The menu takes its shipments from a ToggleTransferMenuMessage that carries its menu id. It lists
 * the active vehicles and the active employees from the data container as entries. Choosing an
 * entry starts one transfer per shipment through the synchronize worker, then clears the selection
 * and closes the menu. ResourcesModels builds new lists each time it is read.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.Messaging;
using Cyritia.Main.Mobile.Driver.CoreFunctionality;
using Cyritia.Main.Mobile.Driver.Messages;
using Cyritia.Main.Mobile.Driver.Models;
using Shipment = Cyritia.Main.Mobile.Driver.DataMobile.Shipment;
using Vehicle = Cyritia.Main.Mobile.SyncData.Vehicle;
using Resource = Cyritia.Main.Mobile.SyncData.Resource;

namespace Cyritia.Main.Mobile.Driver.ViewModels;

/// <summary>
/// Menu that hands the selected shipments over to another vehicle or driver.
/// </summary>
public class TransferShipmentMenuViewModel : BaseMenuViewModel
{
    /// <summary>
    /// Set only by the toggle message. Until then it is empty, so an entry transfers nothing.
    /// </summary>
    public Shipment[] Shipments { get; set; } = [];

    public TransferShipmentMenuViewModel(string menuId) : base()
    {
        // Load only raises the change, so the view reads ResourcesModels again and gets the
        // container's current vehicles and employees.
        Load = new Command(() => OnPropertyChanged(nameof(ResourcesModels)));

        WeakReferenceMessenger.Default.Register<ToggleTransferMenuMessage>(this, (r, m) =>
        {
            // Messages carrying another menu's id are ignored.
            if (m.Value.Item1 != menuId)
                return;
            // Stored before ToggleMenu, so any entry chosen afterwards acts on this message's
            // shipments.
            Shipments = m.Value.Item2;
            ToggleMenu(m.Value.Item3);
        });
    }

    public List<MenuListModel> ResourcesModels => new List<MenuListModel>
    {
        new MenuListModel
        {
            Title = Util.GetLocalized("Common_Vehicles"),
            MenuItems = new ObservableCollection<MenuItemModel>(DataContainer.Vehicles.Where(v => v.VHC_Active).Select(v => new MenuItemModel
            {
                PrimaryText = v.VHC_Name,
                SecondaryText = v.VHC_Number,
                Command = new Command(() => Transfer(shi => ServerProxy.SynchronizeWorker.TransferShipment(shi, v)))
            }))
        },
        new MenuListModel
        {
            Title = Util.GetLocalized("Common_Employees"),
            MenuItems = new ObservableCollection<MenuItemModel>(DataContainer.Resources.Where(res => res.RES_Active).Select(res => new MenuItemModel
            {
                PrimaryText = res.RES_Name,
                SecondaryText = res.RES_ShortId,
                Command = new Command(() => Transfer(shi => ServerProxy.SynchronizeWorker.TransferShipment(shi, res)))
            }))
        }
    };

    /// <summary>
    /// Each shipment is transferred with its own server call; the menu closes and the selection is
    /// cleared while the calls run. The shipments leave this device with the next sync.
    /// </summary>
    private async void Transfer(Func<Shipment, bool> transfer)
    {
        // ToList starts every task here, before the selection is cleared and the menu is closed.
        var tasks = Shipments.Select(shi => Task.Run(() => transfer(shi))).ToList();
        WeakReferenceMessenger.Default.Send(new ClearSelectionMessage(this));
        IsOpen = false;
        await Task.WhenAll(tasks);
    }
}
