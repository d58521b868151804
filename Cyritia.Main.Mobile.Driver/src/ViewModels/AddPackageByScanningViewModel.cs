/*
 * Lets a driver add packages to one shipment by scanning or typing package IDs, collecting them in
 * NewPackages until they are saved or discarded. Shell navigation sets ItemId, which loads the
 * item and keeps its shipment; AddNewPackage reads that shipment, so it relies on the load having
 * completed. Init is started from the constructor without being awaited; it decides whether to
 * show the camera and blocks app navigation until the page is left through force-cancel or package
 * editing. Saving appends every collected package to the shipment, flags data for sync, clears the
 * list and leaves through the cancel path.
 */
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Newtonsoft.Json;
using Cyritia.Main.Mobile.Driver.CoreFunctionality;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.Managers;
using Cyritia.Main.Mobile.Driver.Messages;
using Cyritia.Main.Mobile.Driver.Models;
using Cyritia.Main.Mobile.Driver.Views;
using Cyritia.Main.Mobile.SyncData;
using System.Collections.ObjectModel;
using System.Windows.Input;
namespace Cyritia.Main.Mobile.Driver.ViewModels;

/// <summary>
/// Shell copies the ItemId query parameter into the ItemId property, whose change handler then
/// loads the shipment.
/// </summary>
[QueryProperty(nameof(ItemId), "ItemId")]
public class AddPackageByScanningViewModel : BaseViewModel
{
    #region private/public variables
    private DataMobile.Shipment shipment;
    /// <summary>
    /// Packages collected on this page but not yet added to the shipment; AddNewPackage skips IDs
    /// already present here.
    /// </summary>
    public ObservableCollection<ShipmentPackage> NewPackages { get; } = new ObservableCollection<ShipmentPackage>();
    string _itemId;
    public string ItemId
    {
        get => _itemId;
        set => SetProperty(ref _itemId,
            value,
            onChanged: async () =>
            {
                // Blank or whitespace IDs are ignored, leaving any previously loaded shipment in
                // place.
                if (!string.IsNullOrWhiteSpace(_itemId))
                    await LoadItemId(_itemId);
            });
    }
    string _searchText;
    public string SearchText { get => _searchText; set => SetProperty(ref _searchText, value); }

    bool _pauseScanning;
    public bool PauseScanning { get => _pauseScanning; set => SetProperty(ref _pauseScanning, value); }
    bool _showCamera;
    public bool ShowCamera
    {
        get => _showCamera;
        set => SetProperty(
            ref _showCamera,
            value,
            onChanged: () =>
            {
                // The camera area is 185 units when shown and 0 when hidden. The flashlight is lit
                // only when the camera shows and the stored force state is true; that state falls
                // back to the new value when nothing is stored.
                CameraHeight = value ? 185 : 0;
                var forcedFlashlight = Preferences.Get("ScanFlashlightForceState", value);
                FlashlightOn = value && forcedFlashlight;
            });
    }
    bool _showUnsavedPopup;
    public bool ShowUnsavedPopup { get => _showUnsavedPopup; set => SetProperty(ref _showUnsavedPopup, value); }
    bool _flashlightOn;
    public bool FlashlightOn { get => _flashlightOn; set => SetProperty(
        ref _flashlightOn, value,
        onChanged: () => OnPropertyChanged(nameof(FlashlightButtonColor))); }
    bool _cameraExpanded;
    public bool CameraExpanded { get => _cameraExpanded; set => SetProperty(
        ref _cameraExpanded, value,
        onChanged: () => OnPropertyChanged(nameof(ExpandButtonColor))); }
    /// <summary>
    /// Computed from the list count, so code that changes NewPackages raises the change
    /// notification for it by hand.
    /// </summary>
    public bool SaveEnabled { get => NewPackages.Count > 0; }

    public bool HasBTScanner => Storage.UseBTScanner;

    int _cameraHeight;
    public int CameraHeight { get => _cameraHeight; set => SetProperty(ref _cameraHeight, value); }


    /// <summary>
    /// Both colours come from app resources: Yellow when active, Gray2 otherwise.
    /// </summary>
    public Color FlashlightButtonColor => FlashlightOn ? Application.Current.Resources["Yellow"] as Color :
      Application.Current.Resources["Gray2"] as Color;
    public Color ExpandButtonColor => CameraExpanded ? Application.Current.Resources["Yellow"] as Color :
      Application.Current.Resources["Gray2"] as Color;

    #endregion

    public AddPackageByScanningViewModel()
    {
        // Init runs on a thread-pool thread and is not awaited, so the constructor returns before
        // camera setup finishes.
        _ = Task.Run(Init);
    }
    #region private/public methods
    /// <summary>
    /// Toggle between Scanning window height and color
    /// </summary>

    void ToggleCameraHeight()
    {
        CameraExpanded = !CameraExpanded;
        // Triples or divides by three, so 185 becomes 555 and then 185 again; while the camera is
        // hidden the height stays 0.
        CameraHeight = CameraExpanded ? CameraHeight * 3 :
            CameraHeight / 3;
    }
    /// <summary>
    /// Resets scanning window height and color back to default after a package is scanned
    /// </summary>

    void ResetCameraHeightAfterScan()
    {
        CameraExpanded = false;
        // Sets the same 185 units that ShowCamera uses for a visible camera.
        CameraHeight = 185;
    }
    /// <summary>
    /// Loads the item and stores its connected shipment in memory.
    /// </summary>

    async Task LoadItemId(string itemId)
    {
        // Keeps the item's shipment for AddNewPackage and OnSaveAddPackageCommand.
        var item = await DataStore.GetItemAsync(itemId);
        shipment = item.Shipment;
    }

    public override async Task Init()
    {
        await base.Init();
        // The camera is used only when the device has no built-in scanner and it is not an iOS
        // simulator without a Bluetooth scanner. Even then, it is shown only if camera permission
        // is granted.
        var useCamera = (DeviceInfo.DeviceType != DeviceType.Virtual || DeviceInfo.Platform != DevicePlatform.iOS || Storage.UseBTScanner) && !HardwareManager.HasScanner;
        if (useCamera)
            useCamera = await Util.GrantMe(new Permissions.Camera(), false);
        if (useCamera)
            ShowCamera = true;
        // Navigation stays blocked until OnForceCancelCommand or EditPackage clears it.
        App.BlockNavigation = true;
    }
    #endregion

    #region commands

    public ICommand CancelAddPackageCommand => new AsyncRelayCommand(OnCancelAddPackageCommand);
    public ICommand SaveAddPackageCommand => new AsyncRelayCommand(OnSaveAddPackageCommand);
    public ICommand ForceCancelCommand => new AsyncRelayCommand(OnForceCancelCommand);
    // Toggles device flashlight
    public ICommand ToggleFlashlight => new Command(() =>
    {
        // The new state is stored before flipping, so ShowCamera restores it the next time the
        // camera appears.
        Preferences.Set("ScanFlashlightForceState", !FlashlightOn);
        FlashlightOn = !FlashlightOn;
        SoundManager.HapticOrVibrate(false);
    });
    // Toggles the height of the camera on the add package page
    public ICommand ChangeCameraHeight => new Command(ToggleCameraHeight);
    public ICommand SearchCommand => new Command(() =>
    {
        AddNewPackage(SearchText);
        SearchText = "";
    });
    public ICommand DeletePackageCommand => new AsyncRelayCommand<ShipmentPackage>(async package =>
    {
        SoundManager.HapticOrVibrate(false);
        // Two haptic signals 300 ms apart come before the removal.
        await Task.Delay(300);
        SoundManager.HapticOrVibrate(true);
        NewPackages.Remove(package);
        OnPropertyChanged(nameof(SaveEnabled));
    });
    public ICommand EditPackage => new AsyncRelayCommand<ShipmentPackage>(async shipmentPackage =>
    {
        // Any earlier handler is dropped first so only one save handler is registered; the handler
        // unregisters itself after one message.
        WeakReferenceMessenger.Default.Unregister<PackageSaveMessage>(this);
        WeakReferenceMessenger.Default.Register<PackageSaveMessage>(this, (r, m) => {
            // With a package, the message replaces it at its current index; with null, the result
            // is appended.
            if(shipmentPackage != null)
            {
                int index = NewPackages.IndexOf(shipmentPackage);
                NewPackages[index] = m.Value;
            }
            else
                NewPackages.Add(m.Value);
            WeakReferenceMessenger.Default.Unregister<PackageSaveMessage>(this);
        });
        // Null returns here without navigating, so the handler stays registered and appends the
        // next PackageSaveMessage.
        if (shipmentPackage == null)
            return;

        // Navigation is unblocked so Shell can open the changes page. The package is passed as
        // JSON, in Package mode, with DoNotSave set to true.
        App.BlockNavigation = false;
        var shipmentPackageJson = JsonConvert.SerializeObject(shipmentPackage);
        Dictionary<string, object> query = new() { { "CurrentChangesMode", ShipmentChangesViewModel.ChangesMode.Package },
            { "LoadedItem", shipmentPackageJson }, {"DoNotSave", true }
        };
        await Shell.Current.GoToAsync("ShipmentChangesPage", query);
    });
    Task OnCancelAddPackageCommand()
    {
        // Unsaved packages show a confirmation popup instead of leaving the page.
        if (NewPackages.Any())
        {
            ShowUnsavedPopup = true;
            return Task.CompletedTask;
        }
        return OnForceCancelCommand();
    }
    async Task OnForceCancelCommand()
    {
        // Clears the flashlight and its stored force state, so the next time the camera is shown
        // it starts with the flashlight off.
        FlashlightOn = false;
        Preferences.Set("ScanFlashlightForceState", false);
        App.BlockNavigation = false;
        await ((AsyncRelayCommand)GoBack).ExecuteAsync(null);
    }
    async Task OnSaveAddPackageCommand()
    {
        foreach (var ph in NewPackages)
        {
            // Each collected package is appended directly to the loaded shipment's package list
            // before sync is flagged.
            shipment.ShipmentPackage.Add(ph);
        }
        ServerProxy.NewDataToSync();
        NewPackages.Clear();
        Message = Util.GetLocalized("ShipmentChanges_Text_SentMessage");
        // The list is empty by now, so this goes straight to OnForceCancelCommand and leaves the
        // page.
        await OnCancelAddPackageCommand();
    }


    #endregion
    #region pubic methods
    /// <summary>
    /// Constructs a new package unless one with the same ID has already been added
    /// </summary>
    /// <param name="scanText">
    /// String of numbers that is the package ID
    /// </param>
    public void AddNewPackage(string scanText)
    {
        // Scanning the same ID twice adds one package; the second call finds a matching
        // SPA_PackageId and returns.
        if (string.IsNullOrWhiteSpace(scanText))
            return;
        if (NewPackages.Any(x => x.SPA_PackageId == scanText))
            return;

        // Each new package has quantity 1 and takes OFF_Id from the loaded shipment.
        var package = new ShipmentPackage()
        {
            SPA_PackageId = scanText,
            SPA_Quantity = 1,
            OFF_Id = shipment.OFF_Id,
        };

        // The list change, the camera reset and the SaveEnabled notification are dispatched to the
        // main thread, where changes to bound collections must happen.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            NewPackages.Add(package);
            ResetCameraHeightAfterScan();
            OnPropertyChanged(nameof(SaveEnabled));
        });

    }
    #endregion
}
