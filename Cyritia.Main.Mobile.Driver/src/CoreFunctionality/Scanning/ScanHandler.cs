/*
 * Resolves text scanned by a driver into shipment or package scans, either by matching it against
 * locally stored shipments or by queueing it for a background worker that asks the server.
 * IncomingScan first cancels earlier matching scans on undo, then picks the local route, the
 * queue, or both. The worker drains the queue in order, copies the server's delivery, package and
 * POD settings into each ScanData, and retries failures after a wait of up to 5 seconds. Both
 * routes end in one completion path that updates the shipment handler, moves the scan into
 * CompletedScans, raises ScanCompleted and writes sync objects for all completed scans.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.Managers;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.SyncData;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.SyncData.SocketV2;
using Cyritia.Main.Mobile.Driver.DataMobile;
using Cyritia.Main.Mobile.SyncData;
using CommunityToolkit.Mvvm.Messaging;
using Cyritia.Main.Mobile.Driver.Messages;
using Shipment = Cyritia.Main.Mobile.Driver.DataMobile.Shipment;
using ShipmentPackage = Cyritia.Main.Mobile.Driver.DataMobile.ShipmentPackage;
using DefaultStatusType = Cyritia.Main.Mobile.SyncData.DefaultStatusType;

namespace Cyritia.Main.Mobile.Driver.CoreFunctionality.Scanning
{
    /// <summary>
    /// One instance serves one scanning session. Its ids are fixed at construction, and at most one
    /// worker thread is ever created for it, because _thread is never cleared.
    /// </summary>
    public class ScanHandler:IDisposable
    {
        private ShipmentScanHandler _shipmentScanHandler;
        private Thread _thread;
        private bool _threadStopped;
        /// <summary>
        /// Called on the worker thread when the server answers FoundMultiple, with the deliveries
        /// list as the first argument. The delivery it returns is the one registered; returning
        /// null, or leaving the callback unset, makes the scan FoundNone.
        /// </summary>
        public Func<object, object, ScanResultDelivery> ShipmentSelectionCallback;
        /// <summary>
        /// Stays 0 until the thread started in the constructor gets a new batch from the server, so
        /// requests sent before then carry Batch_Id 0.
        /// </summary>
        private int _batchId;
        private ServerProxy _serverProxy;
        private LocationManager _locationManager;
        private Enums.ScanDirectionType _scanDirectionType;
        /// <summary>
        /// Raised from AddCompleteScan and from the cancel path in HandleNewOnlineOrOfflineScan.
        /// For queued scans this happens on the worker thread, not the UI thread.
        /// </summary>
        public event EventHandler<ScanEventArgs> ScanCompleted;

        public int BatchId
        {
            get { return _batchId; }
            set { _batchId = value; }
        }

        private ServerProxy ServerProxy
        {
            get
            {
                // Resolved from the MAUI DependencyService on first use and cached;
                // LocationManager below works the same way.
                if (_serverProxy == null)
                {
                    _serverProxy = DependencyService.Get<ServerProxy>();
                }
                return _serverProxy;
            }
        }
        private LocationManager LocationManager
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


        /// <summary>
        /// Scans waiting for the worker, oldest first. The list also serves as the lock object for
        /// every access made to it.
        /// </summary>
        private List<ScanData> _pendingScans = new List<ScanData>();

        /// <summary>
        /// Signals the worker that a scan was queued. As a manual-reset event it stays set until
        /// the worker resets it at the start of its next pass, so a scan queued during a drain
        /// makes the following wait return at once.
        /// </summary>
        private ManualResetEvent _autoReset = new ManualResetEvent(false);

        public ScanHandler(Enums.ScanDirectionType scanDirectionType, int DST_Id, int OFF_Id, int HUB_Id, int VHC_OFF_Id, int VHC_Id, int RES_OFF_Id, int RES_Id)
        {
            _scanDirectionType = scanDirectionType;
            this.DST_Id = DST_Id;
            this.OFF_Id = OFF_Id;
            this.HUB_Id = HUB_Id;
            this.VHC_OFF_Id = VHC_OFF_Id;
            this.VHC_Id = VHC_Id;
            this.RES_OFF_Id = RES_OFF_Id;
            this.RES_Id = RES_Id;

            _shipmentScanHandler = new ShipmentScanHandler(this);
            // Fills LocalShipments before the first scan, although OfflineIncomingScan reloads
            // them before each local match.
            _shipmentScanHandler.LoadShipments();

            // The batch is created off the calling thread, so the constructor returns before
            // _batchId is known.
            new Thread(() =>
            {
                _batchId = ServerProxy.CreateNewBatch(OFF_Id);
            }).Start();
        }
        public Enums.ScanDirectionType ScanDirectionType
        {
            get { return _scanDirectionType; }
        }
        
        public int DST_Id { get; }

        public int OFF_Id { get; }

        public int HUB_Id { get; }

        public int VHC_OFF_Id { get; }

        public int VHC_Id { get; }

        public int RES_OFF_Id { get; }

        public int RES_Id { get; }

        public List<ScanData> CompletedScans { get; } = new List<ScanData>();

        /// <summary>
        /// Shared final step for every resolved scan. The package list is rebuilt after the scan
        /// joins CompletedScans, so the scan itself is among those sharing its SHI_Id. Removing it
        /// from the pending queue stops the worker from retrying it.
        /// </summary>
        private void AddCompleteScan(ScanData scanData)
        {
            CompletedScans.Add(scanData);
            UpdateScannedPackagesList(scanData, CompletedScans);
            lock (_pendingScans) _pendingScans.Remove(scanData);
            ScanCompleted?.Invoke(this, new ScanEventArgs(scanData));
        }

        public void Dispose()
        {
            Dispose (true);
        }
        /// <summary>
        /// Only stops the worker and frees the event. The worker sees _threadStopped at its next
        /// loop check, and a WaitOne on the disposed event throws, which the worker's catch logs
        /// before the loop re-checks the flag.
        /// </summary>
        public virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _threadStopped = true;
                _autoReset.Dispose();
            }
        }

        public void PrintRequest()
        {
            // The office id sent is the vehicle's when VHC_OFF_Id is positive and otherwise the
            // resource's; for example, VHC_OFF_Id 0 and RES_OFF_Id 5 send 5. The server call
            // blocks the calling thread until it answers.
            bool printResult =ServerProxy.PrintRequest(OFF_Id, VHC_OFF_Id > 0 ? VHC_OFF_Id : RES_OFF_Id, RES_Id, VHC_Id, HUB_Id, BatchId);
            
            // The request runs on a thread of its own; the scan page takes the result (and navigates) on the UI thread.
            MainThread.BeginInvokeOnMainThread(() => WeakReferenceMessenger.Default.Send(new PrintAssignmentListMessage(printResult)));

        }

        /// <summary>
        /// Builds a new non-undo scan stamped with this handler's OFF_Id and with the load
        /// carrier's LCA_Id, or 0 when there is none, and sends it through IncomingScan. There,
        /// SHI_Id only matters for undo matching, which is off here.
        /// </summary>
        public ScanData CreateNewScanDataScan(Enums.ScanType scanType, bool online, string scanText, string scanComment, int SHI_Id = 0, LoadCarrier loadCarrier = null, int PAC_OFF_Id = 0, int PAC_Id = 0, string DEL_Id = null)
        {
            ScanData scanData = new ScanData(scanType, _scanDirectionType, online, scanText, scanComment, undoScan: false, loadCarrier?.LCA_Id ?? 0, PAC_OFF_Id, PAC_Id, OFF_Id, DEL_Id);
            ScanData newScanData = IncomingScan(scanType, scanData, online, scanText, false, SHI_Id, loadCarrier);
            return newScanData;
        }

        /// <summary>
        /// Returns either the locally resolved scan or the same ScanData object after it has been
        /// placed on the pending queue; in the second case the worker fills in Result later and
        /// announces it through ScanCompleted. It can also return null when a final delivery scan
        /// finds no local shipment.
        /// </summary>
        public ScanData IncomingScan(Enums.ScanType scanType, ScanData scanData, bool online, string scanText, bool undoScan, int SHI_Id = 0, LoadCarrier loadCarrier = null)
        {
            ScanData scan;

            // Undo cancels every earlier scan, pending or completed, with the same type, text and
            // SHI_Id. A scan recorded with SHI_Id 12 is not matched by an undo passed SHI_Id 0.
            if (undoScan)
            {
                List<ScanData> scansToUndo;
                // The matches are copied with ToList, so the collections can be modified while the
                // loop below runs over them.
                lock (_pendingScans) scansToUndo = _pendingScans.Concat(CompletedScans).Where(sd => sd.ScanType == scanType && sd.ScanText == scanText && sd.SHI_Id == SHI_Id).ToList();
                scansToUndo.ForEach(sd =>
                {
                    sd.Cancelled = true;
                    lock (_pendingScans) _pendingScans.Remove(sd);
                    CompletedScans.Remove(sd);
                });
            }
            // A final delivery scan is checked locally first even when online, so a wrong shipment
            // can be rejected before the server is asked.
            bool isFinalScan = IsFinalDeliveryScan();

            if (!online || isFinalScan)
            {
                //Either offline, or the last scan in the con
                scan = OfflineIncomingScan(scanText, online, scanData);
            }
            else
            {
                scan = null;
            }

            // Online scans that the local pass did not resolve are queued; a null result and a
            // FoundNone result both lead here.
            if (online)
            {
                if (scan == null || scan.Result == Enums.ScanResult.FoundNone)
                {
                    scan = OnlineIncomingScan(scanData);
                }
            }

            return scan;
        }

        private ScanData OnlineIncomingScan(ScanData scanData)
        {
            // Online resolution is always deferred to the worker, and the caller gets the queued
            // object back.
            return QueueScan(scanData);
        }

        private ScanData QueueScan(ScanData scanData)
        {
            lock (_pendingScans) _pendingScans.Add(scanData);
            // The event is set before the worker is started, so a worker that is already waiting
            // wakes at once and a new one finds the scan on its first pass.
            _autoReset.Set();
            StartThreadWorkerIfNotAlreadyStarted();
            
            return scanData;
        }
        private void StartThreadWorkerIfNotAlreadyStarted()
        {
            // Locking on this means concurrent first scans create only one thread. Because _thread
            // stays set afterwards, later calls only signal the event.
            lock (this) // To avoid race condition.
            {
                try
                {
                    if (_thread == null)
                    {
                        _threadStopped = false;
                        _thread = new Thread(HandleScanWorker);
                        _thread.Name = "ScanHandlerThreadWorker";
                        _thread.IsBackground = true;
                        _thread.Start();
                    }
                }
                catch (Exception ex)
                {
                    Util.LogError(ex, null);
                }
            }
        }

        /// <summary>
        /// Background loop: drain the queue front to back, then wait up to 5 seconds or until
        /// signalled, and repeat until Dispose sets _threadStopped.
        /// </summary>
        private void HandleScanWorker()
        {
            while (!_threadStopped)
            {
                // The reset comes before the drain, so a Set that arrives during the drain is not
                // lost.
                _autoReset.Reset();

                // The queue is re-read after every pass, so a scan that keeps failing while the
                // connection is logged on stays at index 0 and is retried after the wait below;
                // only the success path or the offline fallback ends its turn.
                while (_pendingScans.Count > 0)
                {
                    ScanData scanData;
                    // Only the head of the queue is taken. It leaves the queue through
                    // AddCompleteScan or through the removal below.
                    lock (_pendingScans) scanData = _pendingScans.FirstOrDefault();
                    if (scanData == null) break;

                    // True means the server answered usably. False (an error, a timeout or an
                    // exception) ends this drain, and the head waits for the next pass.
                    if (HandleOnlineScan(scanData))
                    {
                        // The server answered, but if the connection dropped in the meantime the
                        // answer is not used.
                        if (ServerProxy.ConnectionStatus == MethodsSocketProxy.ConnectionStatusType.ConnectedAndLoggedOn)
                        {
                            // The removal is a no-op when AddCompleteScan has already taken the
                            // scan out of the queue.
                            scanData.ServerTransferRetryCount++;
                            lock (_pendingScans) _pendingScans.Remove(scanData);
                        }
                        else
                        {
                            //Træk scannet fra og behandl det som offline.
                            scanData.Result = Enums.ScanResult.Error;
                            if (scanData.OnlineDeliveryOrPackage != null)
                            {
                                scanData.OnlineDeliveryOrPackage.Result = scanData.Result;
                            }
                            // Runs local matching on the same ScanData with online set to false.
                            // When that path completes the scan, AddCompleteScan takes it off the
                            // queue.
                            scanData = OfflineIncomingScan(scanData.ScanText, false, scanData);
                        }
                    }
                    else
                    {
                        break;
                    }
                }
                try
                {
                    // The 5-second timeout makes a failed head scan retry even when no new scan
                    // arrives.
                    _autoReset.WaitOne(5000, false);
                }
                catch (Exception ex)
                {
                    Util.LogError(ex, null);
                }
            }
        }

        /// <summary>
        /// Sends one queued scan to the server and copies the answer into scanData. Returns false
        /// on Error, on TimedOut, on a missing answer for a non-undo scan, or on any exception;
        /// otherwise it completes the scan through HandleNewOnlineOrOfflineScan and returns true.
        /// </summary>
        private bool HandleOnlineScan(ScanData scanData)
        {
            bool success = true;
            try
            {
                ScanResult scanResult = null;

                bool departure;
                // Only Pickup sends Departure = true; every other direction sends false.
                switch (_scanDirectionType)
                {
                    case Enums.ScanDirectionType.Pickup: departure = true; break;
                    default: departure = false; break;
                    case Enums.ScanDirectionType.Delivery: departure = false; break;
                }

                Task<Cyritia.Main.Mobile.SyncData.Position> pos = LocationManager.GetCurrentPosition();
                // Blocks the worker thread until the location is available. A null position is
                // sent as latitude and longitude 0.
                var position = pos.GetAwaiter().GetResult();

                string text2 = "";
                string text3= "";

                // Load-carrier sessions register the package on the carrier by LCA_Id, whatever
                // the scan type or undo flag.
                if (_scanDirectionType == Enums.ScanDirectionType.LoadCarrier)
                {
                    text2 = ServerProxy.SynchronizeWorker.FindAndUpdateLoadCarrierPackageId(new OnlineScanInfo()
                    {
                        PAC_OFF_Id = OFF_Id,
                        ScanText = scanData.ScanText,
                        LCA_Id = scanData.LCA_Id
                    });
                    scanResult = (ScanResult)ScanInterpreter.InterpretData(text2, BinaryMessage.MessageTypes.OnlineScanFindAndUpdate);
                }
                else if (!scanData.UndoScan)
                {
                    text2 = ServerProxy.SynchronizeWorker.OnlineScanFindAndUpdate(new OnlineScanInfo()
                    {
                        ScanType = scanData.ScanType,
                        Departure = departure,
                        HUB_OFF_Id = OFF_Id,
                        HUB_Id = HUB_Id,
                        VHC_OFF_Id = VHC_OFF_Id,
                        VHC_Id = VHC_Id,
                        RES_OFF_Id = RES_OFF_Id,
                        RES_Id = RES_Id,
                        ScanText = scanData.ScanText,
                        UndoScan = scanData.UndoScan,
                        Latitude = position?.POS_Latitude ?? 0,
                        Longitude = position?.POS_Longitude ?? 0,
                        Batch_Id = _batchId,
                        ScanComment = scanData.ScanComment,
                        PAC_OFF_Id = scanData.PAC_OFF_Id,
                        PAC_Id = scanData.PAC_Id
                    });
                    scanResult = (ScanResult)ScanInterpreter.InterpretData(text2, BinaryMessage.MessageTypes.OnlineScanFindAndUpdate);
                }
                else
                {
                    // Undo does not search; it targets the package or delivery already known from
                    // the earlier scan. Its answer is a list of scan ids rather than a ScanResult,
                    // so scanResult stays null.
                    if (scanData.ScanType == Enums.ScanType.Package)
                    {
                        text2 = ServerProxy.SynchronizeWorker.OnlineScanUpdateSpecificPackage(new OnlineScanInfo()
                        {
                            Departure = departure,
                            PAC_OFF_Id = scanData.PAC_OFF_Id,
                            PAC_Id = scanData.PAC_Id,
                            HUB_OFF_Id = OFF_Id,
                            HUB_Id = HUB_Id,
                            VHC_OFF_Id = VHC_OFF_Id,
                            VHC_Id = VHC_Id,
                            ScanText = scanData.ScanText,
                            RES_OFF_Id = RES_OFF_Id,
                            RES_Id = RES_Id,
                            UndoScan = scanData.UndoScan,
                            Batch_Id = _batchId
                        });

                        scanData.OnlinePackageScans = (List<int>)ScanInterpreter.InterpretData(text2, BinaryMessage.MessageTypes.OnlineScanUpdateSpecificPackage);

                        // Needs OnlineDeliveryOrPackage from the earlier online answer; when it is
                        // null this line throws, and the catch marks the scan Error. IsScannedHere
                        // ends up false here, since UndoScan is true in this branch.
                        ScanResultDeliveryPackage package = scanData.OnlineDeliveryOrPackage.Packages.FirstOrDefault(x => x.PAC_Id == scanData.OnlineDeliveryOrPackage.PAC_Id);
                        if (package != null) package.IsScannedHere = !scanData.UndoScan;
                    }
                    else
                    {
                        text2 = ServerProxy.SynchronizeWorker.OnlineScanUpdateSpecificDelivery(new OnlineScanInfo()
                        {
                            Departure = departure,
                            DEL_OFF_Id = scanData.OFF_Id,
                            DEL_Id = scanData.DEL_Id,
                            HUB_OFF_Id = OFF_Id,
                            HUB_Id = HUB_Id,
                            VHC_OFF_Id = VHC_OFF_Id,
                            VHC_Id = VHC_Id,
                            RES_OFF_Id = RES_OFF_Id,
                            RES_Id = RES_Id,
                            UndoScan = scanData.UndoScan,
                            Batch_Id = _batchId
                        });

                        scanData.OnlineFreightBillScans = (List<int>)ScanInterpreter.InterpretData(text2, BinaryMessage.MessageTypes.OnlineScanUpdateSpecificDelivery);
                    }
                }

                // scanResult is non-null only after the load-carrier or normal branch. Undo scans
                // skip the switch and count as success.
                if (scanResult != null)
                {
                switch (scanResult.Result)
                {
                    case Enums.ScanResult.FoundOne:
                    case Enums.ScanResult.FoundMisplaced:
                        // With an empty Deliveries list the scan still counts as a success but
                        // keeps its previous Result and data.
                        if (scanResult.Deliveries.Count > 0)
                        {
                            // The first delivery supplies the result, the POD options, the delay
                            // and damage rules, and the shipment id used to group package scans.
                            scanData.Result = scanResult.Deliveries[0].Result;
                            scanData.OnlineDeliveryOrPackage = scanResult.Deliveries[0];
                            scanData.OnlinePackageScans = scanResult.PackageScanIds;
                            scanData.OnlineFreightBillScans = scanResult.FreightBillScanIds;
                            scanData.PodNameAlwaysOptional = scanResult.Deliveries[0].PodNameAlwaysOptional;
                            scanData.PodSignatureAlwaysOptional = scanResult.Deliveries[0].PodSignatureAlwaysOptional;
                            scanData.PodRemarkAlwaysOptional = scanResult.Deliveries[0].PodRemarkAlwaysOptional;
                            scanData.PodCommentAlwaysOptional = scanResult.Deliveries[0].PodCommentAlwaysOptional;
                            scanData.PodPictureAlwaysOptional = scanResult.Deliveries[0].PodPictureAlwaysOptional;
                            scanData.PodLockMainPodType = scanResult.Deliveries[0].PodLockMainPodType;
                            scanData.PodCustomerDefaultPodType = scanResult.Deliveries[0].PodDefaultPODType;
                            scanData.CUS_ForceDelayReasonOnDelay = scanResult.Deliveries[0].ForceDelayReasonOnDelay;
                            scanData.CUS_ForceDamageOnDelay = scanResult.Deliveries[0].ForceDamageOnDelay;
                            scanData.SHI_LatestDeliveryTime = scanResult.Deliveries[0].SHI_LatestDeliveryDateTime;
                            scanData.SHI_Id = scanResult.Deliveries[0].K2SHI_Id;
                        }
                        success = true;
                        break;
                    case Enums.ScanResult.FoundMultiple:
                        // The selection callback runs on this worker thread and blocks it until it
                        // returns.
                        if (ShipmentSelectionCallback != null) 
                        {
                            scanData.OnlineDeliveryOrPackage = ShipmentSelectionCallback(scanResult.Deliveries, new EventArgs());
                        }

                        if (scanData.OnlineDeliveryOrPackage != null)
                        {
                            scanData.PodNameAlwaysOptional = scanData.OnlineDeliveryOrPackage.PodNameAlwaysOptional;
                            scanData.PodSignatureAlwaysOptional = scanData.OnlineDeliveryOrPackage.PodSignatureAlwaysOptional;
                            scanData.PodRemarkAlwaysOptional = scanData.OnlineDeliveryOrPackage.PodRemarkAlwaysOptional;
                            scanData.PodCommentAlwaysOptional = scanData.OnlineDeliveryOrPackage.PodCommentAlwaysOptional;
                            scanData.PodPictureAlwaysOptional = scanData.OnlineDeliveryOrPackage.PodPictureAlwaysOptional;
                            scanData.PodLockMainPodType = scanData.OnlineDeliveryOrPackage.PodLockMainPodType;
                            scanData.PodCustomerDefaultPodType = scanData.OnlineDeliveryOrPackage.PodDefaultPODType;
                            scanData.CUS_ForceDelayReasonOnDelay = scanData.OnlineDeliveryOrPackage.ForceDelayReasonOnDelay;
                            scanData.CUS_ForceDamageOnDelay = scanData.OnlineDeliveryOrPackage.ForceDamageOnDelay;
                            scanData.SHI_LatestDeliveryTime = scanData.OnlineDeliveryOrPackage.SHI_LatestDeliveryDateTime;
                            scanData.SHI_Id = scanData.OnlineDeliveryOrPackage.K2SHI_Id;

                            // The server only searched and found several matches, so the chosen
                            // package or delivery is registered with a second, specific request.
                            if (scanData.ScanType == Enums.ScanType.Package)
                            {
                                text3 = "";
                                if (_scanDirectionType == Enums.ScanDirectionType.LoadCarrier)
                                {
                                    text3 = ServerProxy.SynchronizeWorker.RegisterPackageLoadCarrierScan(OFF_Id, scanData.OnlineDeliveryOrPackage.PAC_Id, scanData.LCA_Id);
                                }
                                else
                                {
                                    text3 = ServerProxy.SynchronizeWorker.OnlineScanUpdateSpecificPackage(new OnlineScanInfo()
                                    {
                                        Departure = departure,
                                        PAC_OFF_Id = scanData.OnlineDeliveryOrPackage.OFF_Id,
                                        PAC_Id = scanData.OnlineDeliveryOrPackage.PAC_Id,
                                        HUB_OFF_Id = OFF_Id,
                                        HUB_Id = HUB_Id,
                                        VHC_OFF_Id = VHC_OFF_Id,
                                        VHC_Id = VHC_Id,
                                        RES_OFF_Id = RES_OFF_Id,
                                        RES_Id = RES_Id,
                                        UndoScan = scanData.UndoScan,
                                        Batch_Id = _batchId
                                    });
                                }
                                scanData.OnlinePackageScans = (List<int>)ScanInterpreter.InterpretData(text3, BinaryMessage.MessageTypes.OnlineScanUpdateSpecificPackage);
                            }
                            else
                            {
                                text3 = ServerProxy.SynchronizeWorker.OnlineScanUpdateSpecificDelivery(new OnlineScanInfo()
                                {
                                    Departure = departure,
                                    DEL_OFF_Id = scanData.OnlineDeliveryOrPackage.OFF_Id,
                                    DEL_Id = scanData.OnlineDeliveryOrPackage.DEL_Id.ToString(),
                                    HUB_OFF_Id = OFF_Id,
                                    HUB_Id = HUB_Id,
                                    VHC_OFF_Id = VHC_OFF_Id,
                                    VHC_Id = VHC_Id,
                                    RES_OFF_Id = RES_OFF_Id,
                                    RES_Id = RES_Id,
                                    UndoScan = scanData.UndoScan,
                                    Batch_Id = _batchId
                                });

                                scanData.OnlineFreightBillScans = (List<int>)ScanInterpreter.InterpretData(text3, BinaryMessage.MessageTypes.OnlineScanUpdateSpecificDelivery);
                            }
                            // A user's choice turns the multiple match into FoundOne. No choice
                            // gives FoundNone, which still counts as success.
                            scanData.Result = Enums.ScanResult.FoundOne;
                        }
                        else
                        {
                            scanData.Result = Enums.ScanResult.FoundNone;
                        }
                        
                        success = true;
                        break;
                    case Enums.ScanResult.FoundNone:
                        // FoundNone is a valid answer: the scan completes with
                        // OnlineDeliveryOrPackage and OnlineFreightBillScans cleared and with the
                        // server's UPS_Id and UFS_Id stored.
                        scanData.Result = Enums.ScanResult.FoundNone;
                        if (scanResult.Deliveries != null && scanResult.Deliveries.Count > 0)
                        {
                            scanData.OnlineDeliveryOrPackage = scanResult.Deliveries[0];
                        }
                        scanData.OnlineDeliveryOrPackage = null;
                        scanData.OnlineFreightBillScans = null;
                        scanData.UPS_Id = scanResult.UPS_Id;
                        scanData.UFS_Id = scanResult.UFS_Id;
                        success = true;
                        break;
                    // Error and TimedOut leave Result unchanged and make the worker keep the scan
                    // queued for a retry.
                    case Enums.ScanResult.Error:
                        success = false;
                        break;
                        case Enums.ScanResult.TimedOut:
                        success = false;
                        break;
                    }
                }
                else if (!scanData.UndoScan)
                {
                    // A non-undo scan with no interpretable answer is an error.
                    success = false;
                    scanData.Result = Enums.ScanResult.Error;
                }

                if (success)
                {
                    // The scan is completed here on the worker thread, so ScanCompleted and the
                    // sync writes happen on that thread too.
                    scanData = HandleNewOnlineOrOfflineScan(scanData, true, true);
                }
            }
            catch(Exception ex)
            {
                // Any exception, whether from the server call, the position lookup or the
                // completion path, is logged and leads to a retry.
                success = false;
                if (scanData != null) scanData.Result = Enums.ScanResult.Error;
                Util.LogError(ex, null);
            }

            return success;
        }

        /// <summary>
        /// Common completion path for both routes. The online route passes true for
        /// scanShipmentRequiresPod, so its sync objects are stored without being added to the data
        /// container for sync. The offline route passes whether the session's status type needs a
        /// POD.
        /// </summary>
        private ScanData HandleNewOnlineOrOfflineScan(ScanData scanData, bool online, bool scanShipmentRequiresPod)
        {
            if (scanData == null)
                return null;

            // Since online is either true or false, this reduces to Result FoundNone on a final
            // delivery scan. For example, HUB_Id 0, direction Delivery and no local match cancel
            // the scan instead of completing it.
            if ((IsOfflineAndFoundNone(online, scanData)&&IsFinalDeliveryScan()) ||
                (IsOnlineAndFoundNone(online,scanData) && IsFinalDeliveryScan()))
            {
                //Failed the last scan, in the delivery with wrong shipment, just lets cancel that.
                scanData.Cancelled = true;
                CompletedScans.Remove(scanData);
                ScanCompleted?.Invoke(this, new ScanEventArgs(scanData));

                return null; // It was not a part of the con. (If delivery faild early on, we could be in the pickup, that could be anything)
            }
            
            // The shipment handler sees the scan before it is added to CompletedScans and before
            // sync objects are built.
            _shipmentScanHandler.HandleScan(scanData);            
            AddCompleteScan(scanData);

            // Runs over all completed scans, not only this one, and notifies the server proxy when
            // any of them reports true.
            if (CreateSyncObjectsAndStoreLocally(!scanShipmentRequiresPod))
            {
                ServerProxy.NewDataToSync();
            }

            return scanData;
        }

        private bool CreateSyncObjectsAndStoreLocally(bool addObjectsToDataContainerForSync)
        {
            // Becomes true when at least one completed scan's own CreateSyncObjectsAndStoreLocally
            // returns true.
            bool positionSent = false;
            foreach (ScanData scanData in CompletedScans)
            {
                if (scanData.CreateSyncObjectsAndStoreLocally(this, addObjectsToDataContainerForSync))
                {
                    positionSent = true;
                }
            }
            return positionSent;
        }

        /// <summary>
        /// Matches the text against freshly reloaded local shipments. When online, it only queues
        /// the scan and returns it unresolved. When offline, exactly one match gives FoundOne;
        /// anything else, whether no match or several, gives FoundNone before the scan goes to
        /// completion.
        /// </summary>
        private ScanData OfflineIncomingScan(string scanText, bool online, ScanData scanData)
        {
            List<ShipmentAndPackage> shipmentAndPackageList = new List<ShipmentAndPackage>();


            // The reload means shipments changed since the constructor or the last scan are
            // matched.
            _shipmentScanHandler.LoadShipments();
            List<Shipment> localShipments = _shipmentScanHandler.LocalShipments;

            if (scanData.ScanType == Enums.ScanType.Shipment)
            {
                foreach (Shipment localShipment in localShipments)
                {
                    // Only the stored freight bill is upper-cased, so scanText must already be
                    // upper case to match.
                    if (localShipment.SHI_FreightBill.ToUpper().Equals(scanText))
                    {
                        shipmentAndPackageList.Add(new ShipmentAndPackage(localShipment));
                    }
                }
            }
            else if (scanData.ScanType == Enums.ScanType.Package)
            {
                foreach (Shipment localShipment in localShipments)
                {
                    if (localShipment != null)
                    {
                        ShipmentPackage shipmentPackage = null;
                        // Package scans also search the packages of the shipment's consignment,
                        // taken from the data container's shipments. Abandoned packages are
                        // skipped, and the first match for each shipment is kept.
                        List<ShipmentPackage> shipmentPackages = localShipment.GetThisShipmentAndItsConsignmentShipmentPackages(ServerProxy.DataContainer.Shipments);
                        foreach (ShipmentPackage sp in shipmentPackages)
                        {
                            if ((sp.SPA_Abandoned != true) && sp.SPA_PackageId.ToUpper().Equals(scanText))
                            {
                                shipmentPackage = sp;
                                break;
                            }
                        }
                        if (shipmentPackage != null)
                        {
                            shipmentAndPackageList.Add(new ShipmentAndPackage(localShipment, shipmentPackage));
                        }
                    }
                }

            }

            if (online)
            {
                return OnlineIncomingScan(scanData);
            }
            else
            {
                // Ambiguity counts as not found: two shipments with the same freight bill give
                // FoundNone, as does no match or a scan type other than Shipment or Package.
                if (shipmentAndPackageList.Count != 1)
                {
                    scanData.Result = Enums.ScanResult.FoundNone;
                }
                else
                {
                    scanData.Result = Enums.ScanResult.FoundOne;
                    scanData.Shipment = shipmentAndPackageList[0].Shipment;
                    if (scanData.ScanType == Enums.ScanType.Package)
                    {
                        scanData.Package = shipmentAndPackageList[0].Package;
                    }
                }
            }

            ScanData newScanData = null;
            
            // The online branch has already returned, so online is false here, this test holds,
            // and every offline scan reaches HandleNewOnlineOrOfflineScan.
            if (IsOfflineOrFoundResult(online,scanData))
            {
                newScanData = HandleNewOnlineOrOfflineScan(scanData, online, GetScanShipmentTypeRequiresPod());
            }

            return newScanData;
        }

        private bool GetScanShipmentTypeRequiresPod()
        {
            // A final delivery scan always needs a POD. Otherwise the answer is DST_Pod of the
            // default status type whose id equals DST_Id, and false when DST_Id is 0 or no type
            // matches.
            if (IsFinalDeliveryScan())
            {
                return true;
            }
            if (DST_Id == 0)
            {
                return false;
            }

            foreach (DefaultStatusType dst in ServerProxy.DataContainer.DefaultStatusTypes)
            {
                if (dst.DST_Id == DST_Id)
                {
                    return dst.DST_Pod;
                }
            }
            return false;
        }

        private bool IsOfflineOrFoundResult(bool online, ScanData scanData)
        {
            return !online || scanData.Result != Enums.ScanResult.FoundNone;
        }

        public bool IsDeparture()
        {
            // Pickup counts as a departure along with Departure itself.
            return _scanDirectionType == Enums.ScanDirectionType.Departure || _scanDirectionType == Enums.ScanDirectionType.Pickup ? true : false;
        }

        private bool IsEndPointPickupScan()
        {
            // True for a pickup at a hub, meaning one with a non-zero HUB_Id.
            return HUB_Id != 0 && _scanDirectionType == Enums.ScanDirectionType.Pickup;
        }

        private bool IsFinalDeliveryScan()
        {
            // True for a delivery with no hub (HUB_Id 0). This is the case that is matched locally
            // first and cancelled on FoundNone.
            return HUB_Id == 0 && _scanDirectionType == Enums.ScanDirectionType.Delivery;
        }

        private bool IsOfflineAndFoundNone(bool online, ScanData scanData)
        {
            return !online && scanData.Result == Enums.ScanResult.FoundNone;
        }

        private bool IsOnlineAndFoundNone(bool online, ScanData scanData)
        {
            return online && scanData.Result == Enums.ScanResult.FoundNone;
        }

        /// <summary>
        /// Marks packages, that was delivered in this current shipment scanning.
        /// </summary>
        public void UpdateScannedPackagesList(ScanData scanData, List<ScanData> scanDatas)
        {
            // Rebuilds scanData.PackageScans from scratch. Only a FoundOne or FoundMisplaced scan
            // whose online delivery lists a package with PAC_PackageId equal to the scan text gets
            // entries; every other scan ends with an empty list.
            if (scanData == null)
                return;

            if (scanData.PackageScans != null)
            {
                scanData.PackageScans.Clear();
            }
            else
            {
                scanData.PackageScans = new List<int>();
            }

            switch (scanData.Result)
            {
                case Enums.ScanResult.FoundOne:
                case Enums.ScanResult.FoundMisplaced:
                    ScanResultDeliveryPackage package = scanData.OnlineDeliveryOrPackage?.Packages?.FirstOrDefault(x => x.PAC_PackageId == scanData.ScanText);
                    if (package != null)
                    {
                        // Every scan of the same shipment gets the package id, including this scan
                        // when called from AddCompleteScan, and this scan collects each one's
                        // first id. Example: A (SHI 7, [11]) followed by B (SHI 7, package 12)
                        // leaves A as [11, 12] and B as [11, 12].
                        IEnumerable<ScanData> cons = scanDatas.Where(x => x.SHI_Id == scanData.SHI_Id);
                        
                        foreach (var shipmentScans in cons)
                        {
                            if (!shipmentScans.PackageScans.Contains(package.PAC_Id))
                            {
                                shipmentScans.PackageScans.Add(package.PAC_Id);
                            }
                            if (!scanData.PackageScans.Contains(shipmentScans.PackageScans.FirstOrDefault()))
                            {
                                scanData.PackageScans.Add(shipmentScans.PackageScans[0]);
                            }
                        }
                    }
                    break;
            }
        }
    }
}
