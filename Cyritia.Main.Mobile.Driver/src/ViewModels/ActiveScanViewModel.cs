/*
 * Runs one scanning session. Barcode text from the camera, a scanner or the search box becomes a
 * row in ScanItems, and the lookup is handed to ScanHandler in the background. NewScanComplete
 * merges each result into the rows, plays a sound and keeps package scan flags in step. Page query
 * properties set the direction, scan type, comment, load carrier reference and hub, and Init waits
 * for them before it builds the ScanHandler. Ending the session goes through the missing-packages
 * menu, the assignment-list question and OnHandleRequiredActionsCommand, which either navigates
 * back or opens ActionPage for a proof of delivery. A PodSavedMessage then attaches the scans to
 * that proof and queues it for sync. App.BlockNavigation is set for the whole session and cleared
 * before each navigation away.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using Cyritia.Main.Mobile.Driver.CoreFunctionality;
using static Cyritia.Main.Mobile.Driver.CoreFunctionality.Util.Enums;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.Managers;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.Scanning;
using Cyritia.Main.Mobile.Driver.DataMobile;
using Cyritia.Main.Mobile.Driver.Messages;
using Cyritia.Main.Mobile.Driver.Models;
using Cyritia.Main.Mobile.Driver.Views;
using Cyritia.Main.Mobile.SyncData;
using BarcodeScanning;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Newtonsoft.Json;
using Sentry;
using IMessenger = CommunityToolkit.Mvvm.Messaging.IMessenger;
using Microsoft.Maui.Devices;
using Task = System.Threading.Tasks.Task;
using Hub = Cyritia.Main.Mobile.SyncData.Hub;
using ScanDamage = Cyritia.Main.Mobile.Driver.DataMobile.ScanDamage;
using ShipmentPackageScan = Cyritia.Main.Mobile.SyncData.ShipmentPackageScan;
using ShipmentPodType = Cyritia.Main.Mobile.SyncData.ShipmentPodType;
using ScanResult = Cyritia.Main.Mobile.Driver.CoreFunctionality.Util.Enums.ScanResult;

namespace Cyritia.Main.Mobile.Driver.ViewModels;

[QueryProperty(nameof(ScanDirectionType), nameof(ScanDirectionType))]
[QueryProperty(nameof(ScanType), nameof(ScanType))]
[QueryProperty(nameof(ScanComment), nameof(ScanComment))]
[QueryProperty(nameof(LCA_ReferenceId), nameof(LCA_ReferenceId))]
[QueryProperty(nameof(HUB_Id), nameof(HUB_Id))]
public class ActiveScanViewModel : BaseViewModel
{
    /// <summary>
    /// Created in Init and set to null in Dispose. Every member that reads it, such as
    /// ShowQuestionPrintAssignmentList, RegisterNewScan's lookup and the undo methods, needs Init
    /// to have finished first.
    /// </summary>
    private ScanHandler _scanHandler;

    private ScanDirectionType _scanDirectionType;

    public ScanDirectionType ScanDirectionType
    {
        get => _scanDirectionType;
        set
        {
            // The callback runs only when the value really changes, and it raises the four
            // properties that are derived from the direction.
            SetProperty(ref _scanDirectionType, value, () =>
            {
                OnPropertyChanged(nameof(ScanDirectionTypeString));
                OnPropertyChanged(nameof(ScanLocation));
                OnPropertyChanged(nameof(CameraTopTextOverlay));
                OnPropertyChanged(nameof(FillLoadCarrier));
            });
        }
    }

    /// <summary>
    /// True only for the LoadCarrier direction. When true, GetPackageMenu disables undo for single
    /// packages.
    /// </summary>
    public bool FillLoadCarrier => ScanDirectionType == ScanDirectionType.LoadCarrier;

    /// <summary>
    /// The resource key is built from the enum name, so Pickup reads
    /// "Scan_Text_Status_Direction_Pickup".
    /// </summary>
    public string ScanDirectionTypeString => Util.GetLocalized("Scan_Text_Status_Direction_" + ScanDirectionType.ToString());

    /// <summary>
    /// One row per scanned text. Rows are removed again on undo, when a scan is merged into an
    /// earlier row of the same shipment, and when no scan data is left.
    /// </summary>
    public ObservableCollection<ScanItemViewModel> ScanItems { get; } = new ObservableCollection<ScanItemViewModel>();
    /// <summary>
    /// Menu is the shipment row menu, PackageMenu is the menu for one package, and
    /// MissingPackagesMenu is shown when a package scan ends with packages still unscanned.
    /// </summary>
    public MenuViewModel Menu { get; } = new MenuViewModel();
    public MenuViewModel PackageMenu { get; } = new MenuViewModel();
    public MenuViewModel MissingPackagesMenu { get; } = new MenuViewModel();

    /// <summary>
    /// All five conditions must hold: the permission, the Pickup direction, a hub, a batch in the
    /// scan handler and at least one completed scan.
    /// </summary>
    public bool ShowQuestionPrintAssignmentList => Storage.PrintAssignmentListPermission && _scanDirectionType == ScanDirectionType.Pickup && _scanHandler.HUB_Id > 0 && _scanHandler.BatchId > 0 && _scanHandler.CompletedScans.Count > 0;

    public bool HasBTScanner => Storage.UseBTScanner;

    /// <summary>
    /// Shipment ids whose early-pickup warning has already been shown in this session, so that each
    /// shipment warns at most once.
    /// </summary>
    private HashSet<int> SHI_IdsEarlypickupWarningNoticed = new();

    private ScanType _scanType;

    public ScanType ScanType
    {
        get => _scanType;
        set
        {
            SetProperty(ref _scanType, value, () =>
            {
                // ScanLocation also depends on ScanType, so it is raised here as well.
                OnPropertyChanged(nameof(ScanTypeString));
                OnPropertyChanged(nameof(ScanLocation));
            });
        }
    }

    public string ScanTypeString => Util.GetLocalized($"Scan_Text_Status_Type_{ScanType}");

    /// <summary>
    /// The in-use title carries the carrier's package count. The count argument is null while no
    /// carrier is loaded.
    /// </summary>
    public string LoadCarrierInUseTitle => Util.GetLocalized("Scan_Menu_LoadCarrierInUse", LoadCarrier?.PAC_Count.ToString());

    private string _scanComment;
    public string ScanComment
    {
        get => _scanComment;
        set => SetProperty(ref _scanComment, value);
    }

    private string _loadCarrierId;
    /// <summary>
    /// Exposed under the query name LCA_ReferenceId. PrepareLoadCarrier and ResetLoadCarrier do
    /// nothing while it is blank.
    /// </summary>
    public string LCA_ReferenceId
    {
        get => _loadCarrierId;
        set => SetProperty(ref _loadCarrierId, value);
    }

    private string _printAssignmentListTitle;
    public string PrintAssignmentListTitle
    {
        get => _printAssignmentListTitle;
        set => SetProperty(ref _printAssignmentListTitle, value);
    }

    private LoadCarrier _loadCarrier;
    /// <summary>
    /// Filled by PrepareLoadCarrier and ResetLoadCarrier, and passed into every lookup that
    /// RegisterNewScan starts.
    /// </summary>
    public LoadCarrier LoadCarrier
    {
        get => _loadCarrier;
        set => SetProperty(ref _loadCarrier, value, () =>
        {
            OnPropertyChanged(nameof(LoadCarrierInUseTitle));
        });
    }

    private bool _loadCarrierInUseMenuOpen;
    public bool LoadCarrierInUseMenuOpen
    {
        get => _loadCarrierInUseMenuOpen;
        set => SetProperty(ref _loadCarrierInUseMenuOpen, value);
    }

    private bool _printAssignmentListOpen;
    public bool PrintAssignmentListOpen
    {
        get => _printAssignmentListOpen;
        set => SetProperty(ref _printAssignmentListOpen, value);
    }

    private bool _isSendingPrintRequest;
    public bool IsSendingPrintRequest
    {
        get => _isSendingPrintRequest;
        set => SetProperty(ref _isSendingPrintRequest, value);
    }

    private bool _earlyPickupWarningVisible;
    public bool EarlyPickupWarningVisible
    {
        get => _earlyPickupWarningVisible;
        set => SetProperty(ref _earlyPickupWarningVisible, value);
    }

    private string _earlyPickupWarningText;
    public string EarlyPickupWarningText
    {
        get => _earlyPickupWarningText;
        set => SetProperty(ref _earlyPickupWarningText, value);
    }

    /// <summary>
    /// The hub that matches HUB_Id, looked up when HUB_Id changes. It stays null when no hub in
    /// DataContainer.Hubs has that id.
    /// </summary>
    private Hub _hub;

    private int _HUB_Id;
    public int HUB_Id
    {
        get => _HUB_Id;
        set => SetProperty(ref _HUB_Id, value, () =>
        {
            // value is the new id. With no match, FirstOrDefault leaves _hub null, and the hub
            // name in ScanLocation falls back to an empty string.
            _hub = DataContainer.Hubs.FirstOrDefault(x => x.HUB_Id == value);
            OnPropertyChanged(nameof(ScanLocation));
        });
    }

    /// <summary>
    /// A hub id of zero or less means a customer location. Its text is chosen only between Pickup
    /// and Delivery, so Arrival with HUB_Id 0 shows "Scan_Text_LocationCustomerDelivery".
    /// </summary>
    public string ScanLocation => _HUB_Id <= 0 ? Util.GetLocalized($"Scan_Text_LocationCustomer{(ScanDirectionType == ScanDirectionType.Pickup ? "Pickup" : "Delivery")}") : _hub?.HUB_Name ?? "";

    /// <summary>
    /// False when every row is OTHERRESORUCEBLOCKING, which includes the case of no rows at all.
    /// Otherwise any one of these is enough: a row with queries, Delivery with no hub or with a hub
    /// that has either POD-on-arrival flag, Arrival with such a hub, or LoadCarrier with the
    /// FillLoadCarrierPOD setting. For example, Delivery with HUB_Id 0 leaves _hub null, so the
    /// result is true as soon as one row is not blocking.
    /// </summary>
    private bool GoToActionPage => !ScanItems.All(x => x.OTHERRESORUCEBLOCKING) && (ScanItems.Any(x => x.ScanData?.OnlineDeliveryOrPackage?.QueryIds.Count > 0) || (_scanDirectionType == ScanDirectionType.Delivery && (_hub == null || _hub.HUB_OptionalPODOnArrival || _hub.HUB_ForcePODOnArrival)) || (_scanDirectionType == ScanDirectionType.Arrival && _hub != null && (_hub.HUB_OptionalPODOnArrival || _hub.HUB_ForcePODOnArrival)) || _scanDirectionType == ScanDirectionType.LoadCarrier && Storage.FillLoadCarrierPOD);

    public BarcodeFormats BarcodeSymbologies => Util.GetBarcodeOptions();

    private bool _pauseScanning;

    public bool PauseScanning
    {
        get => _pauseScanning;
        set => SetProperty(ref _pauseScanning, value);
    }

    /// <summary>
    /// Blocks the ScanHandler's thread in OnShipmentSelectionOnline until the user picks a
    /// shipment. Created unsignalled in Init and disposed in Dispose.
    /// </summary>
    public ManualResetEvent WaitHandler;

    /// <summary>
    /// A new Command is built on every get, and each one flips the load carrier in-use menu.
    /// </summary>
    public ICommand OnToggleLoadCarrierInUseMenuu
    {
        get
        {
            return new Command(() =>
            {
                this.LoadCarrierInUseMenuOpen = !this.LoadCarrierInUseMenuOpen;
            });
        }
    }

    public ICommand OnResetLoadCarrier => new Command(ResetLoadCarrier);

    /// <summary>
    /// A synchronous server call on the calling thread, made at the end of Init on its background
    /// task. The menu opens only when the active carrier already holds packages.
    /// </summary>
    public void PrepareLoadCarrier()
    {
        if (!string.IsNullOrWhiteSpace(LCA_ReferenceId))
        {
            var json = ServerProxy.SynchronizeWorker.GetActiveLoadCarrier(PersistentData.OFF_Id, LCA_ReferenceId);
            LoadCarrier = (LoadCarrier)ScanInterpreter.InterpretData(json, BinaryMessage.MessageTypes.GetActiveLoadCarrier);

            if (LoadCarrier?.PAC_Count > 0)
            {
                LoadCarrierInUseMenuOpen = true;
            }
        }
    }

    /// <summary>
    /// Asks the server to reset the carrier, replaces LoadCarrier with the interpreted reply and
    /// closes the in-use menu.
    /// </summary>
    public void ResetLoadCarrier()
    {
        if (!string.IsNullOrWhiteSpace(LCA_ReferenceId))
        {
            var json = ServerProxy.SynchronizeWorker.ResetLoadCarrier(PersistentData.OFF_Id, LCA_ReferenceId);
            LoadCarrier = (LoadCarrier)ScanInterpreter.InterpretData(json, BinaryMessage.MessageTypes.ResetLoadCarrier);
            this.LoadCarrierInUseMenuOpen = false;
        }
    }

    /// <summary>
    /// The constructor starts Init on the thread pool and does not wait for it. _scanHandler,
    /// WaitHandler and the menu commands are therefore unset until Init gets that far.
    /// </summary>
    public ActiveScanViewModel()
    {
        _ = Task.Run(async () =>
        {
            await this.Init();
        });
    }

    /// <summary>
    /// Starts with the localized hint. RegisterNewScan replaces it with the last scanned text.
    /// </summary>
    private string _placeholderText = Util.GetLocalized("Scan_Text_ScanPlaceHolder");

    public override async Task Init()
    {
        await base.Init();
        // The page's query (direction, type, hub, comment, load carrier) is applied on the main
        // thread right after this view model is made; the scan handler below waits for it.
        await MainThread.InvokeOnMainThreadAsync(() => { });
        // The camera is needed unless this is the iOS simulator or the device has its own hardware
        // scanner. The camera is shown only when that permission is granted.
        var deviceRequiresCamera = !(DeviceInfo.DeviceType == DeviceType.Virtual && DeviceInfo.Platform == DevicePlatform.iOS) && !HardwareManager.HasScanner;
        if (deviceRequiresCamera && await Util.GrantMe(new Permissions.Camera()))
        {
            this.ShowCamera = true;
        }

        // Stays set for the session. Every path that leaves the page clears it before it
        // navigates.
        App.BlockNavigation = true;

        // The scan handler is created with the HUB_Id and ScanDirectionType of the page's query.
        _scanHandler = new ScanHandler(this.ScanDirectionType, (int)_scanDirectionType, PersistentData.OFF_Id, this.HUB_Id, PersistentData.VHC_OFF_Id, PersistentData.VHC_Id, PersistentData.RES_OFF_Id, PersistentData.RES_Id);
        // Adapts the handler's untyped callback to the typed shipment list. The selection is
        // returned to the handler.
        _scanHandler.ShipmentSelectionCallback += (object shipments, object e) => this.OnShipmentSelectionOnline((List<ScanResultDelivery>)shipments);
        _scanHandler.ScanCompleted += this.NewScanComplete;
        WaitHandler = new ManualResetEvent(false);

        // The messenger throws when the same recipient registers twice for one message type, hence
        // the check. The handler is one-shot: it unregisters itself, attaches the scans, unblocks
        // navigation and goes back.
        if (!(WeakReferenceMessenger.Default as IMessenger).IsRegistered<PodSavedMessage>(this))
        {
            WeakReferenceMessenger.Default.Register<PodSavedMessage>(this, async (r, m) =>
            {
                WeakReferenceMessenger.Default.Unregister<PodSavedMessage>(this);
                this.AddScansToPODs(m.Value);
                App.BlockNavigation = false;
                await this.GoBack.ExecuteAsync(null);
            });
        }

        if (!(WeakReferenceMessenger.Default as IMessenger).IsRegistered<PrintAssignmentListMessage>(this))
        {
            // The reply to a print request. It clears the sending flag; true continues to the
            // required actions, and false reopens the dialog with the failure title.
            WeakReferenceMessenger.Default.Register<PrintAssignmentListMessage>(this, async (r, m) =>
            {
                IsSendingPrintRequest = false;
                if (m.Value)
                {
                    await OnHandleRequiredActionsCommand();
                }
                else
                {
                    PrintAssignmentListTitle = Util.GetLocalized("Scan_Print_AssignmentList_Failed");
                    PrintAssignmentListOpen = true;
                }
            });
        }

        // The default dialog title. It is overwritten with the failure text if a print reply
        // reports false.
        PrintAssignmentListTitle = Util.GetLocalized("Scan_Print_AssignmentList");

        Menu.OpenCommand = new Command<ScanItemViewModel>(OnOpenMenu);
        Menu.CloseCommand = new Command(OnCloseMenu);
        MissingPackagesMenu.OpenCommand = new Command(OnOpenMissingPackagesMenu);

        // Runs last, after the hub, direction and reference id of the query are in place.
        PrepareLoadCarrier();
    }

    public override void Dispose(bool disposing)
    {
        // After disposal the scan handler is gone, so no further scan or undo can run on this
        // instance.
        base.Dispose(disposing);
        if (disposing)
        {
            WeakReferenceMessenger.Default.Unregister<PodSavedMessage>(this);
            WaitHandler.Dispose();
            _scanHandler.ScanCompleted -= this.NewScanComplete;
            _scanHandler.ShipmentSelectionCallback -= (object shipments, object e) => this.OnShipmentSelectionOnline((List<ScanResultDelivery>)shipments);
            _scanHandler.Dispose();
            _scanHandler = null;
        }
    }

    /// <summary>
    /// Copies every ScanData of every row into the proof of delivery: shipment scans, package scans
    /// and unknown scans. A scan whose looked-up item belongs to a load carrier is expanded into
    /// one package scan per package instead of its own package scan.
    /// </summary>
    private void AddScansToPODs(ProofOfDeliveryViewModel podViewModel)
    {
        var shipmentPod = podViewModel.ShipmentPod;
        if (shipmentPod != null)
        {
            foreach (var scanData in ScanItems.SelectMany(y => y.ScanDataList))
            {
                if (scanData != null)
                {
                    if (scanData.ShipmentScan != null)
                    {
                        shipmentPod.ShipmentScans.Add(scanData.ShipmentScan);
                    }
                    // Because of this else-if, a carrier scan never also adds its own
                    // ShipmentPackageScan.
                    if (scanData.OnlineDeliveryOrPackage?.LCA_Id > 0)
                    {
                        AddScansToPODLoadCarrier(scanData, shipmentPod);

                    }
                    else if (scanData.ShipmentPackageScan != null)
                    {
                        shipmentPod.ShipmentPackageScans.Add(scanData.ShipmentPackageScan);
                    }
                    if (scanData.UnknownShipmentScan != null)
                    {
                        shipmentPod.UnknownShipmentScans.Add(scanData.UnknownShipmentScan);
                    }
                    if (scanData.UnknownPackageScan != null)
                    {
                        shipmentPod.UnknownPackageScans.Add(scanData.UnknownPackageScan);
                    }
                }
            }
        }

        // The POD is added to the local sync list and a sync is requested. Any failure here is
        // logged and not rethrown, so the PodSavedMessage handler still navigates back.
        try
        {
            DataContainer.ScanPods.Add(shipmentPod);
            ServerProxy.NewDataToSync();
        }
        catch (Exception ex)
        {
            ex.LogError();
        }
    }

    /// <summary>
    /// Builds one ShipmentPackageScan per package of the looked-up item. All of them share the
    /// scan's undo flag, the session comment, the hub, the resource and vehicle ids from
    /// PersistentData, and the server-adjusted time.
    /// </summary>
    private void AddScansToPODLoadCarrier(ScanData scanData, Cyritia.Main.Mobile.SyncData.ShipmentPod shipmentPod)
    {
        foreach (var pkg in scanData.OnlineDeliveryOrPackage.Packages)
        {

            ShipmentPackageScan packageScan = new();
            packageScan.OFF_Id = pkg.OFF_Id;
            // Counts as a departure only for Pickup and Departure, so Arrival, Delivery and
            // LoadCarrier scans get false.
            packageScan.SPL_Departure = _scanDirectionType == ScanDirectionType.Pickup || _scanDirectionType == ScanDirectionType.Departure;
            packageScan.SPL_Undo = scanData.UndoScan;
            packageScan.SPL_HUB_Id = this.HUB_Id;
            packageScan.SPL_RES_OFF_Id = PersistentData.RES_OFF_Id;
            packageScan.SPL_RES_Id = PersistentData.RES_Id;
            packageScan.SPL_VHC_OFF_Id = PersistentData.VHC_OFF_Id;
            packageScan.SPL_VHC_Id = PersistentData.VHC_Id;
            packageScan.SPL_LogTime = ServerProxy.AdjustedTime;
            packageScan.AdjustedTimes = ServerProxy.AdjustedTimeExists;
            packageScan.SPL_Comment = this.ScanComment;
            packageScan.SPL_SPA_Id = pkg.PAC_Id;

            // Both external keys combine the owner OFF_Id with the package id and with PSC_Id
            // respectively.
            packageScan.ExternalPackageId = Util.GetKeyFromId(pkg.OFF_Id, pkg.PAC_Id);
            packageScan.SPL_ExternalId = Util.GetKeyFromId(pkg.OFF_Id, pkg.PSC_Id);
            packageScan.SPL_LCA_Id = scanData.OnlineDeliveryOrPackage.LCA_Id;

            shipmentPod.ShipmentPackageScans.Add(packageScan);

        }
    }

    /// <summary>
    /// CurrentScanItem holds a row whose undo waits for the user to confirm the multi-package
    /// warning. MenuScanItem is the row whose menu is open.
    /// </summary>
    public ScanItemViewModel CurrentScanItem { get; set; }
    public ScanItemViewModel MenuScanItem { get; set; }

    /// <summary>
    /// A null row is ignored. Navigation is unblocked first so that the modal detail page can be
    /// pushed.
    /// </summary>
    public ICommand OpenDetail => new AsyncRelayCommand<ScanItemViewModel>(async (ScanItemViewModel scanItem) =>
    {
        if (scanItem == null)
        {
            return;
        }
        App.BlockNavigation = false;
        // Update title of View 
        scanItem.Title = Util.GetLocalized("Scan_Text_Order") + " #" + scanItem.ORDERID;
        // Call Detail Page View Modal 

        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            await Shell.Current.Navigation.PushModalAsync(new ScanDetailPage(scanItem));
        });
    });

    /// <summary>
    /// Manual entry goes through the same path as a camera or scanner read, and the box is cleared
    /// afterwards.
    /// </summary>
    public ICommand SearchCommand => new Command(() =>
    {
        this.RegisterNewScan(this.SearchText);
        this.SearchText = "";
    });

    public ICommand EndScanCommand => new AsyncRelayCommand(OnEndScanCommand);

    public ICommand PrintAssignmentListCommand => new AsyncRelayCommand(OnPrintAssignmentListCommand);

    /// <summary>
    /// Cancel shares the end handler, so it also passes the missing-package, print and POD checks.
    /// </summary>
    public ICommand CancelScanCommand => new AsyncRelayCommand(OnEndScanCommand);

    public ICommand HandleRequiredActionsCommand => new AsyncRelayCommand(OnHandleRequiredActionsCommand);

    /// <summary>
    /// Only removes the row from the list. Unlike UndoScan, nothing is sent to the ScanHandler.
    /// </summary>
    public ICommand DeleteScanItemCommand => new AsyncRelayCommand<ScanItemViewModel>(async (ScanItemViewModel scanItem) =>
    {
        SoundManager.HapticOrVibrate(false);
        await Task.Delay(300);
        SoundManager.HapticOrVibrate(true);
        ScanItems.Remove(scanItem);
    });

    public ICommand UndoScanItemCommand => new AsyncRelayCommand<ScanItemViewModel>(async (ScanItemViewModel scanItem) =>
    {
        // A package row with more than one scanned package is not undone at once. A warning is
        // shown and FinishUndoForCurrentScanItem finishes the undo after the user confirms.
        if (_scanType == ScanType.Package && scanItem.ScanData.PackageScans.Count > 1)
        {
            this.WarningMessage = Util.GetLocalized("Scan_Text_WarningUndoMultiplePackageScans");
            this.CurrentScanItem = scanItem;
            return;
        }
        SoundManager.HapticOrVibrate(false);
        await Task.Delay(300);
        SoundManager.HapticOrVibrate(true);
        UndoScan(scanItem);
    });

    /// <summary>
    /// Undoes the row held since the warning and then forgets it.
    /// </summary>
    public ICommand FinishUndoForCurrentScanItem => new Command((_) =>
    {
        this.ClearWarning.Execute(null);
        UndoScan(CurrentScanItem);
        CurrentScanItem = null;
    });

    /// <summary>
    /// Clears the package alert message set in NewScanComplete.
    /// </summary>
    public ICommand DismissPacAlertCommand => new Command((_) =>
    {
        this.ClearMessage.Execute(null);
    });

    public ICommand ToggleFlashlight => new Command(() =>
    {
        // The new state is stored so that ShowCamera restores it the next time the camera is
        // shown.
        Preferences.Set("ScanFlashlightForceState", !this.FlashlightOn);
        FlashlightOn = !FlashlightOn;
        SoundManager.HapticOrVibrate(false);
    });

    public ICommand ChangeCameraHeight => new Command(ToggleCameraHeight);

    private bool _cameraExpanded = false;
    public bool CameraExpanded
    {
        get => _cameraExpanded;
        set
        {
            SetProperty(ref _cameraExpanded, value, () =>
            {
                OnPropertyChanged(nameof(ExpandButtonColor));
            });
        }
    }
    /// <summary>
    /// Highlighted while the camera is expanded, grey otherwise.
    /// </summary>
    public Color ExpandButtonColor => this.CameraExpanded ? Application.Current.Resources["Yellow"] as Color : Application.Current.Resources["Gray2"] as Color;

    public ICommand AddDeviationToMissingPackages => new AsyncRelayCommand<ScanItemViewModel>(OnAddDeviationToMissingPackages);

    public ICommand MissingPackagesEnd => new AsyncRelayCommand(OnMissingPackagesEnd);

    /// <summary>
    /// Builds the shipment row menu: a POD for this shipment only, the scan detail, and for
    /// shipment scans a deviation entry. That entry is enabled only with the permission and at
    /// least one damage type available on mobile devices.
    /// </summary>
    private List<MenuListModel> GetMenu(ScanItemViewModel scanItem)
    {
        var MenuItem = new MenuListModel()
        {
            Title = Util.GetLocalized("Scan_Menu_ShipmentHeader"),
            MenuItems = new ObservableCollection<MenuItemModel>()
            {
                new MenuItemModel()
                {
                    PrimaryText = Util.GetLocalized("Scan_Btn_CreatePOD"),
                    Command = new AsyncRelayCommand(async () =>
                    {
                        var shipment = scanItem.ScanData.Shipment;
                        // A POD for this one shipment key, or for an empty list when the row has
                        // no shipment.
                        var itemIds = shipment == null ? new List<string>() : new List<string>(1) { shipment.Key.ToString() };
                        Menu.IsOpen = false;
                        // The menu is closed and half a second passes before the POD navigation
                        // starts.
                        await Task.Delay(500);
                        await AddProofOfDelivery(itemIds);
                    })
                },
                new MenuItemModel()
                {
                    PrimaryText = Util.GetLocalized("Scan_Btn_OpenScanDetail"),
                    Command = new AsyncRelayCommand(async () =>
                    {
                        Menu.IsOpen = false;
                        await Task.Delay(500);

                        App.BlockNavigation = false;
                        OpenDetail.Execute(scanItem);
                    })
                },
            },
        };

        if (_scanType == ScanType.Shipment)
        {
            MenuItem.MenuItems.Add(new MenuItemModel
                {
                    PrimaryText = Util.GetLocalized("Common_Add_Deviation"),
                    IsEnabled = Storage.AddNewDamagePermission && DataContainer.DefaultDamageTypes.Count(x => x.DAT_AvailableInMobileDevice) > 0,
                    Command = new Command(async () =>
                    {
                        PackageMenu.IsOpen = false;
                        await Task.Delay(500);
                        await AddNewDeviation([], scanItem);
                    })
                });
        }
        return new List<MenuListModel>(1) { MenuItem };
    }

    /// <summary>
    /// Three actions for one package: package changes (needs a shipment and the package
    /// permission), undo of this package's scan (only when its PAC_Id is in the row's PackageScans
    /// and the direction is not LoadCarrier), and a deviation for this package alone (only when the
    /// package is not on a load carrier).
    /// </summary>
    private List<MenuListModel> GetPackageMenu(ScanItemViewModel scanItem, PackageViewModel package)
    {
        return new List<MenuListModel>(1)
            {
                new MenuListModel()
                {
                    MenuItems = new ObservableCollection<MenuItemModel>()
                    {
                        new MenuItemModel
                        {
                            PrimaryText = Util.GetLocalized("ItemDetails_Btn_Changes"),
                            IsEnabled = scanItem?.ScanData?.Shipment != null && Storage.PackagesPermission,
                            Command = new Command(async () =>
                            {
                                PackageMenu.IsOpen = false;
                                await Task.Delay(500);
                                await AddPackageChanges(package.PAC_Id, scanItem?.ScanData?.Shipment?.Key.ToString());
                            })
                        },
                        new MenuItemModel()
                        {
                            PrimaryText = Util.GetLocalized("Scan_Menu_UndoPackageScan"),
                            IsEnabled =scanItem.ScanData.PackageScans.Contains(package.PAC_Id) && !FillLoadCarrier,
                            Command = new Command(() =>
                            {
                                PackageMenu.IsOpen = false;
                                UndoPackageScan(scanItem, package);
                            })
                        },
                        new MenuItemModel
                        {
                            PrimaryText = Util.GetLocalized("Common_Add_Deviation"),
                            IsEnabled = Storage.AddNewDamagePermission && DataContainer.DefaultDamageTypes.Count(x => x.DAT_AvailableInMobileDevice) > 0 && package.LCA_Id == 0,
                            Command = new Command(async () =>
                            {
                                PackageMenu.IsOpen = false;
                                await Task.Delay(500);
                                await AddNewDeviation([package.PAC_Id], scanItem);
                            })
                        }
                    }
                }
            };
    }

    /// <summary>
    /// Registers a one-shot handler for the editor's reply and then opens ShipmentChangesPage in
    /// damage mode. Each non-null reply becomes a ScanDamage that is queued for sync, and a null
    /// reply adds nothing.
    /// </summary>
    private async Task AddNewDeviation(List<int> package_Ids, ScanItemViewModel scanItem)
    {
        App.BlockNavigation = false;

        // A handler left from an editor closed without a reply holds that call's row, so it is
        // dropped first; registering twice would throw.
        WeakReferenceMessenger.Default.Unregister<NewShipmentDamageMessage>(this);
        WeakReferenceMessenger.Default.Register<NewShipmentDamageMessage>(this, (r, m) =>
        {
            WeakReferenceMessenger.Default.Unregister<NewShipmentDamageMessage>(this);
            if (m.Value == null)
            {
                return;
            }
            // The vehicle and resource ids come from the latest resource status log. Its single
            // OFF_Id serves as both the vehicle and the resource office id.
            var resourceStatusLog = DataContainer.LatestResourceStatusLog;

            ScanDamage scanDamage = new ScanDamage()
            {
                SCD_SHI_Id = scanItem?.ScanData?.SHI_Id ?? 0,
                OFF_Id = m.Value.OFF_Id,
                SCD_VHC_Id = resourceStatusLog.RSL_VHC_Id,
                SCD_VHC_OFF_Id = resourceStatusLog.OFF_Id,
                SCD_RES_Id = resourceStatusLog.RSL_RES_Id,
                SCD_RES_OFF_Id = resourceStatusLog.OFF_Id,
                SCD_SPA_Id = 0,
                SCD_DAT_Id = m.Value.DAM_DAT_Id,
                SCD_DAE_Id = m.Value.DAM_DAE_Id,
                SCD_DAR_Id = m.Value.DAM_DAR_Id,
                DamageAttachments = m.Value.DamageAttachments,
                DamagePackages = m.Value.DamagePackages,
                SCD_Image = m.Value.DAM_Image,
                SCD_Comment = m.Value.DAM_Comment,
                SCD_Latitude = m.Value.DAM_Latitude,
                SCD_Longitude = m.Value.DAM_Longitude
            };
            DataContainer.ScanDamages.Add(scanDamage);
            ServerProxy.NewDataToSync();
        });

        // package_Ids preselects the damaged packages, which is empty for a whole-shipment
        // deviation. ScanSourcePackages offers the looked-up item's packages.
        var urlPath = new Dictionary<string, object>()
            {
                { "CurrentChangesMode", ShipmentChangesViewModel.ChangesMode.Damage },
                { "DAM_Id", 0 },
                { "DefaultDamagePackages", package_Ids },
                { "ScanSourcePackages", scanItem?.ScanData?.OnlineDeliveryOrPackage?.Packages },
                { "DoNotSave", true },
                { "IsModal", true }
            };

        await Shell.Current.GoToAsync(nameof(ShipmentChangesPage), urlPath);
    }

    /// <summary>
    /// Opens the package editor for one package of the given shipment key. Navigation is unblocked
    /// first.
    /// </summary>
    private async Task AddPackageChanges(int SPA_Id, string itemId)
    {
        var urlPath = new Dictionary<string, object>
        {
            { "ItemId", itemId },
            { "CurrentChangesMode", ShipmentChangesViewModel.ChangesMode.Package },
            { "SPA_Id", SPA_Id },
            { "IsModal", true }
        };
        App.BlockNavigation = false;
        await Shell.Current.GoToAsync(nameof(ShipmentChangesPage), urlPath);
    }

    public void OnOpenMenu(ScanItemViewModel scanItem)
    {
        // Only found, misplaced and duplicate results get a new menu. For other results the
        // previous Items stay, but MenuScanItem is still set.
        if (scanItem.ScanData?.Result is ScanResult.FoundOne or ScanResult.FoundMisplaced or ScanResult.Duplicate)
        {
            this.Menu.Items = GetMenu(scanItem);

            if (scanItem.PACKAGE.Any())
            {
                // One entry per package. Tapping it closes the shipment menu and opens PackageMenu
                // for that package.
                var packages = scanItem.PACKAGE
                .Select(package => new MenuItemModel()
                {
                    PrimaryText = package.PACKAGEID,
                    SecondaryText = package.DIMENSIONSSTRING ?? "",
                    TertiaryText = package.GOODSTYPE,
                    Command = new Command(() =>
                    {
                        this.Menu.IsOpen = false;
                        this.PackageMenu.SubTitle = package.PACKAGEID;
                        this.PackageMenu.Items = GetPackageMenu(scanItem, package);
                        this.PackageMenu.Refresh();
                        this.PackageMenu.IsOpen = true;
                    })
                }).ToList();
                this.Menu.Items.Add(new MenuListModel() { Title = Util.GetLocalized("Scan_Menu_PackagesHeader"), MenuItems = new ObservableCollection<MenuItemModel>(packages) });
            }

            this.Menu.Refresh();
            this.Menu.SubTitle = scanItem.SHIPMENTID;
        }
        MenuScanItem = scanItem;
    }

    public void OnCloseMenu()
    {
        this.MenuScanItem = null;
    }

    /// <summary>
    /// Only package scans fill the menu. Each row with unscanned packages gets a section listing
    /// their ids, followed by a final End entry. For other scan types Items stays as it was and the
    /// menu still opens.
    /// </summary>
    public void OnOpenMissingPackagesMenu()
    {
        if (_scanType == ScanType.Package)
        {
            this.MissingPackagesMenu.Items = new List<MenuListModel>();
            var items = ScanItems.Where(x => x.UnscannedPackages.Count > 0).ToList();

            // With the deviation permission and a mobile damage type, each section's entry opens a
            // deviation for all of that row's missing packages. Otherwise the entry only lists
            // them.
            if (Storage.AddNewDamagePermission && DataContainer.DefaultDamageTypes.Count(x => x.DAT_AvailableInMobileDevice) > 0)
            {
                items.ForEach(sivm =>
                {
                    this.MissingPackagesMenu.Items.Add(new MenuListModel()
                    {
                        Title = Util.GetLocalized("Scan_Title_OrderId", sivm.ORDERID),
                        MenuItems = new ObservableCollection<MenuItemModel>()
                        {
                            new MenuItemModel()
                            {
                                PrimaryText = Util.GetLocalized("Common_Add_Deviation"),
                                SecondaryText = Util.GetLocalized("Scan_Menu_PackagesHeader") + ": " + string.Join(", ",sivm.UnscannedPackages.Select(x => x.PAC_PackageId.ToString())),
                                Command = AddDeviationToMissingPackages,
                                CommandParameter = sivm
                            }
                        }
                    });
                });
            }
            else
            {
                items.ForEach(sivm =>
                {
                    this.MissingPackagesMenu.Items.Add(new MenuListModel()
                    {
                        Title = Util.GetLocalized("Scan_Title_OrderId", sivm.ORDERID),
                        MenuItems = new ObservableCollection<MenuItemModel>()
                        {
                            new MenuItemModel()
                            {
                                PrimaryText = Util.GetLocalized("Scan_Menu_PackagesHeader") + ": " + string.Join(", ", sivm.UnscannedPackages.Select(x => x.PAC_PackageId.ToString())),
                            }
                        }
                    });
                });
            }

            this.MissingPackagesMenu.Items.Add(new MenuListModel()
            {
                MenuItems = new ObservableCollection<MenuItemModel>()
                {
                    new MenuItemModel()
                    {
                        PrimaryText = Util.GetLocalized("Common_End"),
                        Command = MissingPackagesEnd
                    }
                }
            });
        }

        this.MissingPackagesMenu.Refresh();
        this.MissingPackagesMenu.IsOpen = true;
    }

    /// <summary>
    /// Raising the change on each row makes the bound background color be read again.
    /// </summary>
    public void UpdateScanItemBackgroundColors()
    {
        foreach (var item in this.ScanItems)
        {
            item.OnPropertyChanged(nameof(ScanItemViewModel.BackgroundColor));
        }
    }

    /// <summary>
    /// Merges one lookup or undo result into the rows. It runs on the thread that produced the
    /// result, such as the Task.Run in RegisterNewScan, so row removals are sent to the main
    /// thread. A new result first updates its own row and plays the sound for its outcome. FoundOne
    /// results then also update package flags and clear undone data from all rows. The list is
    /// always scrolled to the bottom.
    /// </summary>
    public void NewScanComplete(object sender, ScanEventArgs e)
    {
        void PlaySoundOnFoundAndClear(Sound sound)
        {
            IsBusy = false;
            SoundManager.PlaySoundFile(sound, true);
            SoundManager.HapticOrVibrate(false);
        }

        // Get the scanItem that we want to scroll to and later check for dupe.
        var scanItem = this.ScanItems.LastOrDefault(x => x.ScanText == e.ScanData.ScanText);

        // Undo results skip this step: they carry the text of a row that is being removed, and
        // they are handled by the FoundOne part below.
        if (scanItem != null && !e.ScanData.UndoScan)
        {
            scanItem.ScanDataList.Clear();
            scanItem.ScanDataList.Add(e.ScanData);
            scanItem.UpdateScanData();

            switch (scanItem.ScanData.Result)
            {
                // Pending only buzzes; IsBusy is left as it is.
                case ScanResult.Pending:
                    SoundManager.PlaySoundFile(Sound.Buzz, true);
                    break;
                case ScanResult.FoundOne:
                case ScanResult.FoundMisplaced:
                case ScanResult.Duplicate:
                    // When an earlier row already shows the same shipment, the new row is dropped.
                    // In package mode its data and package are first merged into the earlier row,
                    // so one row per shipment collects all of its packages.
                    var cancelPreviousScanItem = this.ScanItems.FirstOrDefault(x => !x.Equals(scanItem) && x.SameShipmentScan(scanItem));
                    if (cancelPreviousScanItem != null)
                    {
                        if (_scanType == ScanType.Package)
                        {
                            cancelPreviousScanItem.ScanDataList.Add(scanItem.ScanData);
                            // The merged package is the one whose PAC_Id matches the id the lookup
                            // resolved.
                            cancelPreviousScanItem.MergePackageIntoMainScanData(scanItem.ScanData.OnlineDeliveryOrPackage.Packages.FirstOrDefault(y => y.PAC_Id == scanItem.ScanData.OnlineDeliveryOrPackage.PAC_Id));
                        }
                        MainThread.InvokeOnMainThreadAsync(() => this.ScanItems.Remove(scanItem));
                    }
                    PlaySoundOnFoundAndClear(Sound.Buzz);
                    break;
                case ScanResult.FoundMultiple:
                    PlaySoundOnFoundAndClear(Sound.Beep);
                    break;
                case ScanResult.Empty:
                case ScanResult.FoundNone:
                case ScanResult.TimedOut:
                case ScanResult.Error:
                    PlaySoundOnFoundAndClear(Sound.ScanAlarm);
                    break;
            }
        }

        // This also runs when no row matched the text, as for the undo results that UndoScan and
        // UndoPackageScan pass to the handler.
        if (e.ScanData.Result == ScanResult.FoundOne)
        {
            string packageAlertMessage = e?.ScanData?.OnlineDeliveryOrPackage?.PAC_AlertMessage;

            // The text uses the general short date and time format of the earliest pickup time.
            // The id is stored so that the same shipment never warns again.
            if (e?.ScanData.ShouldShowEarlyPickupWarning ?? false)
            {
                if (!this.SHI_IdsEarlypickupWarningNoticed.Contains(e.ScanData.SHI_Id))
                {
                    EarlyPickupWarningVisible = true;
                    EarlyPickupWarningText = Util.GetLocalized("EarlyPickupWarning", e.ScanData.SHI_EarliestPickupDateTime.ToString("g"));
                    this.SHI_IdsEarlypickupWarningNoticed.Add(e.ScanData.SHI_Id);
                }
            }

            //Make package rows without a scan action UI disable itself
            if (_scanType == ScanType.Package && e.ScanData.UndoScan)
            {
                // Rows that list the undone package, together with their own package (the one
                // whose id equals the row's trimmed scan text). When that row's data is cancelled,
                // the package's scan state is cleared.
                var affectedScanItems = this.ScanItems.Where(x => x.PACKAGE.Any(pac => pac.OnlinePackage.PAC_Id == e.ScanData.OnlineDeliveryOrPackage.PAC_Id));
                foreach (var si in affectedScanItems.ToList())
                {
                    PackageViewModel pac = si.PACKAGE.FirstOrDefault(pac => pac.PACKAGEID == si.ScanText.Trim());
                    if (pac != null && si.ScanData.Cancelled)
                    {
                        this.ClearPackageScans(si, pac);
                    }
                }

                // Undo Scan LoadCarrier
                if (e.ScanData.OnlineDeliveryOrPackage.LCA_Id > 0)
                {
                    List<int> removeScanPacIds = e.ScanData?.OnlineDeliveryOrPackage?.Packages.Where(p => p.LCA_Id == e.ScanData.OnlineDeliveryOrPackage.LCA_Id).Select(p => p.PAC_Id).ToList();
                    int removeScanOffId = e.ScanData.OFF_Id;
                    foreach (var si in this.ScanItems)
                    {
                        var items = si.ScanData?.OnlineDeliveryOrPackage?.Packages.Where(pac => removeScanPacIds.Contains(pac.PAC_Id) && pac.OFF_Id == removeScanOffId);
                        items?.ForEach(pac => pac.IsScannedHere = false);
                    }
                }
                else
                {
                    // A plain undo resets only the package with the resolved PAC_Id and the same
                    // office.
                    int? removeScanPacId = e.ScanData?.OnlineDeliveryOrPackage?.PAC_Id;
                    int removeScanOffId = e.ScanData.OFF_Id;
                    foreach (var si in this.ScanItems)
                    {
                        var items = si.ScanData?.OnlineDeliveryOrPackage?.Packages.Where(pac => pac.PAC_Id == removeScanPacId && pac.OFF_Id == removeScanOffId);
                        items?.ForEach(pac => pac.IsScannedHere = false);
                    }
                }



                PlaySoundOnFoundAndClear(Sound.Buzz);
            }
            else if (_scanType == ScanType.Package && !e.ScanData.UndoScan)
            {
                // Show PAC alert message
                if (!string.IsNullOrEmpty(packageAlertMessage))
                {
                    this.Title = $"Package: {e.ScanData.ScanText}";
                    this.Message = packageAlertMessage ?? "";
                }

                // A carrier scan marks all packages of that carrier as scanned here. Only rows
                // that still list at least one of them as unscanned are touched.
                if (e.ScanData.OnlineDeliveryOrPackage.LCA_Id > 0)
                {
                    List<int> newScanPacIds = e.ScanData?.OnlineDeliveryOrPackage?.Packages.Where(p => p.LCA_Id == e.ScanData.OnlineDeliveryOrPackage.LCA_Id).Select(p => p.PAC_Id).ToList();
                    int newScanOffId = e.ScanData.OFF_Id;

                    var items = this.ScanItems.Where(si => si.UnscannedPackages.Any(
                                                p => newScanPacIds.Contains(p.PAC_Id)
                                                && p.OFF_Id == newScanOffId)).ToList();
                    if (items.Count > 0)
                    {
                        foreach (ScanItemViewModel si in items)
                        {
                            var packages = si.ScanData?.OnlineDeliveryOrPackage?.Packages.Where(pac
                                                                    => newScanPacIds.Contains(pac.PAC_Id)
                                                                    && pac.OFF_Id == newScanOffId);
                            packages?.ForEach(pac => pac.IsScannedHere = true);
                        }
                    }
                }
                else
                {
                    // A single package scan marks only the matching package, in each row that
                    // still has it unscanned.
                    int? newScanPacId = e.ScanData?.OnlineDeliveryOrPackage?.PAC_Id;
                    int newScanOffId = e.ScanData.OFF_Id;
                    var items = this.ScanItems.Where(si => si.UnscannedPackages.Any(p => p.PAC_Id == newScanPacId && p.OFF_Id == newScanOffId)).ToList();
                    if (items.Count > 0)
                    {
                        foreach (ScanItemViewModel si in items)
                        {
                            var packages = si.ScanData?.OnlineDeliveryOrPackage?.Packages.Where(pac => pac.PAC_Id == newScanPacId && pac.OFF_Id == newScanOffId);
                            packages?.ForEach(pac => pac.IsScannedHere = true);
                        }
                    }
                }
            }

            // Iterates over a copy because rows can be removed during the sweep.
            foreach (var scan in this.ScanItems.ToList())
            {
                //Remove undone scans
                var previousData = scan.ScanData;
                scan.ScanDataList.RemoveAll(sd => sd.UndoScan);
                //Refresh current scan
                if (scan.ScanData != null && scan.ScanData != previousData)
                {
                    scan.ScanData.UndoScan = false;
                    scan.ScanData.OnlineDeliveryOrPackage.Packages = e.ScanData.OnlineDeliveryOrPackage.Packages;
                    scan.ScanText = scan.ScanData.OnlineDeliveryOrPackage.PAC_PackageId;
                }
                scan.UpdateScanData();

                // Rows without any scan data left are removed on the main thread.
                if (scan.ScanDataList.Count == 0) MainThread.InvokeOnMainThreadAsync(() => this.ScanItems.Remove(scan));
            }
        }
        WeakReferenceMessenger.Default.Send(new ScrollToBottomMessage(true));
    }

    /// <summary>
    /// Entry point for every scanned or typed text. Blank text is ignored, and so is text whose
    /// existing row failed. A package already scanned on a row opens its package menu, and in
    /// shipment mode a text that already has a row opens the shipment menu. Only otherwise is a new
    /// row added and a lookup started.
    /// </summary>
    public void RegisterNewScan(string scanText)
    {
        if (String.IsNullOrWhiteSpace(scanText)) return;
        this.PlaceholderText = scanText;

        var scanItemExisting = this.ScanItems.FirstOrDefault(x => x.ScanText == scanText);
        if (scanItemExisting != null && scanItemExisting.ScanResultFailure) return;

        IsBusy = true;
        var newScanItem = false;

        SoundManager.HapticOrVibrate(false);

        if (_scanType == ScanType.Package)
        {
            // Only unflagged packages count. A package that is known but not yet in its row's
            // PackageScans falls through to a new lookup.
            var package = this.ScanItems.SelectMany(x => x.PACKAGE).FirstOrDefault(pac => pac.PACKAGEID == scanText && pac.Flagged == false);
            if (package != null)
            {
                var shipmentScanForPackage = this.ScanItems.FirstOrDefault(si => si.PACKAGE.Contains(package) && si.ScanData.PackageScans.Contains(package.PAC_Id));
                if (shipmentScanForPackage != null)
                {
                    newScanItem = true;
                    this.PackageMenu.SubTitle = package.PACKAGEID;
                    this.PackageMenu.Items = GetPackageMenu(shipmentScanForPackage, package);
                    this.PackageMenu.OnPropertyChanged(nameof(MenuViewModel.Items));
                    this.PackageMenu.IsOpen = true;
                }
            }
        }

        if (_scanType == ScanType.Shipment && this.ScanItems.FirstOrDefault(si => si.ScanText == scanText) != null)
        {
            var reScan = this.ScanItems.FirstOrDefault(si => si.ScanText == scanText);
            if (reScan != null)
            {
                newScanItem = true;
                this.Menu.SubTitle = scanText;
                this.Menu.Items = GetMenu(reScan);
                this.Menu.OnPropertyChanged(nameof(MenuViewModel.Items));
                this.Menu.IsOpen = true;
            }
        }

        if (!newScanItem)
        {
            SoundManager.Vibrate(false);
            var item = new ScanItemViewModel() { ScanText = scanText };
            // The row is added on the main thread, and the lookup is started in the background
            // only after the row exists, so NewScanComplete always finds it.
            Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
            {
                ScanItems.Add(item);
                ResetCameraHeightAfterScan();
                // The lookup gets the trimmed text, the connection state, the session comment and
                // the current load carrier. Its result goes straight into NewScanComplete on the
                // pool thread.
                Task.Run(() =>
                {
                    var data = _scanHandler.CreateNewScanDataScan(_scanType, SessionManager.ConnectedAndLoggedOn, item.ScanText.Trim(), _scanComment, loadCarrier: LoadCarrier);
                    NewScanComplete(null, new ScanEventArgs(data));
                });
            });
        }
        else
        {
            // Nothing new was looked up; a menu was opened instead, so the busy state ends here.
            IsBusy = false;
        }
    }

    /// <summary>
    /// Marks the row's data as an undo and passes it back to the ScanHandler together with the
    /// shipment id.
    /// </summary>
    public void UndoScan(ScanItemViewModel scanItem)
    {
        IsBusy = true;
        scanItem.ScanData.UndoScan = true;

        _scanHandler.IncomingScan(_scanType, scanItem.ScanData, SessionManager.ConnectedAndLoggedOn, scanItem.ScanText.Trim(), true, scanItem.ScanData.SHI_Id);

        // A package row with several scanned packages undoes each package separately, passing
        // false so that none of those calls undoes the row again. The row stays in the list in
        // this case.
        if (_scanType == ScanType.Package && scanItem.ScanData.PackageScans.Count > 1)
        {
            scanItem.PACKAGE.Where(pac => scanItem.ScanData.PackageScans.Contains(pac.PAC_Id)).ToList().ForEach(pac => this.UndoPackageScan(scanItem, pac, undoScanIfLastPackage: false));
            return;
        };

        this.ScanItems.Remove(scanItem);
        IsBusy = false;
    }

    /// <summary>
    /// Finds the row's ScanData for this package. If there is none, nothing is sent. Otherwise it
    /// is marked as an undo and sent with the package id, and the package flags are cleared.
    /// </summary>
    public void UndoPackageScan(ScanItemViewModel scanItem, PackageViewModel package, bool undoScanIfLastPackage = true)
    {
        IsBusy = true;
        var packageScanData = scanItem.ScanDataList.FirstOrDefault(x => x.PAC_Id == package.PAC_Id);
        if (packageScanData == null)
        {
            return;
        }
        packageScanData.UndoScan = true;

        _scanHandler.IncomingScan(_scanType, packageScanData, SessionManager.ConnectedAndLoggedOn, package.PACKAGEID, true, scanItem.ScanData.SHI_Id);

        // When the row is left without package scans, and the caller allowed it, the whole row is
        // undone as well.
        if ((scanItem.ScanData?.PackageScans.Count ?? 0) == 0 & undoScanIfLastPackage)
        {
            UndoScan(scanItem);
        }

        ClearPackageScans(scanItem, package);
    }

    /// <summary>
    /// Expects every ScanData of the row to list the package in its Packages. For each one, the
    /// package is no longer scanned here and its id leaves both package-scan sets.
    /// </summary>
    private void ClearPackageScans(ScanItemViewModel scanItem, PackageViewModel package)
    {
        foreach (var scanItemData in scanItem.ScanDataList)
        {
            scanItemData.OnlineDeliveryOrPackage.Packages.FirstOrDefault(x => x.PAC_Id == package.PAC_Id).IsScannedHere = false;
            scanItemData.PackageScans.Remove(package.PAC_Id);
            scanItemData.OnlinePackageScans.Remove(package.PAC_Id);
        }
    }

    /// <summary>
    /// Always switches the flashlight off and stores that state. Then, in order: unscanned packages
    /// open the missing-packages menu, a pending print question opens the print dialog, and
    /// otherwise the required actions run.
    /// </summary>
    public async Task OnEndScanCommand()
    {
        this.FlashlightOn = false;
        Preferences.Set("ScanFlashlightForceState", false);
        if (_scanType == ScanType.Package && ScanItems.Any(x => x.UnscannedPackages.Count > 0))
        {
            OnOpenMissingPackagesMenu();
            return;
        }
        if (ShowQuestionPrintAssignmentList)
        {
            PrintAssignmentListOpen = true;
            return;
        }
        await OnHandleRequiredActionsCommand();
    }

    private Task OnPrintAssignmentListCommand()
    {
        IsSendingPrintRequest = true;
        // The request runs on its own thread and the command returns at once. The
        // PrintAssignmentListMessage handler from Init clears IsSendingPrintRequest and goes on.
        new Thread(_scanHandler.PrintRequest).Start();
        return Task.CompletedTask;
    }

    /// <summary>
    /// With no completed scans the page just closes. Otherwise it collects one entry per distinct
    /// shipment object among the usable scans. When GoToActionPage holds and some row did not fail,
    /// it removes the blocking rows and opens the POD for those shipments. In every other case it
    /// navigates back.
    /// </summary>
    private async Task OnHandleRequiredActionsCommand()
    {
        var scanDataList = _scanHandler.CompletedScans;
        if (scanDataList.Count == 0)
        {
            WeakReferenceMessenger.Default.Unregister<PodSavedMessage>(this);
            App.BlockNavigation = false;
            await this.GoBack.ExecuteAsync(null);
            return;
        }

        var entries = new List<(ScanData ScanData, Item Item, ShipmentPodType PodType)>();
        foreach (var s in scanDataList)
        {
            // Usable means not cancelled, not undone, and a Result at or before FoundOne in the
            // enum order.
            if (!s.Cancelled && !s.UndoScan && s.Result <= ScanResult.FoundOne)
            {
                if (s.Shipment is DataMobile.Shipment shipment)
                {
                    // The POD requirements are copied onto every usable scan, with each mandatory
                    // flag inverted into an always-optional flag.
                    s.PodNameAlwaysOptional = !shipment.SHI_PodNameMandatory;
                    s.PodSignatureAlwaysOptional = !shipment.SHI_PodSignatureMandatory;
                    s.PodRemarkAlwaysOptional = !shipment.SHI_PodRemarkMandatory;
                    s.PodCommentAlwaysOptional = !shipment.SHI_PodCommentMandatory;
                    s.PodPictureAlwaysOptional = !shipment.SHI_PodPictureMandatory;
                    s.PodLockMainPodType = shipment.SHI_PodLockMainPodType;
                    s.PodCustomerDefaultPodType = shipment.SHI_CustomerDefaultPOT;
                    // Scans are grouped by shipment object identity. A shipment whose customer id
                    // is not a number gets no entry, but its flags are still copied. Two scans of
                    // shipment A with customer "42" give one entry.
                    if (!entries.Any(x => ReferenceEquals(x.ScanData.Shipment, shipment)))
                    {
                        int CUS_Id = -1;
                        if (int.TryParse(shipment.SHI_CustomerId, out CUS_Id))
                        {
                            var customer = DataContainer.ShipmentCustomers.FirstOrDefault(x => x.CUS_Id == CUS_Id);
                            Item item = new Item() { Shipment = s.Shipment, Id = s.Shipment.Key.ToString(), Customer = customer };
                            entries.Add((s, item, null));
                        }
                    }
                }
            }
        }


        if (GoToActionPage)
        {

            if (ScanItems.Any(sd => !sd.ScanResultFailure))
            {


                var toRemove = new List<ScanItemViewModel>();
                toRemove.AddRange(ScanItems.Where(si => si.OTHERRESORUCEBLOCKING));
                foreach (var itemToRemove in toRemove)
                {
                    ScanItems.Remove(itemToRemove);
                }

                var itemIds = new List<string>();
                foreach (var entry in entries)
                {
                    if (entry.Item != null)
                    {
                        itemIds.Add(entry.Item.Id);
                    }
                }

                // true asks ActionPage for an extra back step.
                await AddProofOfDelivery(itemIds, true);
                return;
            }
        }
        WeakReferenceMessenger.Default.Unregister<PodSavedMessage>(this);
        App.BlockNavigation = false;
        await this.GoBack.ExecuteAsync(null);
    }

    /// <summary>
    /// Merges the POD options of every ScanData. A field is optional only when it is optional for
    /// all of them, and a null ScanData counts as not optional. The lock and the default POD type
    /// apply only when every ScanData has the first row's default type. Then it opens ActionPage
    /// and sends the scan source data, the query lists and the overdue shipment ids.
    /// </summary>
    private async Task AddProofOfDelivery(List<string> items, bool extraBackNav = false)
    {
        App.BlockNavigation = false;
        int? firstPodCustomerDefaultPodType = ScanItems.FirstOrDefault()?.ScanData?.PodCustomerDefaultPodType;
        // The first row's type is compared as 0 when missing. Types 3, 3, 3 give default 3; types
        // 3 and 0 give default 0 and no lock.
        bool AllPotsAreTheSame = ScanItems.SelectMany(x => x.ScanDataList).All(y => y.PodCustomerDefaultPodType == firstPodCustomerDefaultPodType.GetValueOrDefault(0));
        ScanSourceData scanSourceData = new ScanSourceData()
        {
            PodNameAlwaysOptional = ScanItems.SelectMany(x => x.ScanDataList).All(y => y?.PodNameAlwaysOptional ?? false),
            PodSignatureAlwaysOptional = ScanItems.SelectMany(x => x.ScanDataList).All(y => y?.PodSignatureAlwaysOptional ?? false),
            PodRemarkAlwaysOptional = ScanItems.SelectMany(x => x.ScanDataList).All(y => y?.PodRemarkAlwaysOptional ?? false),
            PodCommentAlwaysOptional = ScanItems.SelectMany(x => x.ScanDataList).All(y => y?.PodCommentAlwaysOptional ?? false),
            PodPictureAlwaysOptional = ScanItems.SelectMany(x => x.ScanDataList).All(y => y?.PodPictureAlwaysOptional ?? false),
            PodLockMainPodType = AllPotsAreTheSame && ScanItems.SelectMany(x => x.ScanDataList).All(y => y?.PodLockMainPodType ?? false),
            PodCustomerDefaultPodType = firstPodCustomerDefaultPodType.GetValueOrDefault(0) > 0 && AllPotsAreTheSame ? firstPodCustomerDefaultPodType.GetValueOrDefault(0) : 0,
            HUB_OptionalPODOnArrival = _hub?.HUB_OptionalPODOnArrival,
            HUB_ForcePODOnArrival = _hub?.HUB_ForcePODOnArrival
        };

        // Pickup, departure and load-carrier scans open the action page in scan-pickup mode. Every
        // other direction opens it in scan-delivery mode.
        ActionPageViewModel.PageMode scanSourcePageMode = (_scanDirectionType == ScanDirectionType.Pickup || _scanDirectionType == ScanDirectionType.Departure || _scanDirectionType == ScanDirectionType.LoadCarrier) ? ActionPageViewModel.PageMode.ScanPickup : ActionPageViewModel.PageMode.ScanDelivery;

        // Item ids travel as a JSON array. NewStatusOrder is 0 for Pickup and 100 for every other
        // direction. A POD status and the delivery status are requested only for Delivery.
        await Shell.Current.GoToAsync(
            $"ActionPage?{"ItemIdJsonList"}={JsonConvert.SerializeObject(items)}&" +
            $"{"ExtraBackNav"}={extraBackNav}&" +
            $"{"ModeStr"}={scanSourcePageMode.ToString()}&" +
            $"{"NewStatusIsPickup"}={_scanDirectionType == ScanDirectionType.Pickup}&" +
            $"{"NewStatusIsDelivery"}={_scanDirectionType == ScanDirectionType.Delivery}&" +
            $"{"NewStatusOrder"}={(_scanDirectionType == ScanDirectionType.Pickup ? 0 : 100)}&" +
            $"{"NewStatusSHSPod"}={_scanDirectionType == ScanDirectionType.Delivery}&" +
            $"{"NewStatusSHSChanges"}={false}"
            );


        // Sent once the navigation has completed.
        WeakReferenceMessenger.Default.Send(new LoadScanSourceDataMessage(scanSourceData));

        try
        {
            // One entry per row that has a looked-up item, keyed by its delivery and shipment ids
            // and holding the local queries named in its QueryIds. Two rows with the same key make
            // ToDictionary throw; the catch logs it and no query message is sent.
            var queries = this.ScanItems?
                .Where(si => si.ScanData?.OnlineDeliveryOrPackage != null)
                .ToDictionary(
                    item => (item.ScanData?.OnlineDeliveryOrPackage?.DEL_Id, item.ScanData?.OnlineDeliveryOrPackage?.SHI_Id),
                    item => ServerProxy.DataContainer.Queries
                        .Where(query => item.ScanData?.OnlineDeliveryOrPackage?.QueryIds.Contains(query.QUE_Id) ?? false)
                        .ToList());
            if (queries != null && queries.Any())
            {
                WeakReferenceMessenger.Default.Send(new LoadScanQueriesMessage(queries));
            }
        }
        catch (Exception e)
        { e.LogError(); }

        try
        {
            var current = ServerProxy.AdjustedTime;
            // Shipments whose customer forces a delay reason and whose latest delivery time is
            // before the server-adjusted current time.
            var sentIds = this.ScanItems?.Select(si => si.ScanData).Where(sd => sd.CUS_ForceDelayReasonOnDelay && current > sd.SHI_LatestDeliveryTime).Select(sd => sd.OnlineDeliveryOrPackage.K2SHI_Id).ToList();
            if (sentIds != null && sentIds.Any())
            {
                WeakReferenceMessenger.Default.Send(new LoadDelayedSHIIdsMessage(sentIds));
            }
        }
        catch (Exception e)
        { e.LogError(); }
    }

    /// <summary>
    /// Chooses among several lookup matches. When they share fewer than two distinct delivery ids,
    /// the choice is automatic. Otherwise the selection menu opens and the calling thread blocks on
    /// WaitHandler until the choice message arrives; that choice, possibly null, is returned.
    /// Errors are logged and give null.
    /// </summary>
    private ScanResultDelivery OnShipmentSelectionOnline(List<ScanResultDelivery> shipments)
    {
        try
        {
            ScanResultDelivery selectedShipment = null;

            if (shipments.Select(x => x.DEL_Id).Distinct().Count() < 2)
            {
                // Prefers a match whose shipment is on the device and valid for this direction;
                // ValidScan gets true only for Delivery. Otherwise the first match is taken, or
                // null for an empty list. Ids 5 and 5 choose automatically, while 5 and 7 ask the
                // user.
                return shipments.FirstOrDefault(x => DataContainer.Shipments.Any(y => y.SHI_Id == x.SHI_Id && (y.ValidScan(_scanDirectionType == ScanDirectionType.Delivery)))) ??
                       shipments.FirstOrDefault(); // No matching shipment or no shipment with Id on device
            }

            // A one-shot handler: it stores the choice, unregisters itself and releases the
            // waiting thread.
            WeakReferenceMessenger.Default.Register<ShipmentListSelectChosenMessage>(this, (r, m) =>
            {
                selectedShipment = m.Value;
                WeakReferenceMessenger.Default.Unregister<ShipmentListSelectChosenMessage>(this);
                this.WaitHandler.Set();
            });
            WeakReferenceMessenger.Default.Send(new ToggleSelectShipmentMenuMessage(Tuple.Create(shipments, (bool?)true)));
            this.WaitHandler.Reset();
            this.WaitHandler.WaitOne();

            return selectedShipment;
        }
        catch (Exception ex)
        {
            ex.LogError();
            return null;
        }
    }

    /// <summary>
    /// The deviation covers all of the row's unscanned packages.
    /// </summary>
    private async Task OnAddDeviationToMissingPackages(ScanItemViewModel sivm)
    {
        App.BlockNavigation = false;
        await AddNewDeviation(sivm.UnscannedPackages.Select(x => x.PAC_Id).ToList(), sivm);
    }

    /// <summary>
    /// The End entry of the missing-packages menu, so the unscanned check is skipped. The menu
    /// closes only when the print dialog takes over.
    /// </summary>
    private async Task OnMissingPackagesEnd()
    {
        App.BlockNavigation = false;
        if (ShowQuestionPrintAssignmentList)
        {
            this.MissingPackagesMenu.IsOpen = false;
            PrintAssignmentListOpen = true;
            return;
        }
        await OnHandleRequiredActionsCommand();
    }

    private int _cameraHeight;
    /// <summary>
    /// Showing the camera sets the height to 185 and restores the stored flashlight state, which
    /// defaults to on when none is stored. Hiding it sets the height to 0 and the flashlight off.
    /// </summary>
    public bool ShowCamera
    {
        get => _showCamera;
        set => SetProperty(ref _showCamera, value, () =>
        {
            this.CameraHeight = value ? 185 : 0;
            var forced = Microsoft.Maui.Storage.Preferences.Get("ScanFlashlightForceState", value);
            this.FlashlightOn = value && forced ? true : false;
        });
    }

    /// <summary>
    /// Triples the height when expanding and divides it by three, in integer math, when collapsing:
    /// 185 becomes 555 and back to 185. A hidden camera's height stays 0.
    /// </summary>
    private void ToggleCameraHeight()
    {
        CameraExpanded = !this.CameraExpanded;
        this.CameraHeight = !this.CameraExpanded ? this.CameraHeight / 3 : this.CameraHeight * 3;
    }

    /// <summary>
    /// Every new scan row collapses the camera back to the standard 185.
    /// </summary>
    private void ResetCameraHeightAfterScan()
    {
        this.CameraExpanded = false;
        this.CameraHeight = 185;
    }

    private string _searchText;

    public string CameraTopTextOverlay
    {
        get
        {
            // Pickup and Departure share one overlay text, and Delivery and Arrival share another.
            // Any other direction shows no text.
            return _scanDirectionType switch
            {
                ScanDirectionType.Pickup or ScanDirectionType.Departure => Util.GetLocalized("Scan_Text_TopOverlayPickup"),
                ScanDirectionType.Delivery or ScanDirectionType.Arrival => Util.GetLocalized("Scan_Text_TopOverlayDelivery"),
                ScanDirectionType.LoadCarrier => Util.GetLocalized("Scan_Text_TopOverlayLoadCarrier"),
                _ => ""
            };
        }
    }

    public string SearchText
    {
        get => _searchText;
        set => SetProperty(ref _searchText, value);
    }

    public string PlaceholderText
    {
        get => _placeholderText;
        set => SetProperty(ref _placeholderText, value);
    }

    private bool _showCamera;

    public int CameraHeight
    {
        get => _cameraHeight;
        set => SetProperty(ref _cameraHeight, value);
    }

    private bool _flashlightOn;

    /// <summary>
    /// The button color follows the flashlight state.
    /// </summary>
    public bool FlashlightOn
    {
        get => _flashlightOn;
        set => SetProperty(ref _flashlightOn, value, () =>
        {
            OnPropertyChanged(nameof(FlashlightButtonColor));
        });
    }

    public Color FlashlightButtonColor => this.FlashlightOn ? Application.Current.Resources["Yellow"] as Color : Application.Current.Resources["Gray2"] as Color;

}
