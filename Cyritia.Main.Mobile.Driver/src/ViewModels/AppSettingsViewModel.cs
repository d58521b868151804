/*
 * Backs the app settings screen: it holds the server address, decides whether camera scanning is
 * offered, scales fonts and imports a scanner configuration file. The server address can be typed,
 * cleared or read from a scanned QR code, and each of these goes through the Server setter. That
 * setter saves valid values to Storage and checks camera scanning again. Scan results from the
 * messenger are parsed only between OnAppearing, which registers for ScanResultMessage, and
 * OnDisappearing, which unregisters and tells other views that settings closed.
 */
using System.Reflection;
using System.Windows.Input;
using BarcodeScanning;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.ApplicationModel;
using Cyritia.Main.Mobile.Driver.CoreFunctionality;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.Managers;
using Cyritia.Main.Mobile.Driver.Messages;
using Cyritia.Main.Mobile.Driver.Services;
using Permissions = Microsoft.Maui.ApplicationModel.Permissions;

namespace Cyritia.Main.Mobile.Driver.ViewModels;

public class AppSettingsViewModel : BaseViewModel
{
    private bool _showScan;
    private string _server;
    private bool _entryIsDirty;

    #region Public Properties

    public bool ShowScan
    {
        get => _showScan;
        // Setting true broadcasts ShowingScanMessage; setting false sends nothing.
        set => SetProperty(ref _showScan, value, () =>
        {
            if (value)
                WeakReferenceMessenger.Default.Send(new ShowingScanMessage(true));
        });
    }

    public string Server
    {
        get => _server;
        set
        {
            // The camera check is queued on the main thread and not awaited, so ShowScan updates
            // after this setter has returned and after _server already holds the new value.
            Task.Run(() => MainThread.InvokeOnMainThreadAsync(async () =>
            {
                var cameraPermission = await CanShowScan(value);
                return ShowScan = cameraPermission;
            }));

            _server = value;

            // Text that fails the check stays in the entry but is not saved, so Storage.Server
            // keeps the last valid address.
            if (Util.IsValidHttpAddressOrCloudPrefix(value))
                Storage.Server = value;

            OnPropertyChanged(nameof(Server));
        }
    }

    public bool EntryIsDirty
    {
        get => _entryIsDirty;
        set
        {
            // Changes are ignored unless a session is logged in and the value differs, so a
            // repeated value or a logged-out state raises no notification.
            if (value != _entryIsDirty && SessionManager.LoggedIn)
            {
                _entryIsDirty = value;
                OnPropertyChanged(nameof(EntryIsDirty));
            }
        }
    }
    
    public string AppVersion => AppInfo.VersionString;
    public bool ShowPermissionsError { get; set; }
    public bool PanasonicDevice => HardwareManager.IsPanasonic;
    public bool ShowSettingHideFutureShipments => Storage.ShowSettingHideFutureShipments && SessionManager.LoggedIn;
    public bool ShowSettingHideLockedShipments => Storage.ShowSettingHideLockedShipments && SessionManager.LoggedIn;
    public bool ShowSettingDisableGPS => Storage.ShowSettingDisableGPS && SessionManager.LoggedIn;
    public bool SaveButtonEnabled { get; set; } = true;

    public double FontSizeScaling
    {
        get => Storage.FontSizeScaling;
        set
        {
            // Values within 0.0125 of 1 snap to exactly 1. For example, 1.01 becomes 1, and if the
            // stored scale was 1.2, FontSizeResetMessage is sent before the 1 is stored. A
            // repeated 1 sends nothing because the stored value is already 1.
            var newValue = value is > 0.9875 and < 1.0125 ? 1 : value;
            if (Storage.FontSizeScaling != 1 && newValue == 1)
                WeakReferenceMessenger.Default.Send(new FontSizeResetMessage(true));

            Storage.FontSizeScaling = newValue;
            OnPropertyChanged(nameof(FontSizeScaling));
            // Large, Medium and Small are announced as well, so bindings on these sizes are
            // re-read together with the new scale.
            OnPropertyChanged(nameof(Large));
            OnPropertyChanged(nameof(Medium));
            OnPropertyChanged(nameof(Small));
        }
    }

    public Command SaveCommand => new(OnSave);
    public Command ClosePermissionPopupAndGoToSettings => new(() =>
    {
        ShowPermissionsError = false;
        OnPropertyChanged(nameof(ShowPermissionsError));
        GoToSystemSettings.Execute(null);
    });

    public Command ImportDataWedge => new(OnImportDataWedge);
    public Command ClearServerUrl => new(() => Server = string.Empty);
    public ICommand ParseSettingsQRCodeCommand => new Command<HashSet<BarcodeResult>>(results =>
    {
        // Only the first result's DisplayValue is parsed; an empty or null set is ignored.
        if (results?.Count > 0)
            ParseSettingsQRCode(results?.FirstOrDefault()?.DisplayValue);
    });

    public double Large { get; } = (double)Application.Current.Resources["LargeFontSize"];
    public double Medium { get; } = (double)Application.Current.Resources["MediumFontSize"];
    public double Small { get; } = (double)Application.Current.Resources["SmallFontSize"];

    #endregion

    #region Constructors

    public AppSettingsViewModel()
    {
        OnPropertyChanged(nameof(AppVersion));
        OnPropertyChanged(nameof(PanasonicDevice));
        // Assigning through the setter means opening the screen also starts the camera check and
        // saves the stored value again if it is valid.
        Server = Storage.Server;
    }

    #endregion

    #region Public Methods

    public async Task OnAppearing()
    {
        var hasPermission = await CanShowScan(Server);
        // The permission popup appears only when no server is set, camera permission is missing
        // and the device has no hardware scanner; with a hardware scanner, ShowScan is left
        // unchanged.
        if (string.IsNullOrWhiteSpace(Server) && !hasPermission && !HardwareManager.HasScanner)
        {
            ShowPermissionsError = true;
            OnPropertyChanged(nameof(ShowPermissionsError));
        }
        else if (!HardwareManager.HasScanner)
        {
            ShowScan = hasPermission;
        }

        // Registered here and removed in OnDisappearing, so scans that arrive while the page is
        // hidden are not parsed.
        WeakReferenceMessenger.Default.Register<ScanResultMessage>(this, (_, m) => { ParseSettingsQRCode(m.Value); });
    }

    public void OnDisappearing()
    {
        // RecreateViewsMessage goes out before the scan handler is removed, and
        // ClosingSettingsMessage goes out after it.
        WeakReferenceMessenger.Default.Send(new RecreateViewsMessage(true));
        WeakReferenceMessenger.Default.Unregister<ScanResultMessage>(this);
        WeakReferenceMessenger.Default.Send(new ClosingSettingsMessage(true));
    }

    #endregion

    #region Private Methods

    private async void OnSave()
    {
        // The button is disabled and announced before the modal pop is awaited.
        SaveButtonEnabled = false;
        OnPropertyChanged(nameof(SaveButtonEnabled));
        await Shell.Current.Navigation.PopModalAsync();
    }

    private async void OnImportDataWedge()
    {
        byte[] byteArray = null;

        // Without storage write permission the import stops before the resource is read.
        var storageWrite = await CoreFunctionality.Util.GetOrRequestPermissionAsync(new Permissions.StorageWrite(), false);

        if (storageWrite != PermissionStatus.Granted)
            return;

        try
        {
            var assembly =
                PersistentData.GetType().GetTypeInfo().Assembly;
            using var stream =
                assembly.GetManifestResourceStream("Cyritia.Main.Mobile.Driver.Assets.DataWedgeFZN1.db");

            using var streamReader = new BinaryReader(stream!);

            // The whole embedded resource is read in one call; a missing resource throws here, the
            // error is logged and byteArray stays null.
            byteArray = streamReader.ReadBytes((int)stream!.Length);
        }
        catch (Exception e)
        {
            Util.LogError(e);
        }

        // Null or empty data means nothing is written.
        if (byteArray is not { Length: > 0 }) 
            return;
        
        var externalStoragePath = DependencyService.Get<IExternalStoragePath>().GetExternalStoragePath();
        // The file goes into an autoimport folder under the external storage path; write failures,
        // such as a missing folder, are only logged.
        var path = Path.Combine(externalStoragePath, "com.panasonic.mobile.barcodereader", "autoimport", "DataWedgeFZN1.db");
        try
        {
            File.WriteAllBytes(path, byteArray);
        }
        catch (Exception e)
        {
            Util.LogError(e);
        }
    }

    private async Task<bool> CanShowScan(string input)
    {
        // Camera permission is requested only when the input is blank and no hardware scanner
        // exists; otherwise the result is false without asking.
        var canShowScan = string.IsNullOrWhiteSpace(input) && !HardwareManager.HasScanner;
        if (canShowScan)
            canShowScan = await CoreFunctionality.Util.GrantMe(new Permissions.Camera(), false);

        return canShowScan;
    }

    public void ParseSettingsQRCode(string scan)
    {
        if (string.IsNullOrWhiteSpace(scan))
            return;

        try
        {
            // A scan is applied only when Util.GetServer yields both a non-blank identifier and a
            // non-blank url; assigning Server then saves it through the setter.
            var (url, port, identifier) = Util.GetServer(scan);
            if (string.IsNullOrWhiteSpace(identifier))
                ErrorMessage = CoreFunctionality.Util.GetLocalized("AppSettings_Text_SocketCode");
            else if (!string.IsNullOrWhiteSpace(url))
            {
                Server = url;
                return;
            }

            // Otherwise the message is chosen from the lowercased scan text: a "fleet101k2mobile"
            // prefix gives WrongQRCode, any "terminalservice" substring gives TerminalService, and
            // anything else gives ScanFailed. For example, a scan containing "TerminalService"
            // matches the second case.
            if (scan?.ToLower().StartsWith("fleet101k2mobile") == true)
                ErrorMessage = CoreFunctionality.Util.GetLocalized("AppSettings_Text_WrongQRCode");
            else if (scan?.ToLower().Contains("terminalservice") == true)
                ErrorMessage = CoreFunctionality.Util.GetLocalized("AppSettings_Text_TerminalService");
            else
                ErrorMessage = CoreFunctionality.Util.GetLocalized("AppSettings_Text_ScanFailed");
        }
        catch (Exception e)
        {
            // Any exception while parsing is logged and shown as the generic scan failure.
            Util.LogError(e);
            ErrorMessage = CoreFunctionality.Util.GetLocalized("AppSettings_Text_ScanFailed");
        }
    }

    #endregion
}
