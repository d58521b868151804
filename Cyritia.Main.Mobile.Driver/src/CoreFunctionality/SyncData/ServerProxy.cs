/*
 * Gives the app one entry point to server synchronization over a SynchronizeWorker and an
 * EventQueue. The constructor forwards the worker's NewChanges into the queue, so DataUpdated
 * subscribers get changes on the queue's thread. Local records such as positions, orders and
 * resource status logs go into the worker's DataContainer, and NewDataToSync then tells the worker
 * to send them. Logon checks the connection, signs in, compares versions and copies the session
 * settings into PersistentData. The Get methods return null when the connection check fails and an
 * empty string when the server returns nothing.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Platform;
using Cyritia.Main.AdjustedTime;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.Managers;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.SyncData.Data;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.SyncData.SocketV2;
using Cyritia.Main.Mobile.Driver.DataMobile;
using Cyritia.Main.Mobile.Driver.Messages;
using Cyritia.Main.Mobile.Driver.Models;
using Cyritia.Main.Mobile.SyncData;
using Position = Cyritia.Main.Mobile.SyncData.Position;
using Shipment = Cyritia.Main.Mobile.SyncData.Shipment;
using ResourceStatusLog = Cyritia.Main.Mobile.SyncData.ResourceStatusLog;
using DataContainer = Cyritia.Main.Mobile.Driver.DataMobile.DataContainer;

namespace Cyritia.Main.Mobile.Driver.CoreFunctionality.SyncData;
public class ServerProxy
{
    /// <summary>
    /// Outcome of Logon. Error also covers blank credentials, a failed connection check and
    /// exceptions.
    /// </summary>
    public enum LogonResults
    {
        Error,
        WrongPassword,
        Success,
        UpdateRequired
    }

    public enum TransferStatuses
    {
        None,
        InProgress,
        Succeeded,
        Failed
    }

    /// <summary>
    /// Set only when Logon fails its connection check or throws; WrongPassword and UpdateRequired
    /// leave the previous text in place.
    /// </summary>
    private string _errorDescription;
    private SynchronizeWorker _synchronizeWorker = new();
    private EventQueue _eventQueue = new();
    /// <summary>
    /// Cached server replies for GetEmployees and GetVehicles, reused only when the caller passes
    /// forceSync false.
    /// </summary>
    private string _employees;
    private string _vehicles;

    public MethodsSocketProxy.ConnectionStatusType ConnectionStatus => _synchronizeWorker != null
        ? _synchronizeWorker.ConnectionStatus
        : MethodsSocketProxy.ConnectionStatusType.Disconnected;

    /// <summary>
    /// Resolved from DependencyService on first use and then kept.
    /// </summary>
    private PersistentData PersistentData => _persistentData ??= DependencyService.Get<PersistentData>();
    private PersistentData _persistentData;

    private SyncDataLog SyncDataLog => _syncDataLog ??= DependencyService.Get<SyncDataLog>();
    private SyncDataLog _syncDataLog;

    public event EventHandler<VersionEventArgs> NewVersionRequired;
    /// <summary>
    /// Returns true when no handler is attached or all handlers ran, and false only when a handler
    /// threw. Logon treats a false result as no update being required.
    /// </summary>
    protected bool OnNewVersionRequired(UpdateCheckResult updateCheckResult)
    {
        try
        {
            if (NewVersionRequired != null)
            {
                NewVersionRequired(this, new VersionEventArgs(updateCheckResult));
            }

            return true;
        }
        catch (Exception ex)
        {
            Util.LogError(ex);
            return false;
        }
    }

    public ServerProxy()
    {
        _synchronizeWorker.SyncStatusChanged += _synchronizeWorker_SyncStatusChanged;
        // Changes found by the worker reach DataUpdated subscribers only through this subscription
        // and the event queue's worker thread.
        _synchronizeWorker.NewChanges += _synchronizeWorker_NewChanges;
    }

    public Position RegisterNewLocation(decimal longitude, decimal latitude, decimal altitude, decimal heading, decimal speed)
    {
        try
        {
            Position position = new Driver.DataMobile.Position();
            position.OFF_Id = PersistentData.OFF_Id;
            position.POS_Time = AdjustedTime;
            position.AdjustedTimes = AdjustedTimeExists;
            position.POS_Longitude = longitude;
            position.POS_Latitude = latitude;
            position.POS_Altitude = altitude;
            position.POS_Direction = heading;
            // Multiplies the given speed by 3.6 before storing it; for example, 10 becomes 36.0.
            position.POS_Speed = speed * 3.6m;

            // A fix with latitude or longitude exactly zero is returned to the caller but is
            // neither stored, set as latest nor synced.
            if (position.POS_Latitude != 0 && position.POS_Longitude != 0)
            {
                DataContainer.Positions.Add(position);
                DataContainer.LatestPosition = position;
                NewDataToSync();
            }

            return position;
        }
        catch (Exception ex)
        {
            Util.LogError(ex);
            // Null means building or storing the position threw; the error is logged.
            return null;
        }
    }

    public SynchronizeWorker SynchronizeWorker => _synchronizeWorker;

    public DataContainer DataContainer => _synchronizeWorker.DataContainer;

    public EventQueue EventQueue => _eventQueue;

    public DateTime AdjustedTime => _synchronizeWorker.AdjustedTime;

    public bool AdjustedTimeExists => _synchronizeWorker.AdjustedTimeExists;

    public string ErrorDescription => _errorDescription;

    public int DataTransmitted
    {
        get => _synchronizeWorker?.DataTransmitted ?? 0;
        set { if (_synchronizeWorker != null) { _synchronizeWorker.DataTransmitted = value; } }
    }

    public void Initialize(string server)
    {
        // Passes the server and this app's major, minor and build numbers to the worker.
        _synchronizeWorker.Initialize(server,
            AppInfo.Version.Major,
            AppInfo.Version.Minor,
            AppInfo.Version.Build);
    }

    public void NewDataToSync()
    {
        try
        {
            _synchronizeWorker.NewDataToSync();
            // Queues a status event with SyncStatuses.None so ConnectionOrSyncStatusChanged
            // listeners refresh after each local change.
            _eventQueue.QueueOnConnectionStatusChanged(_synchronizeWorker.ConnectionStatus, SynchronizeWorker.SyncStatuses.None);
        }
        catch (Exception ex)
        {
            Util.LogError(ex);
        }
    }

    public void Start(string ACD_Guid)
    {
        // The queue is started first so the worker's first changes are fired as they arrive.
        _eventQueue.Start();
        _synchronizeWorker.StartSynchronizeWorker(ACD_Guid, 30, _synchronizeWorker.NewDataToWaitingToBeSynced);
    }

    public void Stop(int timeoutSeconds)
    {
        // The queue always gets a fixed 5-second wait; timeoutSeconds applies only to the worker.
        _eventQueue.Stop(5);
        _synchronizeWorker.Stop(timeoutSeconds);
    }

    public LogonResults Logon(string username, string password, bool saveLoginTime = true)
    {
        // Blank credentials fail before any server contact or change to stored data.
        if (string.IsNullOrWhiteSpace(username) || string.IsNullOrWhiteSpace(password))
        {
            return LogonResults.Error;
        }

        try
        {
            SyncDataLog.Update(SyncProgressEventArgs.ActionType.Logon, SyncProgressEventArgs.StatusType.CheckingConnection, 0, 0);
            // Stored object data is cleared before the connection check, so it is gone even when
            // the logon then fails.
            PersistentData.ClearObjectData();

            if (!_synchronizeWorker.VerifyConnection(false))
            {
                _errorDescription = Util.GetLocalized("Error_ConnectingToServer");
                return LogonResults.Error;
            }

            SyncDataLog.Update(SyncProgressEventArgs.ActionType.Logon, SyncProgressEventArgs.StatusType.SendingRequest, 0, 0);
            LogonInformation logonInformation = _synchronizeWorker.Logon(username, password);

            // A missing reply or an empty ACD_Guid is reported as WrongPassword.
            if (logonInformation == null || logonInformation.ACD_Guid == string.Empty)
            {
                SyncDataLog.Update(SyncProgressEventArgs.ActionType.Logon, SyncProgressEventArgs.StatusType.Failed, 0, 0);
                return LogonResults.WrongPassword;
            }
            
            // Returns before anything is saved to PersistentData, so an outdated app stays logged
            // out. Any NewVersionRequired handler runs first.
            if (CheckIfSoftwareUpdateIsNeeded(logonInformation.OFF_Major, logonInformation.OFF_Minor, logonInformation.OFF_Build))
            {
                return LogonResults.UpdateRequired;
            }

            // The office id from the logon is stored as OFF_Id, RES_OFF_Id and VHC_OFF_Id alike.
            PersistentData.OFF_Id = logonInformation.ACD_OFF_Id;
            PersistentData.ACD_Guid = logonInformation.ACD_Guid;
            PersistentData.RES_OFF_Id = logonInformation.ACD_OFF_Id;
            PersistentData.VHC_OFF_Id = logonInformation.ACD_OFF_Id;
            PersistentData.OFF_ChooseVehicle = logonInformation.OFF_ChooseVehicle;
            PersistentData.OFF_ChooseVehicleIfSupplier = logonInformation.OFF_ChooseVehicleIfSupplier;
            PersistentData.OFF_ShowOnlySuppliersVehicles = logonInformation.OFF_ShowOnlySuppliersVehicles;
            PersistentData.ChooseSecondaryResourceOptional = logonInformation.OFF_ChooseVehicleOptional;
            PersistentData.ChooseSecondaryResourceOptionalIfSupplier = logonInformation.OFF_ChooseVehicleIfSupplierOptional;
            PersistentData.MOT_VehicleDevice = logonInformation.VehicleDevice;
            PersistentData.MOT_AssignToDriver = logonInformation.AssignToDriver;
            PersistentData.MOT_AssignToVehicle = logonInformation.AssignToVehicle;
            PersistentData.OFF_Version = logonInformation.OFF_Version;
            // Both ids are zeroed first so the branch below leaves the other one at zero; for
            // example, a vehicle device logon ends with RES_Id 0.
            PersistentData.VHC_Id = PersistentData.RES_Id = 0;
            // Name, Number and ExternalSupplierId go to the vehicle fields on a vehicle device and
            // to the resource fields otherwise.
            if (logonInformation.VehicleDevice)
            {
                PersistentData.VHC_Id = logonInformation.VHC_Id;
                PersistentData.VHC_Name = logonInformation.Name;
                PersistentData.VHC_Number = logonInformation.Number;
                PersistentData.VHC_ExternalSupplierId = logonInformation.ExternalSupplierId;
            }
            else
            {
                PersistentData.RES_Id = logonInformation.RES_Id;
                PersistentData.RES_Name = logonInformation.Name;
                PersistentData.RES_ShortId = logonInformation.Number;
                PersistentData.RES_ExternalSupplierId = logonInformation.ExternalSupplierId;
            }

            DependencyService.Get<SessionManager>().SetPrimaryResource(logonInformation);

            // Passing false keeps the previously stored login time.
            if (saveLoginTime)
            {
                PersistentData.LoginTime = Time.Now;
            }

            SyncDataLog.Update(SyncProgressEventArgs.ActionType.Logon, SyncProgressEventArgs.StatusType.Success, 0, 0);

            return LogonResults.Success;
        }
        catch (Exception ex)
        {
            Util.LogError(ex);
            _errorDescription = ex.Message;
            return LogonResults.Error;
        }
    }

    public void CreateNewOrder(Shipment shi)
    {
        // The shipment and both addresses are marked as new objects. AddressFrom and AddressTo
        // must be non-null, as nothing in this method catches an exception.
        shi.RegisterChange((int)SyncBase.PropertyNumbers.NewObjectClearAndIgnoreChanges, null, "CreateNewOrder");
        shi.AddressFrom.RegisterChange((int)SyncBase.PropertyNumbers.NewObjectClearAndIgnoreChanges, null, "CreateNewOrder");
        shi.AddressTo.RegisterChange((int)SyncBase.PropertyNumbers.NewObjectClearAndIgnoreChanges, null, "CreateNewOrder");

        // An unset order date becomes the current time; a date that is already set is kept.
        shi.SHI_OrderDate = shi.SHI_OrderDate == default ? Time.Now : shi.SHI_OrderDate;
        shi.AdjustedTimes = AdjustedTimeExists;

        DataContainer.Shipments.Add(shi);
        NewDataToSync();
    }

    public void SetResourceStatus(ResourceStatusLog.RST_ResourceStatusType RST_Id, int RES_Id, int VHC_Id, bool triggerSync)
    {
        Cyritia.Main.Mobile.Driver.DataMobile.ResourceStatusLog resourceStatusLog = new Cyritia.Main.Mobile.Driver.DataMobile.ResourceStatusLog
        {
            OFF_Id = this.PersistentData.OFF_Id,
            RSL_RST_Id = RST_Id,
            RSL_RES_Id = RES_Id,
            RSL_VHC_Id = VHC_Id,
            RSL_Outgoing = false,
            RSL_LogTime = AdjustedTime,
            AdjustedTimes = AdjustedTimeExists
        };

        DataContainer.ResourceStatusLog.Add(resourceStatusLog);

        // With triggerSync false, the entry stays in DataContainer until a later NewDataToSync.
        if (triggerSync)
        {
            NewDataToSync();
        }

        // The status message is sent whether or not a sync was triggered.
        WeakReferenceMessenger.Default.Send(new SystemStatusDataUpdateMessage(new SystemStatus
        {
            LatestStatus = resourceStatusLog,
            LatestStatusChangeAt = resourceStatusLog.RSL_LogTime
        }));
    }

    public string GetEmployees(bool forceSync = true)
    {
        // A cached list is reused only when forceSync is false and the cache is neither blank nor
        // starting with "[]". The default forceSync of true always asks the server.
        if (!string.IsNullOrWhiteSpace(_employees) && !_employees.StartsWith("[]") && !forceSync)
        {
            return _employees;
        }
        
        if (!_synchronizeWorker.VerifyConnection(true))
        {
            return null;
        }

        string result = _synchronizeWorker.GetEmployees();
        // An empty reply returns an empty string and keeps the previous cache.
        if (string.IsNullOrEmpty(result))
        {
            return string.Empty;
        }

        _employees = result;
        return result;
    }
    
    public string GetVehicles(bool forceSync = true)
    {
        // Unlike GetEmployees, a cached "[]" reply is reused.
        if (!string.IsNullOrWhiteSpace(_vehicles) && !forceSync)
        {
            return _vehicles;
        }
        
        if (!_synchronizeWorker.VerifyConnection(true))
        {
            return null;
        }

        string result = _synchronizeWorker.GetVehicles();
        if (string.IsNullOrEmpty(result))
        {
            return string.Empty;
        }

        _vehicles = result;
        return result;
    }

    public int CreateNewBatch(int OFF_Id)
    {
        // 0 means the connection check failed.
        return !_synchronizeWorker.VerifyConnection(true) ? 0 : _synchronizeWorker.CreateNewBatch(OFF_Id);
    }

    public bool PrintRequest(int OFF_Id, int OFF_Id_Resource, int EMP_Id, int VHC_Id, int PRQ_HUB_Id, int batchId)
    {
        // Unlike the other server calls here, no connection check is made first.
        return _synchronizeWorker.PrintRequest(OFF_Id, OFF_Id_Resource, EMP_Id, VHC_Id, PRQ_HUB_Id, batchId);
    }

    public string GetDesignPropertiesSettings(int OFF_Id)
    {
        if (!_synchronizeWorker.VerifyConnection(true))
        {
            return null;
        }

        return _synchronizeWorker.GetDesignPropertiesSettings(OFF_Id);
    }

    public string GetImage(int OFF_Id, int IMG_Id)
    {
        if (!_synchronizeWorker.VerifyConnection(true))
        {
            return null;
        }

        string result = _synchronizeWorker.GetImage(OFF_Id, IMG_Id);
        if (string.IsNullOrEmpty(result))
        {
            return string.Empty;
        }

        return result;
    }

    private bool CheckIfSoftwareUpdateIsNeeded(int major, int minor, int build)
    {
        UpdateCheckResult updateCheckResult = new UpdateCheckResult();
        updateCheckResult.Major = major;
        updateCheckResult.Minor = minor;
        updateCheckResult.Build = build;

        // True only when the server version is newer and raising NewVersionRequired did not throw.
        return updateCheckResult.UpdateRequired && OnNewVersionRequired(updateCheckResult);
    }

    private void _synchronizeWorker_SyncStatusChanged(object sender, SyncStatusEventArgs e)
    {
    }

    private void _serverPushListener_ConnectionStatusChanged(object sender, ConnectionStatusEventArgs e)
    {
        _eventQueue.QueueOnConnectionStatusChanged(e.ConnectionStatus, _synchronizeWorker.SyncStatus);
    }

    private void _synchronizeWorker_NewChanges(object sender, ChangeListEventArgs e)
    {
        _eventQueue.QueueOnDataUpdated(e.Changes, e.DataChangesDuringDeserialize);
    }

    public bool? VerifyConnection()
    {
        // False when the worker has no socket proxy; otherwise the proxy's own answer.
        return _synchronizeWorker.MethodsSocketProxy?.VerifyLogonAndSetConnection(true) ?? false;
    }
}
