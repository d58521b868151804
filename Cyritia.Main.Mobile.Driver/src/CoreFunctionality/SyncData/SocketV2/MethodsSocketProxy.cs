using System;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.SyncData.Data;

namespace Cyritia.Main.Mobile.Driver.CoreFunctionality.SyncData.SocketV2;

/// <summary>
/// The app's SignalR client for the server's mobile hub. Every call is one hub method of the same
/// name; calls block until the answer arrives and give null, 0 or false when there is none. The
/// connection is opened by VerifyConnection, not by the constructor, and reconnects by itself; a
/// logon made on this proxy is bound again to the new connection after a reconnect.
/// </summary>
public class MethodsSocketProxy
{
    /// <summary>
    /// Ordered: a higher value means more of the connection is working.
    /// </summary>
    public enum ConnectionStatusType
    {
        None,
        Disconnected,
        Connecting,
        Connected,
        InternetConnectionEstablished,
        ConnectedAndLoggedOn
    }

    /// <summary>
    /// Keep-alive timing of the hub connection and the longest wait for one call.
    /// </summary>
    public static class PingPongV2
    {
        public static readonly TimeSpan KeepAliveInterval = TimeSpan.FromSeconds(15);
        public static readonly TimeSpan ServerTimeout = TimeSpan.FromSeconds(30);
        public static readonly TimeSpan CallTimeout = TimeSpan.FromSeconds(60);
    }

    /// <summary>
    /// Name of the client method the server calls when the user's data changed on its side.
    /// </summary>
    public const string ServerNotificationPush = "ServerNotificationPush";

    private readonly HubConnection _connection;
    private readonly int _major;
    private readonly int _minor;
    private readonly int _build;
    private readonly object _connectLock = new object();
    private ConnectionStatusType _connectionStatus = ConnectionStatusType.None;
    private bool _loggedOn;
    private bool _stopped;

    public event EventHandler<ConnectionStatusEventArgs> ConnectionStatusChanged;
    public event EventHandler ServerPush;

    public MethodsSocketProxy(string server, int major, int minor, int build)
    {
        _major = major;
        _minor = minor;
        _build = build;

        _connection = new HubConnectionBuilder()
            .WithUrl(server)
            .WithAutomaticReconnect()
            .WithKeepAliveInterval(PingPongV2.KeepAliveInterval)
            .WithServerTimeout(PingPongV2.ServerTimeout)
            .AddJsonProtocol(o => o.PayloadSerializerOptions.Converters.Add(new JsonStringEnumConverter()))
            .Build();

        _connection.On(ServerNotificationPush, () => ServerPush?.Invoke(this, EventArgs.Empty));
        _connection.Reconnecting += _ =>
        {
            _loggedOn = false;
            SetConnectionStatus(ConnectionStatusType.Connecting);
            return Task.CompletedTask;
        };
        _connection.Reconnected += _ =>
        {
            SetConnectionStatus(ConnectionStatusType.Connected);
            // A new connection knows nothing of the logon; it is bound again off the event thread.
            Task.Run(() => VerifyLogonAndSetConnection(false));
            return Task.CompletedTask;
        };
        _connection.Closed += _ =>
        {
            _loggedOn = false;
            SetConnectionStatus(ConnectionStatusType.Disconnected);
            return Task.CompletedTask;
        };
    }

    /// <summary>
    /// The logon token. Logon sets it; the sync worker clears and sets it too.
    /// </summary>
    public string ACD_Guid { get; set; }

    public HubConnectionState SignalrConnectionState => _connection.State;

    public ConnectionStatusType ConnectionStatus => _connectionStatus;

    private void SetConnectionStatus(ConnectionStatusType connectionStatus)
    {
        if (_connectionStatus == connectionStatus)
        {
            return;
        }
        _connectionStatus = connectionStatus;
        try
        {
            ConnectionStatusChanged?.Invoke(this, new ConnectionStatusEventArgs(connectionStatus));
        }
        catch (Exception ex)
        {
            Util.LogError(ex);
        }
    }

    /// <summary>
    /// Opens the connection when it is closed. With requireLogon the connection must also carry a
    /// logon; a known ACD_Guid is bound again when the connection was new.
    /// </summary>
    public bool VerifyConnection(bool requireLogon)
    {
        _stopped = false;
        lock (_connectLock)
        {
            if (_connection.State == HubConnectionState.Disconnected)
            {
                SetConnectionStatus(ConnectionStatusType.Connecting);
                try
                {
                    using var cts = new CancellationTokenSource(PingPongV2.ServerTimeout);
                    Task.Run(() => _connection.StartAsync(cts.Token)).GetAwaiter().GetResult();
                    SetConnectionStatus(ConnectionStatusType.Connected);
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"Connecting to the server failed: {ex.Message}");
                    SetConnectionStatus(ConnectionStatusType.Disconnected);
                    return false;
                }
            }
        }

        if (_connection.State != HubConnectionState.Connected)
        {
            return false;
        }
        if (requireLogon && !_loggedOn)
        {
            return VerifyLogonAndSetConnection(false) == true;
        }
        return true;
    }

    /// <summary>
    /// Asks the server whether ACD_Guid is still a valid logon and binds it to this connection.
    /// Null when no logon is known or the server cannot be reached.
    /// </summary>
    public bool? VerifyLogonAndSetConnection(bool connect)
    {
        if (string.IsNullOrEmpty(ACD_Guid))
        {
            return null;
        }
        if (connect ? !VerifyConnection(false) : _connection.State != HubConnectionState.Connected)
        {
            return null;
        }

        bool? valid = Invoke<bool?>("VerifyLogon", ACD_Guid);
        if (valid != null)
        {
            _loggedOn = valid.Value;
            SetConnectionStatus(_loggedOn ? ConnectionStatusType.ConnectedAndLoggedOn : ConnectionStatusType.Connected);
        }
        return valid;
    }

    public LogonInformation Logon(string username, string password)
    {
        LogonInformation logonInformation = Invoke<LogonInformation>("Logon", username, password, _major, _minor, _build);
        _loggedOn = !string.IsNullOrEmpty(logonInformation?.ACD_Guid);
        if (_loggedOn)
        {
            ACD_Guid = logonInformation.ACD_Guid;
            SetConnectionStatus(ConnectionStatusType.ConnectedAndLoggedOn);
        }
        return logonInformation;
    }

    public string GetVehicles() => Invoke<string>("GetVehicles");

    public string GetEmployees() => Invoke<string>("GetEmployees");

    public string GetDesign() => Invoke<string>("GetDesign");

    public string GetDesignPropertiesSettings(int OFF_Id) => Invoke<string>("GetDesignPropertiesSettings", OFF_Id);

    public byte[] Synchronize(byte[] data) => Invoke<byte[]>("Synchronize", data);

    public byte[] SynchronizeMissingResponse(byte[] data) => Invoke<byte[]>("SynchronizeMissingResponse", data);

    public byte[] SynchronizeForceFull(byte[] data) => Invoke<byte[]>("SynchronizeForceFull", data);

    public string GetCustomerImage(int OFF_Id, int IMG_Id) => Invoke<string>("GetCustomerImage", OFF_Id, IMG_Id);

    public int CreateNewBatch(int OFF_Id) => Invoke<int>("CreateNewBatch", OFF_Id);

    public int PrintRequest(int OFF_Id, int OFF_Id_Resource, int EMP_Id, int VHC_Id, int PRQ_HUB_Id, int batchId)
        => Invoke<int>("PrintRequest", OFF_Id, OFF_Id_Resource, EMP_Id, VHC_Id, PRQ_HUB_Id, batchId);

    public string OnlineScanFindAndUpdate(OnlineScanInfo onlineScanInfo)
        => Invoke<string>("OnlineScanFindAndUpdate", onlineScanInfo);

    public string OnlineScanUpdateSpecificPackage(OnlineScanInfo onlineScanInfo)
        => Invoke<string>("OnlineScanUpdateSpecificPackage", onlineScanInfo);

    public string OnlineScanUpdateSpecificDelivery(OnlineScanInfo onlineScanInfo)
        => Invoke<string>("OnlineScanUpdateSpecificDelivery", onlineScanInfo);

    public string RegisterPackageLoadCarrierScan(int OFF_Id, int PAC_Id, int LCA_Id, int PSC_Id)
        => Invoke<string>("RegisterPackageLoadCarrierScan", OFF_Id, PAC_Id, LCA_Id, PSC_Id);

    public string FindAndUpdateLoadCarrierPackageId(OnlineScanInfo onlineScanInfo)
        => Invoke<string>("FindAndUpdateLoadCarrierPackageId", onlineScanInfo);

    public string GetActiveLoadCarrier(int OFF_Id, string LCA_ReferenceId)
        => Invoke<string>("GetActiveLoadCarrier", OFF_Id, LCA_ReferenceId);

    public string ResetLoadCarrier(int OFF_Id, string LCA_ReferenceId)
        => Invoke<string>("ResetLoadCarrier", OFF_Id, LCA_ReferenceId);

    public bool AssignShipmentToAnotherResource(int OFF_Id, int SHI_Id, int VHC_OFF_Id, int VHC_Id, int RES_OFF_Id, int RES_Id)
        => Invoke<bool>("AssignShipmentToAnotherResource", OFF_Id, SHI_Id, VHC_OFF_Id, VHC_Id, RES_OFF_Id, RES_Id);

    public bool ShipmentDeliveryAtTerminal(int OFF_Id, int SHI_Id, int HUB_OFF_Id, int HUB_Id, int RES_OFF_Id, int RES_Id, int VHC_Id)
        => Invoke<bool>("ShipmentDeliveryAtTerminal", OFF_Id, SHI_Id, HUB_OFF_Id, HUB_Id, RES_OFF_Id, RES_Id, VHC_Id);

    public VersionInformation GetUpdateTargetVersion() => Invoke<VersionInformation>("GetUpdateTargetVersion");

    public VersionInformation GetOptionalUpdateTargetVersion() => Invoke<VersionInformation>("GetOptionalUpdateTargetVersion");

    /// <summary>
    /// Closes the connection and waits for it, at most the call timeout.
    /// </summary>
    public void Disconnect()
    {
        _stopped = true;
        Task.Run(() => _connection.StopAsync()).Wait(PingPongV2.CallTimeout);
    }

    public async Task DisconnectSignalR()
    {
        _stopped = true;
        await _connection.StopAsync().ConfigureAwait(false);
        await _connection.DisposeAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// Calls a hub method and waits for its answer. A connection that closed by itself (the
    /// automatic reconnect gave up) is opened again first, with its logon. A closed connection, an
    /// error or a timeout gives the type's default.
    /// </summary>
    private T Invoke<T>(string method, params object[] args)
    {
        if (_connection.State == HubConnectionState.Disconnected && !_stopped)
        {
            VerifyConnection(!string.IsNullOrEmpty(ACD_Guid));
        }
        if (_connection.State != HubConnectionState.Connected)
        {
            return default;
        }
        try
        {
            using var cts = new CancellationTokenSource(PingPongV2.CallTimeout);
            return Task.Run(() => _connection.InvokeCoreAsync<T>(method, args, cts.Token)).GetAwaiter().GetResult();
        }
        catch (Exception ex)
        {
            Util.LogError(ex, method);
            return default;
        }
    }
}
