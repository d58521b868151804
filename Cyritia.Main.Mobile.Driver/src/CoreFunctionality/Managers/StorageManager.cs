/*
 * Gives the app one settings object with typed properties. Their getters and setters take the
 * property's own name through CallerMemberName and use it as the Preferences key or as the server
 * setting name looked up in the synced DataContainer. Setters raise PropertyChanged under that
 * same name so bindings refresh. Server settings raise nothing and fall back to their defaults
 * while no DataContainer exists. The private constructor subscribes to status messages, which keep
 * Status merged and update the chat badge. Recent hub use counts are stored as JSON in
 * Preferences, one entry per screen and account.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.Messaging;
using Newtonsoft.Json;
using Sentry;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.SyncData;
using Cyritia.Main.Mobile.Driver.Messages;
using Cyritia.Main.Mobile.Driver.Models;
using DataContainer = Cyritia.Main.Mobile.Driver.DataMobile.DataContainer;

namespace Cyritia.Main.Mobile.Driver.CoreFunctionality.Managers;
/// <summary>
/// The app's settings in one place. The driver's own choices are kept in Preferences under the
/// property's name; the office's rules (permissions, POD options, web address) are read from the
/// server settings in the synced data, named like the property, and are read-only here.
/// </summary>
public class StorageManager : INotifyPropertyChanged
{
    /// <summary>
    /// The constructor is private, so this is the only instance and the only messenger
    /// registration.
    /// </summary>
    public static StorageManager Instance { get; } = new StorageManager();

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Status counts merged from every SystemStatusDataUpdateMessage; a null value in a message
    /// leaves the count as it was.
    /// </summary>
    public SystemStatus Status { get; } = new SystemStatus { NewMessages = 0 };

    private StorageManager()
    {
        // The handler reaches the object through r instead of this, so the lambda captures
        // nothing. WeakReferenceMessenger keeps only a weak link, and the static Instance keeps
        // the object alive.
        WeakReferenceMessenger.Default.Register<StorageManager, SystemStatusDataUpdateMessage>(this, (r, m) => r.UpdateStatus(m.Value));
    }

    /// <summary>
    /// With no argument, the caller's member name is used as the property name.
    /// </summary>
    public void OnPropertyChanged([CallerMemberName] string propertyName = "")
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    #region Driver's settings (Preferences)

    /// <summary>
    /// Each property's name is its Preferences key, so renaming a property stops it from reading
    /// the value stored under the old name.
    /// </summary>
    public string Server { get => Get(""); set => Set(value); }
    public string Username { get => Get(""); set => Set(value); }
    public string Password { get => Get(""); set => Set(value); }
    public bool SavePassword { get => Get(false); set => Set(value); }
    public bool AutoLoginEnabled { get => Get(false); set => Set(value); }
    public bool HasEverLoggedIn { get => Get(false); set => Set(value); }
    /// <summary>
    /// Reads true until some code stores false, so a fresh install starts as a first launch.
    /// </summary>
    public bool FirstLaunch { get => Get(true); set => Set(value); }
    public bool DisableGPS { get => Get(false); set => Set(value); }
    public bool UseBTScanner { get => Get(false); set => Set(value); }
    public double FontSizeScaling { get => Get(1.0); set => Set(value); }
    public bool InitializedFontSizeScaling { get => Get(false); set => Set(value); }
    public bool HideMap { get => Get(false); set => Set(value); }
    public bool HideFutureShipments { get => Get(false); set => Set(value); }
    public bool HideLockedShipments { get => Get(false); set => Set(value); }
    /// <summary>
    /// Minutes between repeats of a shipment notification; 0 sends it once.
    /// </summary>
    public int NotificationResendInterval { get => Get(0); set => Set(value); }
    public int RES_Id { get => Get(0); set => Set(value); }
    public int VHC_Id { get => Get(0); set => Set(value); }
    /// <summary>
    /// The enum is stored as its int value. An int that matches no ScanType still casts without
    /// error.
    /// </summary>
    public ScanType LastScanPickupType { get => (ScanType)Get((int)ScanType.Shipment); set => Set((int)value); }
    public ScanType LastScanDeliveryType { get => (ScanType)Get((int)ScanType.Shipment); set => Set((int)value); }
    public int LastScanPickupHub { get => Get(0); set => Set(value); }
    public int LastScanDeliveryHub { get => Get(0); set => Set(value); }
    /// <summary>
    /// This turns true once LastScanPickupType has been set, even to the default Shipment; the
    /// getter alone never stores the key.
    /// </summary>
    public bool LastScanPickupAvailable => Preferences.Default.ContainsKey(nameof(LastScanPickupType));
    public bool LastScanDeliveryAvailable => Preferences.Default.ContainsKey(nameof(LastScanDeliveryType));

    #endregion

    #region Session

    /// <summary>
    /// This is null before a ServerProxy is registered or while it holds no data, and every
    /// server-setting getter then returns its default.
    /// </summary>
    public DataContainer DataContainer => DependencyService.Get<ServerProxy>()?.DataContainer;

    public LoginResource LastSecondaryResource { get; set; }

    /// <summary>
    /// The logged-on resource, or the vehicle on a vehicle device.
    /// </summary>
    public string PrimaryResource
    {
        get
        {
            var persistentData = DependencyService.Get<PersistentData>();
            // A vehicle device reports the vehicle name and any other device the resource name;
            // with no PersistentData registered the result is null.
            return persistentData == null ? null : persistentData.MOT_VehicleDevice ? persistentData.VHC_Name : persistentData.RES_Name;
        }
    }

    public string SecondaryResource => LastSecondaryResource?.Name;

    public double BottomInset => App.SafeAreaHeightBottom;

    #endregion

    #region Office's rules (server settings)

    /// <summary>
    /// Each rule is looked up by its property name through DataContainer.GetSetting, so the name
    /// has to match the server's setting name. Permissions default to true while nothing is synced.
    /// </summary>
    public bool AddImagePermission => Setting(true);
    public bool AddNewDamagePermission => Setting(true);
    public bool AddNewPackagePermission => Setting(true);
    public bool AddNewPriceItemPermission => Setting(true);
    public bool AddPackageByScanningPermission => Setting(true);
    public bool AddServicePermission => Setting(true);
    public bool ArticlesPermission => Setting(true);
    public bool AttachmentsPermission => Setting(true);
    public bool ChangesPermission => Setting(true);
    public bool CreateNewOrderPermission => Setting(true);
    public bool DamagesPermission => Setting(true);
    public bool DeletePriceItemPermission => Setting(true);
    public bool FilterPermission => Setting(true);
    public bool GiveAwayPermission => Setting(true);
    public bool LeaveAtTerminalPermission => Setting(true);
    public bool LoadCarrierPermission => Setting(true);
    public bool LooseItemsPermission => Setting(true);
    public bool ManualStatusChangeDeliveryPermission => Setting(true);
    public bool ManualStatusChangePickUpPermission => Setting(true);
    public bool PackagesPermission => Setting(true);
    public bool PrintPermission => Setting(true);
    public bool PrintAssignmentListPermission => Setting(true);
    public bool ProofOfDeliveryPermission => Setting(true);
    public bool QueryPermission => Setting(true);
    public bool SMSSignaturePermission => Setting(true);
    public bool SaveSortPermission => Setting(true);
    public bool SetArbitraryStatusPermission => Setting(true);
    public bool SetMultipleStatusPermission => Setting(true);
    public bool SetStatusConfirmedInShipmentListPermission => Setting(true);
    public bool SetStatusPickedUpInShipmentListPermission => Setting(true);
    public bool SetStatusDeliveredInShipmentListPermission => Setting(true);
    public bool SortPermission => Setting(true);
    public bool WorkingTimesPermission => Setting(true);
    /// <summary>
    /// The scan comment step is asked only where the office turns it on.
    /// </summary>
    public bool ScanScanCommentPickupPermission => Setting(false);
    public bool ScanScanCommentDeliveryPermission => Setting(false);
    public bool ScanScanCommentArrivalPermission => Setting(false);
    public bool ScanScanCommentDeparturePermission => Setting(false);
    /// <summary>
    /// This stays empty until the office sets a name for the comment step.
    /// </summary>
    public string ScanScanCommentName => Setting("");

    /// <summary>
    /// The POD steps default to on, while ShowPodOnlyAtFinalDelivery defaults to off.
    /// </summary>
    public bool PodCommentEnabled => Setting(true);
    public bool PodPictureEnabled => Setting(true);
    public bool PodPackageCountEnabled => Setting(true);
    public bool ShowPodOnlyAtFinalDelivery => Setting(false);
    /// <summary>
    /// "true" preselects the customer's first e-mail address for the POD.
    /// </summary>
    public string ProofOfDeliveryEmail => Setting("");
    /// <summary>
    /// These rules stay off until the office turns them on.
    /// </summary>
    public bool CheckFreightbillAlways => Setting(false);
    public bool FillLoadCarrierPOD => Setting(false);
    public bool LooseItemForceSetValue => Setting(false);
    public bool ForceReasonWhenRejectingShipment => Setting(false);
    public bool SendRejectMessageWithoutReason => Setting(false);
    public bool ShowLockedShipmentWarning => Setting(true);
    public bool PreventChangeOnLockedShipment => Setting(false);
    public bool GroupConsignments => Setting(false);
    public bool IncludeConsignments => Setting(false);
    public bool IncludeConsignmentChildren => Setting(false);
    public bool UpdateOriginalShipments => Setting(false);
    public bool OpenMenuOnLongClick => Setting(false);
    public bool ShowSettingHideFutureShipments => Setting(true);
    public bool ShowSettingHideLockedShipments => Setting(true);
    public bool ShowSettingDisableGPS => Setting(true);
    /// <summary>
    /// The office's web address, for attachments, documents and tracking links.
    /// </summary>
    public string InternetBaseAddress => Setting("");
    /// <summary>
    /// Empty when the office sets no default or no data is synced.
    /// </summary>
    public string AppDefaultCustomerCode => Setting("");
    public string AppDefaultServiceTypeCode => Setting("");
    /// <summary>
    /// Package fields shown in the package list, e.g. "SPA_PackageId, SPA_Weight".
    /// </summary>
    public string SPA_ListDetails => Setting("");

    #endregion

    #region Public Methods

    /// <summary>
    /// Counts one more use of the hub by this screen in the current session, for
    /// DataContainer.GetHubsDistanceAndUse.
    /// </summary>
    public void SaveAndUpdateRecentHubs(int HUB_Id, int OFF_Id, string usedBy)
    {
        // The counts are keyed by the account GUID as well as the screen, so every logon keeps its
        // own recent hubs.
        string ACD_Guid = DependencyService.Get<PersistentData>()?.ACD_Guid;
        var uses = GetRecentHubs(usedBy, ACD_Guid);
        // A hub seen before is counted up and a new one starts at 1. For example, a stored (1, 5)
        // → 2 plus one more use of hub 5 in office 1 gives 3.
        uses[(OFF_Id, HUB_Id)] = uses.TryGetValue((OFF_Id, HUB_Id), out int count) ? count + 1 : 1;

        // Each entry is written as a three-int array [OFF_Id, HUB_Id, count], for example
        // [[1,5,3]], which GetRecentHubs reads back by position.
        Preferences.Set(RecentHubsKey(usedBy, ACD_Guid), JsonConvert.SerializeObject(uses.Select(u => new[] { u.Key.OFF_Id, u.Key.HUB_Id, u.Value })));
    }

    /// <summary>
    /// Uses per hub (office id, hub id) by this screen in the session.
    /// </summary>
    public Dictionary<(int OFF_Id, int HUB_Id), int> GetRecentHubs(string usedBy, string ACD_Guid)
    {
        // A missing key gives an empty string. Deserializing that yields null, and the ?? below
        // turns it into an empty list.
        var stored = Preferences.Get(RecentHubsKey(usedBy, ACD_Guid), "");
        var uses = new Dictionary<(int OFF_Id, int HUB_Id), int>();
        try
        {
            foreach (var use in JsonConvert.DeserializeObject<List<int[]>>(stored) ?? new List<int[]>())
            {
                // A later entry for the same office and hub overwrites an earlier one. An array
                // shorter than three throws and ends the loop.
                uses[(use[0], use[1])] = use[2];
            }
        }
        catch (Exception e)
        {
            // Unreadable stored data is logged, not thrown, so the caller still gets the entries
            // read before the error.
            Util.LogError(e);
        }

        return uses;
    }

    /// <summary>
    /// Attaches the office's settings to later error reports.
    /// </summary>
    public void SendSettingsToAnalytics()
    {
        // Only active settings that have a name are sent. When a name appears more than once, the
        // first one in order wins. With no DataContainer the result is null and nothing is sent.
        var settings = DataContainer?.Settings.ToArray().Where(set => set.SET_Active && set.SET_Name != null)
            .GroupBy(set => set.SET_Name)
            .ToDictionary(group => group.Key, group => group.First().SET_Value);

        if (settings != null)
        {
            // This sets the scope's Settings context, so events captured after the call carry
            // these settings.
            SentrySdk.ConfigureScope(scope => scope.Contexts["Settings"] = settings);
        }
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// For example, usedBy "Scan" and account GUID g give the key "RecentHubs_Scan_g".
    /// </summary>
    private static string RecentHubsKey(string usedBy, string ACD_Guid) => $"RecentHubs_{usedBy}_{ACD_Guid}";

    /// <summary>
    /// CallerMemberName supplies the property name as the key, so Get(false) inside HideMap reads
    /// the HideMap preference with false as its default.
    /// </summary>
    private T Get<T>(T defaultValue, [CallerMemberName] string key = "") => Preferences.Default.Get(key, defaultValue);

    /// <summary>
    /// The value is stored before anyone is notified, so handlers that read the property see the
    /// new value. The event fires even when the value has not changed.
    /// </summary>
    private void Set<T>(T value, [CallerMemberName] string key = "")
    {
        Preferences.Default.Set(key, value);
        OnPropertyChanged(key);
    }

    /// <summary>
    /// The calling property's name is the setting name passed to GetSetting.
    /// </summary>
    private T Setting<T>(T defaultValue, [CallerMemberName] string name = "")
    {
        // DataContainer is read once into a local, because each read of the property asks
        // DependencyService again.
        var dataContainer = DataContainer;
        return dataContainer == null ? defaultValue : dataContainer.GetSetting(name, defaultValue);
    }

    private void UpdateStatus(SystemStatus status)
    {
        // Only the fields the message carries are replaced. For example, a message holding only
        // NewMessages = 3 sets that field and keeps ShipmentCount, NewShipments and the rest.
        Status.ShipmentCount = status.ShipmentCount ?? Status.ShipmentCount;
        Status.NewShipments = status.NewShipments ?? Status.NewShipments;
        Status.RevokedShipments = status.RevokedShipments ?? Status.RevokedShipments;
        Status.NewMessages = status.NewMessages ?? Status.NewMessages;
        Status.LatestStatusChangeAt = status.LatestStatusChangeAt ?? Status.LatestStatusChangeAt;
        Status.LatestStatus = status.LatestStatus ?? Status.LatestStatus;
        // The chat tab's badge counts the unread messages (the platform's shell renderer draws it).
        if (status.NewMessages != null)
            DependencyService.Get<ShellTabbarBadgeManager>()?.SetBadgeCount((int)ShellTabbarBadgeManager.TabIndex.Chat, Status.NewMessages.Value);
    }

    #endregion
}
