/*
 * Base class for a background sync worker built around a MethodsSocketProxy connection, with
 * services resolved lazily from DependencyService on first access. Initialize replaces any earlier
 * proxy and wires its status changes and server pushes to this worker. NewDataToSync,
 * FromServerSync and server pushes all set one shared ManualResetEvent to wake the sync thread.
 * Stop sets the stop flag, signals the same event, disconnects the proxy and polls
 * _threadWorkerRunning until it clears or the timeout passes. Nothing here starts _thread or sets
 * _threadWorkerRunning; those protected fields are for subclasses to manage.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using Microsoft.Maui.Controls;
using System.Runtime.CompilerServices;
using Microsoft.Maui.Storage;
using Timer = System.Threading.Timer;
using Newtonsoft.Json;
using Microsoft.Maui;
using Cyritia.Main.Mobile.Driver.Services;
using Microsoft.AspNetCore.SignalR.Client;

namespace Cyritia.Main.Mobile.Driver.CoreFunctionality.SyncData.SocketV2
{
    public abstract class MethodSocketProxyThreadWorker
    {
        protected string _ACD_Guid = null;
        /// <summary>
        /// Default of 300 seconds (5 * 60), exposed through SafetySyncIntervalSeconds.
        /// </summary>
        protected int _safetySyncIntervalSeconds = 5 * 60;
        /// <summary>
        /// Set to true by Stop and never cleared in this class.
        /// </summary>
        protected bool _stopSignaled = false;
        private ServerProxy _serverProxy;
        private SyncDataLog _syncDataLog;

        public ServerProxy ServerProxy
        {
            get
            {
                // The service is looked up once and cached; if the lookup yields null, it is tried
                // again on the next access.
                if (_serverProxy == null)
                {
                    _serverProxy = DependencyService.Get<ServerProxy>();
                }
                return _serverProxy;
            }
        }

        public SyncDataLog SyncDataLog
        {
            get
            {
                if (_syncDataLog == null)
                {
                    _syncDataLog = DependencyService.Get<SyncDataLog>();
                }
                return _syncDataLog;
            }
        }

        private PersistentData _persistentData;
        public PersistentData PersistentData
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

        private INotificationManager _notificationManager;

        public INotificationManager NotificationManager
        {
            get
            {
                if (_notificationManager == null)
                {
                    _notificationManager = DependencyService.Get<INotificationManager>();
                }
                return _notificationManager;
            }
        }

        protected bool _threadWorkerRunning = false;
        protected MethodsSocketProxy _msp;
        protected Thread _thread;
        /// <summary>
        /// Created unsignaled. As a manual-reset event it stays signaled after Set until it is
        /// explicitly reset, so several wake-ups can collapse into one.
        /// </summary>
        protected ManualResetEvent _resetEvent = new ManualResetEvent(false);

        public void Initialize(
            string server,
            int major,
            int minor,
            int build)
        {
            // The handler is detached before the old proxy disconnects, so its disconnect status
            // is not forwarded. The wait is capped at 20 seconds, after which setup continues even
            // if the disconnect has not finished.
            if (_msp != null)
            {
                _msp.ConnectionStatusChanged -= _msp_ConnectionStatusChanged;
                Task.Run(async () =>
                {
                    await _msp.DisconnectSignalR().ConfigureAwait(false);
                }).Wait(TimeSpan.FromSeconds(20));
            }

            _msp = new MethodsSocketProxy(server, major, minor, build);

            // Only a proxy that is not yet connected is kept and wired up. Otherwise _msp becomes
            // null, and ConnectionStatus then reports Disconnected.
            if (_msp.SignalrConnectionState != HubConnectionState.Connected)
            {
                _msp.ACD_Guid = null;
                _msp.ConnectionStatusChanged += _msp_ConnectionStatusChanged;
                // A server push wakes the worker through FromServerSync without setting
                // NewDataToWaitingToBeSynced.
                _msp.ServerPush += async (s, e) =>
                {
                    await FromServerSync();
                };
            }
            else
            {
                _msp = null;
            }
        }

        public bool NewDataToWaitingToBeSynced { get; set; }

        /// <summary>
        /// The flag is set before the event, so a worker woken by Set already sees the pending
        /// local data.
        /// </summary>
        public async Task NewDataToSync()
        {
            await Task.Run(() =>
            {
                Console.WriteLine("NEW DATA TO SYNC");
                this.NewDataToWaitingToBeSynced = true;
                _resetEvent.Set();
            });
        }

        public async Task FromServerSync()
        {
            await Task.Run(() =>
            {
                _resetEvent.Set();
            });
        }

        public MethodsSocketProxy MethodsSocketProxy
        {
            get { return _msp; }
        }

        public int SafetySyncIntervalSeconds
        {
            get { return _safetySyncIntervalSeconds; }
            set { _safetySyncIntervalSeconds = value; }
        }

        public MethodsSocketProxy.ConnectionStatusType ConnectionStatus
        {
            get
            {
                if (_msp == null)
                {
                    return MethodsSocketProxy.ConnectionStatusType.Disconnected;
                }
                return _msp.ConnectionStatus;
            }
        }

        public int DataTransmitted
        {
            get
            {
                if (_msp != null)
                {
                    return 0;
                }
                return 0;
            }
            set
            {
            }
        }

        public event EventHandler<ConnectionStatusEventArgs> ConnectionStatusChanged;
        /// <summary>
        /// Exceptions thrown by subscribers are logged and swallowed, so they do not reach the
        /// proxy that raised the status change.
        /// </summary>
        protected void OnConnectionStatusChanged(MethodsSocketProxy.ConnectionStatusType connectionStatus)
        {
            try
            {
                if (ConnectionStatusChanged != null)
                {
                    ConnectionStatusChanged(this, new ConnectionStatusEventArgs(connectionStatus));
                }
            }
            catch (Exception ex)
            {
                Util.LogError(ex, null);
            }
        }

        private void _msp_ConnectionStatusChanged(object sender, ConnectionStatusEventArgs e)
        {
            this.OnConnectionStatusChanged(e.ConnectionStatus);
        }

        /// <summary>
        /// Always returns true, even when the worker is still running after the timeout.
        /// </summary>
        public bool Stop(int timeoutSeconds)
        {
            _stopSignaled = true;
            _resetEvent.Set();

            if (_msp != null)
            {
                _msp.Disconnect();
            }

            int ticks = Environment.TickCount;
            while (_threadWorkerRunning)
            {
                Thread.Sleep(50);
                // The elapsed time is measured in milliseconds. For example, with timeoutSeconds 5
                // the loop breaks once more than 5000 ms have passed, after roughly a hundred 50
                // ms sleeps.
                int diff = Math.Abs(Environment.TickCount - ticks);
                if (diff > (timeoutSeconds * 1000))
                {
                    break;
                }
            }

            // A worker that is still running gets one more second to finish through Join, and then
            // the thread reference is dropped either way.
            if (_threadWorkerRunning)
            {
                _thread.Join(TimeSpan.FromSeconds(1));
            }
            _thread = null;
            return true;
        }

        /// <summary>
        /// Returns false when there is no proxy, including the case where Initialize discarded an
        /// already connected one.
        /// </summary>
        public bool VerifyConnection(bool requireLogon)
        {
            if (_msp != null)
            {
                return _msp.VerifyConnection(requireLogon);
            }
            else
            {
                return false;
            }
        }
    }
}
