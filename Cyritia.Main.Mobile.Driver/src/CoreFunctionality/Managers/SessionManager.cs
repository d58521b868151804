/*
 * Drives the driver session against the server: Connect initializes the server proxy and logs on
 * off the UI thread, Login reports the start of work, loads the server's design and starts syncing
 * and location tracking, and Logout reverses this and wipes local data. Its collaborators (server
 * proxy, persistent data, location manager, design loader) are resolved lazily from
 * DependencyService and cached. The private _started flag pairs Start with Stop, so the proxy is
 * stopped at most once per start. Resource ids chosen through SetPrimaryResource and
 * SetSecondaryResource are kept in Preferences and PersistentData, and the status calls read the
 * PersistentData ids.
 */
using Microsoft.Maui.Controls;

using Cyritia.Main.Mobile.Driver.Services;

using Cyritia.Main.Mobile.Driver.Messages;
using Cyritia.Main.Mobile.Driver.Views;
using Cyritia.Main.Mobile.Driver.Models;

using Newtonsoft.Json;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.SyncData.Data;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.SyncData;
using System.Collections.Generic;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.Shipments.Designs;
using CommunityToolkit.Mvvm.Messaging;
using static Cyritia.Main.Mobile.SyncData.ResourceStatusLog;
using Item = Cyritia.Main.Mobile.Driver.Models.Item;

namespace Cyritia.Main.Mobile.Driver.CoreFunctionality.Managers;
public class SessionManager
{
    /// <summary>
    /// Set by Login and cleared by Logout; it is separate from the live connection state that
    /// ConnectedAndLoggedOn reads.
    /// </summary>
    public bool LoggedIn { get; set; }

    public bool ConnectedAndLoggedOn
    {
        get
        {
            return ServerProxy.ConnectionStatus == Cyritia.Main.Mobile.Driver.CoreFunctionality.SyncData.SocketV2.MethodsSocketProxy.ConnectionStatusType.ConnectedAndLoggedOn;
        }
    }

    ServerProxy _serverProxy;
    PersistentData _persistentData;
    LocationManager _locationManager;
    Loader _designLoader;
    /// <summary>
    /// Set at the beginning of Start and cleared by Stop, so Stop does nothing unless Start has run
    /// since the last stop.
    /// </summary>
    bool _started = false;

    /// <summary>
    /// Resolved on first access and cached; if DependencyService returns null, the lookup is tried
    /// again on the next access. The other three accessors below work the same way.
    /// </summary>
    ServerProxy ServerProxy
    {
        get
        {
            if (_serverProxy == null)
            {
                _serverProxy = DependencyService.Get<ServerProxy>();
            }

            return _serverProxy;
        }
    }

    PersistentData PersistentData
    {
        get
        {
            if (_persistentData == null)
            {
                _persistentData = DependencyService.Get<PersistentData>();
            }

            return _persistentData;
        }
    }

    LocationManager LocationManager
    {
        get
        {
            if (_locationManager == null)
            {
                _locationManager = DependencyService.Get<LocationManager>();
            }

            return _locationManager;
        }
    }

    Loader DesignLoader
    {
        get
        {
            if (_designLoader == null)
            {
                _designLoader = DependencyService.Get<Loader>();
            }

            return _designLoader;
        }
    }

    /// <summary>
    /// Runs the blocking Initialize and Logon calls on the thread pool so the caller's thread is
    /// not held, and passes the logon result back unchanged.
    /// </summary>
    public async Task<ServerProxy.LogonResults> Connect(string server, string username, string password)
    {
        var results = await Task.Run(() =>
        {
            ServerProxy.Initialize(server);
            return ServerProxy.Logon(username, password, true);
        });
        return results;
    }

    public async Task Login()
    {
        // Status is reported before Start, so the server sees the StartWork state before the design
        // is downloaded and syncing begins.
        ServerProxy.SetResourceStatus(RST_ResourceStatusType.StartWork, PersistentData.RES_Id, PersistentData.VHC_Id, true);
        await Start();

        // Location tracking is started on the main thread, and awaited, only when GPS is not
        // disabled in storage.
        if (!StorageManager.Instance.DisableGPS)
        {
            await MainThread.InvokeOnMainThreadAsync(async () => await LocationManager.StartListening());
        }

        // Posted to the main thread without waiting, so the password may still be set at the
        // moment LoggedIn becomes true.
        if (!StorageManager.Instance.SavePassword)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                StorageManager.Instance.Password = "";
            });
        }
        LoggedIn = true;
    }

    /// <summary>
    /// _started is set before any step that can throw, so a later Stop still stops the proxy if
    /// Start fails partway. The design is added to the loader before being loaded by its default
    /// name, and the property settings are fetched last, after the proxy has started.
    /// </summary>
    async Task Start()
    {
        _started = true;
        ReportsManager.LogDebug("GlobalData Start Start");

        var design = DownloadDesign();

        // design is null when the download failed or returned nothing, and it is passed on as it
        // is.
        await DesignLoader.AddDesign(design);

        DesignLoader.Load(DesignLoader.DefaultDesignName);

        ServerProxy.Start(PersistentData.ACD_Guid);

        LoadDesignPropertySettings();
        ReportsManager.LogDebug("GlobalData Start Done");
    }

    void LoadDesignPropertySettings()
    {
        try
        {
            var result = ServerProxy.SynchronizeWorker.GetDesignPropertiesSettings(PersistentData.OFF_Id);

            // The result is JSON with string keys and boolean values; a blank result keeps the
            // settings already held, and a failed call or bad payload is only logged.
            if (!string.IsNullOrWhiteSpace(result))
            {
                PersistentData.DesignPropertySettings = JsonConvert.DeserializeObject<Dictionary<string, bool>>(result);
            }
        }
        catch (Exception e)
        {
            Util.LogError(e);
        }
    }

    /// <summary>
    /// Returns null when the server sends a blank string or when the call or the XML parsing
    /// throws, since LoadXml errors fall into the same handler.
    /// </summary>
    System.Xml.XmlDocument DownloadDesign()
    {
        try
        {
            var result = ServerProxy.SynchronizeWorker.GetDesign();

            if (!string.IsNullOrWhiteSpace(result))
            {
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                doc.LoadXml(result);
                return doc;
            }
            return null;

        }
        catch (Exception e)
        {
            Util.LogError(e);
            return null;
        }
    }

    /// <summary>
    /// Null is ignored. The resource is always remembered as the last secondary one; only a
    /// Resource or a Vehicle payload also updates the matching id and name in PersistentData and
    /// persists the id under RES_Id or VHC_Id, and any other payload type changes nothing else.
    /// </summary>
    public void SetSecondaryResource(LoginResource lr)
    {
        if (lr == null)
            return;

        StorageManager.Instance.LastSecondaryResource = lr;

        if (lr.EmployeeOrVehicle is Cyritia.Main.Mobile.SyncData.Resource resource)
        {
            PersistentData.RES_Id = resource.RES_Id;
            PersistentData.RES_Name = resource.RES_Name;
            Preferences.Set("RES_Id", PersistentData.RES_Id);
        }
        else if (lr.EmployeeOrVehicle is Cyritia.Main.Mobile.SyncData.Vehicle vehicle)
        {
            PersistentData.VHC_Id = vehicle.VHC_Id;
            PersistentData.VHC_Name = vehicle.VHC_Name;
            Preferences.Set("VHC_Id", PersistentData.VHC_Id);
        }
    }

    /// <summary>
    /// Persists just one id, chosen by whether the logon is for a vehicle device; PersistentData
    /// itself is not changed here, and null is ignored.
    /// </summary>
    public void SetPrimaryResource(LogonInformation li)
    {
        if (li == null)
            return;

        if (li.VehicleDevice)
        {
            Preferences.Set("VHC_Id", li.VHC_Id);
        }
        else
        {
            Preferences.Set("RES_Id", li.RES_Id);
        }
    }

    /// <summary>
    /// Any exception is logged and skips the remaining steps, so in that case LoggedIn keeps its
    /// old value and the reminder timer keeps running.
    /// </summary>
    public async Task Logout(bool force = false)
    {
        try
        {
            if (!StorageManager.Instance.SavePassword)
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    StorageManager.Instance.Password = "";
                });
            }

            await LocationManager.StopListening();
            // EndWork is reported only when at least one id is set; both ids are expected to be
            // zero or positive.
            if (PersistentData.RES_Id + PersistentData.VHC_Id > 0)
                ServerProxy.SetResourceStatus(RST_ResourceStatusType.EndWork, PersistentData.RES_Id, PersistentData.VHC_Id, true);

            // Local items are cleared first, then the list and base menu view models are told to
            // drop their copies.
            await DependencyService.Get<IDataStore<Item>>().ClearItemsAsync();
            WeakReferenceMessenger.Default.Send(new ClearItemsListsMessage(true));
            WeakReferenceMessenger.Default.Send(new ClearBaseMenuViewModelMessage(true));
            // The messages go with the data below, and so does their unread count.
            WeakReferenceMessenger.Default.Send(new SystemStatusDataUpdateMessage(new SystemStatus { NewMessages = 0 }));

            Preferences.Set("AutoLoginEnabled", false);
            SwipeBox.PauseSwipe = false;

            // ConfigureAwait(false) lets the rest of Logout continue off the main thread, which is
            // why the UI work below is posted back through MainThread.
            await Task.Run(async () =>
            {
                await Task.Delay(1000); // wait a sec just to work around some time race issue happening with virtualizing grid
                LogoutAndClearPersistentData();
            }).ConfigureAwait(false);

            MainThread.BeginInvokeOnMainThread(() =>
            {
                // A list load pending at logout may have refilled the lists before the data was wiped.
                WeakReferenceMessenger.Default.Send(new ClearItemsListsMessage(true));
                // With any connection status other than None, PersistentData is reloaded without
                // reconnecting, because startConnection is false.
                if (ServerProxy.ConnectionStatus != Cyritia.Main.Mobile.Driver.CoreFunctionality.SyncData.SocketV2.MethodsSocketProxy.ConnectionStatusType.None)
                {
                    Initialize(false);
                }
            });

            DependencyService.Get<INotificationManager>().CancelPendingNotifications();

            App.LogoutReminderTimer.Stop();
            LoggedIn = false;
        }
        catch (Exception e)
        {
            Util.LogError(e);
        }
    }

    /// <summary>
    /// Stops the proxy without clearing the sync time, then wipes the persistent object data and
    /// the proxy's data container; it always returns true.
    /// </summary>
    public bool LogoutAndClearPersistentData()
    {
        Stop(false);
        PersistentData.ClearObjectData();
        ServerProxy.DataContainer.Clear(true, true);
        return true;
    }


    public void Stop(bool writeDataToFile = false)
    {
        if (!_started)
            return;

        _started = false;
        ReportsManager.LogDebug("GlobalData Stop Begin");
        // Covers the lazy accessor returning null when no proxy is registered.
        if (ServerProxy != null)
        {
            ServerProxy.Stop(30);

            // The previous dynamic sync time is cleared only when writeDataToFile is true; the
            // logout path passes false.
            if (writeDataToFile)
            {
                ServerProxy.DataContainer.ClearPreviousDynamicSyncTime();
            }
        }
        ReportsManager.LogDebug("GlobalData Stop Done");
    }

    /// <summary>
    /// Always reloads PersistentData; the proxy is initialized only when startConnection is true
    /// and a non-blank server is given, so the default empty server skips it.
    /// </summary>
    public void Initialize(bool startConnection = true, string server = "")
    {
        PersistentData.Load();
        if (startConnection && !string.IsNullOrWhiteSpace(server))
        {
            ServerProxy.Initialize(server);
        }
    }
}
