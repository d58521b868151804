/*
 * Drives a menu that lists terminals and leaves the current shipments at the chosen one. A toggle
 * message supplies the shipments and opens or closes the menu, and the Load command fetches
 * terminals once. Picking a terminal runs one server call per shipment, then reports the combined
 * outcome through messages.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Controls;
using Cyritia.Main.Mobile.Driver.CoreFunctionality;
using Cyritia.Main.Mobile.Driver.DataMobile;
using Cyritia.Main.Mobile.Driver.Messages;
using Cyritia.Main.Mobile.Driver.Models;
using Hub = Cyritia.Main.Mobile.Driver.Models.Hub;

namespace Cyritia.Main.Mobile.Driver.ViewModels;

public class LeaveAtTerminalViewModel : BaseMenuViewModel
{
    public Command<Hub> LeaveAtTerminalCommand { get; set; }

    public List<Shipment> Shipments { get; set; } = [];
    List<Hub> Terminals { get; set; } = [];

    public LeaveAtTerminalViewModel(string menuId) : base()
    {
        LeaveAtTerminalCommand = new Command<Hub>(OnLeaveAtTerminalCommand);

        Load = new Command(() =>
        {
            // Fetches only while the list is empty, so an empty result is retried on the next
            // Load; TerminalModels is recomputed on each read, so its change is raised by hand.
            if (Terminals.Count == 0)
            {
                Terminals = DataContainer.GetHubsDistanceAndUse(false, "LeaveAtTerminalViewModel", PersistentData.ACD_Guid);
                OnPropertyChanged(nameof(TerminalModels));
            }
                
        });

        WeakReferenceMessenger.Default.Register<ToggleLeaveAtTerminalMenuMessage>(this, (r, m) =>
        {
            // Shipments are replaced on every message, but only a matching menu id toggles this
            // menu.
            Shipments = m.Value.Item2;
            if (m.Value.Item1 == menuId)
                ToggleMenu(m.Value.Item3);
            
        });
    }

    public List<MenuListModel> TerminalModels => new List<MenuListModel> {
        new MenuListModel {
            Title = Util.GetLocalized("Common_Terminals"),
            MenuItems = new ObservableCollection<MenuItemModel>(Terminals.Select(CreateTerminalMenuItem))
        }
    };


    private async void OnLeaveAtTerminalCommand(Hub hub)
    {
        Storage.SaveAndUpdateRecentHubs(hub.HUB_Id, hub.OFF_Id, "LeaveAtTerminalViewModel");
        int res_off_id = PersistentData.RES_OFF_Id;
        int res_id = PersistentData.RES_Id;
        int vhc_id = PersistentData.VHC_Id;

        // Select is lazy, so the server calls start only when Task.WhenAll enumerates it, after
        // the menu has closed and the started messages are sent.
        IEnumerable<Task<bool>> leaveTasks = Shipments.Select(shi => Task.Run(() =>
            ServerProxy.SynchronizeWorker.LeaveAtTerminal(shi, hub.HUB_Id, hub.OFF_Id, res_off_id, res_id, vhc_id)));

        WeakReferenceMessenger.Default.Send(new LeaveAtTerminalStartedMessage(true));
        WeakReferenceMessenger.Default.Send(new ClearSelectionMessage(this));

        IsOpen = false;
        bool[] results = await Task.WhenAll(leaveTasks);
        // True only if every shipment succeeded; with no shipments, All returns true.
        bool result = results.All(r => r);

        WeakReferenceMessenger.Default.Send(new LeaveAtTerminalDoneMessage(result));
    }

    private MenuItemModel CreateTerminalMenuItem(Hub term)
    {
        return new MenuItemModel()
        {
            PrimaryText = term?.HUB_Name,
            SecondaryText = term?.SecondaryText,
            Command = LeaveAtTerminalCommand,
            CommandParameter = term
        };
    }
}
