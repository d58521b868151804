/*
 * Runs the driver app's scan start flow. Choosing pickup or delivery opens a destination menu with
 * the customer location and the terminal hubs. A hub choice leads to a scan type choice, which is
 * skipped when exactly one type is permitted, then to an optional comment step, and finally to
 * ActiveScanPage with the chosen values. Direction, scan type, hub id and comment sit in private
 * fields shared by these steps, so each step relies on the earlier ones having set them. The last
 * pickup and delivery choices are saved to Storage so the StartLatest commands can jump straight
 * to the type-and-hub step, and a separate path starts a load carrier scan.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Cyritia.Main.Mobile.Driver.CoreFunctionality;
using static Cyritia.Main.Mobile.Driver.CoreFunctionality.Util.Enums;
using Cyritia.Main.Mobile.Driver.Messages;
using Cyritia.Main.Mobile.Driver.Models;
using Cyritia.Main.Mobile.Driver.Services;
using Cyritia.Main.Mobile.SyncData;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Application = Microsoft.Maui.Controls.Application;
using Command = Microsoft.Maui.Controls.Command;
using Exception = System.Exception;
using Microsoft.Maui.Graphics;

namespace Cyritia.Main.Mobile.Driver.ViewModels
{
    public class ScanViewModel : BaseViewModel
    {
        /// <summary>
        /// Set before each flow starts and read by the menu texts, the comment permission check and
        /// the navigation parameters.
        /// </summary>
        ScanDirectionType _selectedScanDirectionType;
        string _scanComment;
        string? _loadCarrierId;
        ScanType _scanType;
        /// <summary>
        /// Chosen hub: 0 stands for the customer location, as passed by ChooseScanTypeCommand, and
        /// any value above 0 is a terminal.
        /// </summary>
        int _HUB_Id;

        bool _scanCommentMenuOpen;
        bool _scanDestinationMenuOpen;
        bool _scanTypeMenuOpen;
        bool _loadCarrierMenuOpen;

        public Command ScanPickupCommand { get; }
        public Command ScanDeliveryCommand { get; }
        /// <summary>
        /// Replays the last saved pickup type and hub and skips the destination and type menus; the
        /// comment step still applies.
        /// </summary>
        public ICommand StartLatestPickup => new AsyncRelayCommand(async () =>
        {
            _selectedScanDirectionType = ScanDirectionType.Pickup;
            _scanType = Storage.LastScanPickupType;
            _HUB_Id = Storage.LastScanPickupHub;
            await OnScanTypeAndHUBSelected(_scanType);
        });
        /// <summary>
        /// Delivery counterpart of StartLatestPickup, read from the delivery slots in Storage.
        /// </summary>
        public ICommand StartLatestDelivery => new AsyncRelayCommand(async () =>
        {
            _selectedScanDirectionType = ScanDirectionType.Delivery;
            _scanType = Storage.LastScanDeliveryType;
            _HUB_Id = Storage.LastScanDeliveryHub;
            await OnScanTypeAndHUBSelected(_scanType);
        });
        public Command ChooseScanTypeCommand { get; }

        /// <summary>
        /// Any saved type other than Package is shown as Shipment.
        /// </summary>
        public string LatestPickupScanType => Storage.LastScanPickupType != ScanType.Package ? Util.GetLocalized("Scan_Text_Status_Type_Shipment") : Util.GetLocalized("Scan_Text_Status_Type_Package");
        public string LatestDeliveryScanType => Storage.LastScanDeliveryType != ScanType.Package ? Util.GetLocalized("Scan_Text_Status_Type_Shipment") : Util.GetLocalized("Scan_Text_Status_Type_Package");
        /// <summary>
        /// A saved hub id above 0 shows that hub's name, or null if DataContainer.Hubs has no
        /// match; 0 or below shows the customer location text.
        /// </summary>
        public string LatestPickupHub => Storage.LastScanPickupHub > 0 ? (DataContainer.Hubs.FirstOrDefault(hub => hub.HUB_Id == Storage.LastScanPickupHub)?.HUB_Name) : Util.GetLocalized("Scan_Text_LocationCustomerPickup");
        public string LatestDeliveryHub => Storage.LastScanDeliveryHub > 0 ? (DataContainer.Hubs.FirstOrDefault(hub => hub.HUB_Id == Storage.LastScanDeliveryHub)?.HUB_Name) : Util.GetLocalized("Scan_Text_LocationCustomerDelivery");

        public string ScanCommentTitle => Storage.ScanScanCommentName;

        /// <summary>
        /// Setting this also sends ScanCommentMenuOpenMessage through SetProperty's callback, and
        /// OnBeginScan reads the flag to decide whether a comment belongs to the scan.
        /// </summary>
        public bool ScanCommentMenuOpen { get => _scanCommentMenuOpen; set => SetProperty(ref _scanCommentMenuOpen, value, () => WeakReferenceMessenger.Default.Send(new ScanCommentMenuOpenMessage(value))); }
        public bool ScanDestinationMenuOpen { get => _scanDestinationMenuOpen; set => SetProperty(ref _scanDestinationMenuOpen, value); }
        public bool ScanTypeMenuOpen { get => _scanTypeMenuOpen; set => SetProperty(ref _scanTypeMenuOpen, value); }
        public bool LoadCarrierMenuOpen { get => _loadCarrierMenuOpen; set => SetProperty(ref _loadCarrierMenuOpen, value, () => WeakReferenceMessenger.Default.Send(new LoadCarrierMenuOpenMessage(value))); }
        /// <summary>
        /// True once a LoadCarrierResultMessage has delivered a non-blank id.
        /// </summary>
        public bool LoadCarrierScanEnabled => !string.IsNullOrWhiteSpace(_loadCarrierId);
        public bool LoadCarrierPermission => Storage.LoadCarrierPermission;
        public string ScanDestinationMenuTitle => _selectedScanDirectionType == ScanDirectionType.Pickup ? Util.GetLocalized("Scan_Text_ChoosePickup") : Util.GetLocalized("Scan_Text_ChooseDelivery");
        public string ScanDestinationMenuCustomerText => _selectedScanDirectionType == ScanDirectionType.Pickup ? Util.GetLocalized("Scan_Btn_PickupCustomer") : Util.GetLocalized("Scan_Btn_DeliveryCustomer");

        /// <summary>
        /// Rebuilt on every read, so raising a change for Terminals makes the view pick up the
        /// current direction text and hub list. The first group holds the customer entry, which
        /// goes through ChooseScanTypeCommand with hub 0; the second holds one entry per hub
        /// returned by DataContainer, each passing its own HUB and OFF ids.
        /// </summary>
        public List<MenuListModel> Terminals => [
            new()
            {
                Title = Util.GetLocalized("Scan_Text_LocationCustomer"),
                MenuItems = new ObservableCollection<MenuItemModel>([ new MenuItemModel(){
                            PrimaryText = ScanDestinationMenuCustomerText,
                            Command = ChooseScanTypeCommand
                        } ]),
            },
            new()
            {
                Title = Util.GetLocalized("Common_Terminals"),
                MenuItems = new ObservableCollection<MenuItemModel>(DataContainer.GetHubsDistanceAndUse(true, "ScanViewModel", PersistentData.ACD_Guid).Select(hub => new MenuItemModel() {
                        PrimaryText = hub?.HUB_Name ?? null,
                        SecondaryText = hub?.SecondaryText ?? null,
                        Command = new Command(async () => await OnChooseScanTypeCommand(hub!.HUB_Id, hub!.OFF_Id))
                    }))
            }
        ];

        /// <summary>
        /// Each of these expression-bodied command properties creates a new command object on every
        /// read.
        /// </summary>
        public ICommand BeginScan => new AsyncRelayCommand(OnBeginScan);
        public ICommand FillLoadCarrier => new AsyncRelayCommand(OnFillLoadCarrier);
        public ICommand OnPackageSelected => new AsyncRelayCommand(() => OnScanTypeAndHUBSelected(ScanType.Package));
        public ICommand OnFreightBillSelected => new AsyncRelayCommand(() => OnScanTypeAndHUBSelected(ScanType.Shipment));
        public ICommand OnCloseDestinationMenu => new Command(() => ScanDestinationMenuOpen = false);
        public ICommand OnCloseScanTypeMenu => new Command(() => ScanTypeMenuOpen = false);
        public ICommand OnCloseCommentMenu => new Command(() => ScanCommentMenuOpen = false);
        public ICommand OnToggleLoadCarrierMenu => new Command(() => LoadCarrierMenuOpen = !LoadCarrierMenuOpen);

        private Cyritia.Main.Mobile.Driver.Services.IKeyboardService? _keyboardService;
        /// <summary>
        /// Resolved from DependencyService on first read and cached; a null result is looked up
        /// again on the next read.
        /// </summary>
        public Cyritia.Main.Mobile.Driver.Services.IKeyboardService? KeyboardService
        {
            get
            {
                if (_keyboardService == null)
                {
                    _keyboardService = DependencyService.Get<Cyritia.Main.Mobile.Driver.Services.IKeyboardService>();
                }

                return _keyboardService;
            }
        }

        public ScanViewModel()
        {
            ScanPickupCommand = new Command(() => OnScanCommand(ScanDirectionType.Pickup));
            ScanDeliveryCommand = new Command(() => OnScanCommand(ScanDirectionType.Delivery));
            ChooseScanTypeCommand = new Command(async () => await OnChooseScanTypeCommand(0, 0));

            // Weak registration, so the messenger does not keep this view model alive; the comment
            // is only stored here until OnBeginScan decides whether to use it.
            WeakReferenceMessenger.Default.Register<ScanCommentResultMessage>(this, (r, m) => _scanComment = m.Value);

            WeakReferenceMessenger.Default.Register<LoadCarrierResultMessage>(this, (r, m) =>
            {
                _loadCarrierId = m.Value;
                // Raised by hand because LoadCarrierScanEnabled is computed from the field and has
                // no setter of its own.
                OnPropertyChanged("LoadCarrierScanEnabled");
            });
        }

        /// <summary>
        /// Re-announces values read from Storage, which may have changed while the page was hidden.
        /// </summary>
        public void OnAppearing()
        {
            OnPropertyChanged("LoadCarrierPermission");
            OnPropertyChanged("ScanCommentTitle");

            Storage.OnPropertyChanged("LastScanPickupAvailable");
            Storage.OnPropertyChanged("LastScanDeliveryAvailable");
        }

        public async Task CheckCanScan()
        {
            await Util.GrantMe(new Permissions.Camera(), false);
        }

        void OnScanCommand(ScanDirectionType scanDirectionType)
        {
            // Direction is set before Terminals and the title are refreshed, since both texts
            // depend on it.
            _selectedScanDirectionType = scanDirectionType;

            OnPropertyChanged("Terminals");
            OnPropertyChanged(nameof(ScanDestinationMenuTitle));

            ScanDestinationMenuOpen = true;
        }

        public async Task OnChooseScanTypeCommand(int HUB_Id, int OFF_Id)
        {
            _HUB_Id = HUB_Id;

            // Records every choice as recent, including the customer entry with ids 0 and 0.
            Storage.SaveAndUpdateRecentHubs(HUB_Id, OFF_Id, "ScanViewModel");

            bool freightBillScanningPermission = ServerProxy.DataContainer.GetSetting("FreightBillScanningPermission", true);
            bool packageScanningPermission = ServerProxy.DataContainer.GetSetting("PackageScanningPermission", true);

            // Exactly one true permission picks that type directly: freight bill only gives
            // Shipment, package only gives Package. Both true or both false open the type menu
            // instead.
            if ((freightBillScanningPermission && !packageScanningPermission) || (!freightBillScanningPermission && packageScanningPermission))
            {
                await OnScanTypeAndHUBSelected(freightBillScanningPermission ? ScanType.Shipment : ScanType.Package);
            }
            else
            {
                ScanTypeMenuOpen = true;
            }
        }

        public async Task OnScanTypeAndHUBSelected(ScanType scanType)
        {
            _scanType = scanType;

            // Decides whether to show the comment step. At a hub (id above 0) a pickup checks the
            // departure permission and a delivery checks the arrival permission; at the customer
            // (id 0) they check the pickup and delivery permissions. Without the permission the
            // scan starts at once, so a pickup at hub 5 with no departure permission calls
            // OnBeginScan directly. A negative id matches neither test and reaches the comment
            // step.
            switch (_selectedScanDirectionType)
            {
                case ScanDirectionType.Pickup:
                    if ((_HUB_Id > 0 && !Storage.ScanScanCommentDeparturePermission) || (_HUB_Id == 0 && !Storage.ScanScanCommentPickupPermission))
                    {
                        await OnBeginScan();
                        return;
                    }
                    break;
                case ScanDirectionType.Delivery:
                    if ((_HUB_Id > 0 && !Storage.ScanScanCommentArrivalPermission) || (_HUB_Id == 0 && !Storage.ScanScanCommentDeliveryPermission))
                    {
                        await OnBeginScan();
                        return;
                    }
                    break;
                case ScanDirectionType.Arrival:
                    if (!Storage.ScanScanCommentArrivalPermission)
                    {
                        await OnBeginScan();
                        return;
                    }
                    break;
                case ScanDirectionType.Departure:
                    if (!Storage.ScanScanCommentDeparturePermission)
                    {
                        await OnBeginScan();
                        return;
                    }
                    break;
            }

            // Reached only when a comment is permitted: a modal is popped, camera permission is
            // requested, then the comment menu opens and the scan starts later through BeginScan.
            await Util.PopModal(-1, true);

            await CheckCanScan();

            ScanCommentMenuOpen = true;
        }

        public async Task OnBeginScan()
        {
            // Only a comment from this scan's own comment step is sent; the menu is open exactly
            // when that step was shown.
            var scanComment = ScanCommentMenuOpen ? _scanComment : null;
            // Only pickup and delivery choices are saved for the StartLatest commands; other
            // directions leave Storage unchanged.
            if (_selectedScanDirectionType == ScanDirectionType.Pickup)
            {
                Storage.LastScanPickupType = _scanType;
                Storage.LastScanPickupHub = _HUB_Id;

                Storage.OnPropertyChanged("LastScanPickupAvailable");
            }
            else if (_selectedScanDirectionType == ScanDirectionType.Delivery)
            {
                Storage.LastScanDeliveryType = _scanType;
                Storage.LastScanDeliveryHub = _HUB_Id;

                Storage.OnPropertyChanged("LastScanDeliveryAvailable");
            }

            // Both sides are announced because the displayed texts read Storage directly.
            OnPropertyChanged("LatestPickupHub");
            OnPropertyChanged("LatestDeliveryHub");

            OnPropertyChanged("LatestPickupScanType");
            OnPropertyChanged("LatestDeliveryScanType");

            // The comment was captured above while this flag was still true; once the menu closes,
            // the same check would yield null.
            if (ScanCommentMenuOpen)
            {
                ScanCommentMenuOpen = false;
                await Task.Delay(500);
            }

            // Menus close in the order comment, type, destination, with 500 ms pauses after the
            // comment menu (when open) and after the type menu.
            ScanTypeMenuOpen = false;
            await Task.Delay(500);
            ScanDestinationMenuOpen = false;

            // Route parameters for ActiveScanPage; ScanComment is null when no comment step ran.
            var param = new Dictionary<string, object>
            {
                { "ScanType", _scanType },
                { "HUB_Id" , _HUB_Id },
                { "ScanComment" , scanComment },
                { "ScanDirectionType", _selectedScanDirectionType }
            };

            // Shell navigation runs through MainThread so it executes on the UI thread wherever
            // this continuation resumes.
            await MainThread.InvokeOnMainThreadAsync(async () => {
                await Shell.Current.GoToAsync($"ActiveScanPage", true, param);
            });
        }

        /// <summary>
        /// Starts a load carrier scan with Package type, the LoadCarrier direction and the id from
        /// the last LoadCarrierResultMessage, bypassing the destination, type and comment steps.
        /// </summary>
        public async Task OnFillLoadCarrier()
        {
            // Closing the menu also sends LoadCarrierMenuOpenMessage with false, and the pause
            // comes before navigation.
            if (LoadCarrierMenuOpen)
            {
                LoadCarrierMenuOpen = false;
                await Task.Delay(500);
            }

            var param = new Dictionary<string, object>
            {
                { "ScanType", ScanType.Package },
                { "ScanDirectionType" , ScanDirectionType.LoadCarrier },
                { "LCA_ReferenceId" , _loadCarrierId }
            };

            await MainThread.InvokeOnMainThreadAsync(async () => {
                await Shell.Current.GoToAsync($"ActiveScanPage", true, param);
            });
        }
    }
}
