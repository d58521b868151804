/*
 * Runs a background loop that uploads the device's pending data changes through the proxy `_msp`
 * and applies each server answer to one in-memory `DataContainer`; it also passes many one-off
 * server calls straight through. `StartSynchronizeWorker` starts a thread that calls
 * `Synchronize()` again and again, waiting on `_resetEvent` between passes. Each pass can make up
 * to three calls of `Synchronize(bool, bool)`: a missing-id pass when new objects exist, a
 * times-only pass when log times still need the server offset, and then the full upload. After a
 * non-missing-id pass, `PerformExtraAfterSyncTasks` stores the clock offset in `_timeDifference`
 * and raises shipment, change and chat notifications. `AdjustedTime` reads that offset, and the
 * status setters stamp it on the logs they create.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Cyritia.Main.AdjustedTime;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.Managers;
using Cyritia.Main.Mobile.Driver.DataMobile;
using Cyritia.Main.Mobile.SyncData;
using Sentry;
using ResourceStatusLog = Cyritia.Main.Mobile.Driver.DataMobile.ResourceStatusLog;
using ShipmentStatus = Cyritia.Main.Mobile.SyncData.ShipmentStatus;
using ShipmentStatusLog = Cyritia.Main.Mobile.Driver.DataMobile.ShipmentStatusLog;
using Time = Cyritia.Main.AdjustedTime.Time;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.SyncData.Data;
using Cyritia.Main.Mobile.Driver.Messages;
using Cyritia.Main.Mobile.Driver.Models;
using Cyritia.Main.Mobile.Driver.Services;
using Shipment = Cyritia.Main.Mobile.Driver.DataMobile.Shipment;
using ShipmentChange = Cyritia.Main.Mobile.Driver.DataMobile.ShipmentChange;
using CommunityToolkit.Mvvm.Messaging;
using Cyritia.Main.Mobile.Driver.Views;
using DataContainer = Cyritia.Main.Mobile.Driver.DataMobile.DataContainer;
using FreeTextMessage = Cyritia.Main.Mobile.Driver.DataMobile.FreeTextMessage;
using Address = Cyritia.Main.Mobile.SyncData.Address;
using DataChange = Cyritia.Main.Mobile.SyncData.DataChange;
using Vehicle = Cyritia.Main.Mobile.SyncData.Vehicle;


namespace Cyritia.Main.Mobile.Driver.CoreFunctionality.SyncData.SocketV2
{
	public class SynchronizeWorker : MethodSocketProxyThreadWorker
	{
		/// <summary>
		/// The one container whose changes are uploaded and into which server answers are
		/// deserialized; the `DataContainer` property hands out this same instance.
		/// </summary>
		private DataContainer _dataContainer = new DataContainer();
		/// <summary>
		/// True only while `Synchronize()` runs. A second pass that starts meanwhile is not
		/// blocked; it only leaves a breadcrumb.
		/// </summary>
		private bool _syncInProgress;
		/// <summary>
		/// Device clock minus server clock, in ticks, set by `UpdateAdjustedTime`. It stays null
		/// until a times-only or full pass succeeds. For example, device 10:00:05 against server
		/// 10:00:00 stores +5 s, so `AdjustedTime` subtracts 5 s.
		/// </summary>
		private long? _timeDifference;
		/// <summary>
		/// `Environment.TickCount` (milliseconds since system start) taken at the end of the last
		/// successful `Synchronize(bool, bool)`; null before the first one.
		/// </summary>
		private int? _lastSuccessfulSyncTickCount;
		/// <summary>
		/// Held only while `StartSynchronizeWorker` creates and starts the thread.
		/// </summary>
		private readonly SemaphoreSlim _semaphoreSlim = new SemaphoreSlim(1, 1);

		public enum SyncStatuses
		{
			None,
			Started,
			ServerSyncSuccessful,
			ServerSyncFailed,
			LocalSyncSuccessful,
			LocalSyncFailed
		}

		/// <summary>
		/// Changed only through `SetSyncStatus`, so `SyncStatusChanged` fires once per real change
		/// and not on repeats.
		/// </summary>
		private SyncStatuses __syncStatus = SyncStatuses.None;
		public event EventHandler<ChangeListEventArgs> NewChanges;
		public event EventHandler<SyncStatusEventArgs> SyncStatusChanged;

		/// <summary>
		/// Raised only for a non-empty list. Handler exceptions are logged here, so they never
		/// abort the sync pass that raised them.
		/// </summary>
		protected void OnNewChanges(List<SyncBase> changes, List<DataChange> dataChangesDuringDeserialize)
		{
			try {
				if (changes?.Count > 0)
				{
					NewChanges?.Invoke(this, new ChangeListEventArgs(changes, dataChangesDuringDeserialize));
				}
			} catch (Exception ex) {
				Util.LogError(ex);
			}
		}

		/// <summary>
		/// As with `OnNewChanges`, a throwing handler is logged and does not reach `SetSyncStatus`
		/// or the sync loop.
		/// </summary>
		protected void OnSyncStatusChanged(SyncStatuses syncStatus)
		{
			try {
				SyncStatusChanged?.Invoke(this, new SyncStatusEventArgs(syncStatus));
			} catch (Exception ex) {
				Util.LogError(ex);
			}
		}

		public DataContainer DataContainer => _dataContainer;
		public string ACD_Guid => _ACD_Guid;
		/// <summary>
		/// Server-aligned time when an offset is known, otherwise plain device time.
		/// `AdjustedTimeExists` tells callers which of the two they got, so logs can be shifted
		/// later.
		/// </summary>
		public DateTime AdjustedTime => _timeDifference != null ? Time.Now.AddTicks(-(long)_timeDifference) : Time.Now;
		public bool AdjustedTimeExists => _timeDifference != null;
		public int? LastSuccessfulSyncTickCount => _lastSuccessfulSyncTickCount;
		public SyncStatuses SyncStatus => __syncStatus;

		/// <summary>
		/// Returns null for blank credentials, for a missing proxy, or when the server returns
		/// null. On success it keeps `ACD_Guid` for the later calls.
		/// </summary>
		public LogonInformation Logon(string username, string password)
		{

			if (string.IsNullOrWhiteSpace(username) || string.IsNullOrWhiteSpace(password) || _msp == null)
			{
				return null;
			}
			LogonInformation logonInformation = _msp.Logon(username, password);
			if (logonInformation != null)
			{
				_ACD_Guid = logonInformation.ACD_Guid;
				return logonInformation;
			}

			return null;
		}

		/// <summary>
		/// The settings are stored before the thread starts because the loop reads them. Each call
		/// creates and starts a new thread and clears `_stopSignaled`. A failure to create the
		/// thread is logged and not rethrown.
		/// </summary>
		public void StartSynchronizeWorker(string ACD_Guid, int safetySyncIntervalSeconds, bool performInitialSync)
		{
			_ACD_Guid = ACD_Guid;
			_msp.ACD_Guid = ACD_Guid;
			_safetySyncIntervalSeconds = safetySyncIntervalSeconds;
			_stopSignaled = false;

			_semaphoreSlim.Wait();

			try
			{
				_thread = new Thread(SynchronizeThreadWorker) 
				{ 
					Name = "SynchronizeThreadWorker",
					IsBackground = true
				};
				_thread.Start();
			}
			catch (Exception Ex)
			{
				Util.LogError(Ex);
			}
			finally
			{
				_semaphoreSlim.Release();
			}
		}
		
		public string GetDesign()
        {
			return _msp.GetDesign();
        }
		/// <summary>
		/// These members forward to `_msp` unchanged and return its result, without touching the
		/// container or the sync state.
		/// </summary>
		public VersionInformation GetUpdateTargetVersion() => _msp.GetUpdateTargetVersion();
		public VersionInformation GetOptionalUpdateTargetVersion() => _msp.GetOptionalUpdateTargetVersion();
		public string OnlineScanFindAndUpdate(OnlineScanInfo onlineScanInfo)
			=> _msp.OnlineScanFindAndUpdate(onlineScanInfo);
		public string OnlineScanUpdateSpecificPackage(OnlineScanInfo onlineScanInfo)
			=> _msp.OnlineScanUpdateSpecificPackage(onlineScanInfo);
		/// <summary>
		/// Always passes 0 as the fourth argument of the proxy call.
		/// </summary>
		public string RegisterPackageLoadCarrierScan(int OFF_Id, int PAC_Id, int LCA_Id)
			=> _msp.RegisterPackageLoadCarrierScan(OFF_Id, PAC_Id, LCA_Id, 0);
		public string OnlineScanUpdateSpecificDelivery(OnlineScanInfo onlineScanInfo)
			=> _msp.OnlineScanUpdateSpecificDelivery(onlineScanInfo);
		public int CreateNewBatch(int OFF_Id) => _msp.CreateNewBatch(OFF_Id);

		/// <summary>
		/// Counts as success only when the server returns a positive request id.
		/// </summary>
		public bool PrintRequest(int OFF_Id, int OFF_Id_Resource, int EMP_Id, int VHC_Id, int PRQ_HUB_Id, int batchId)
		{
			var requestId = _msp.PrintRequest(OFF_Id, OFF_Id_Resource, EMP_Id, VHC_Id, PRQ_HUB_Id, batchId);
			return requestId > 0;
		}

		public string GetDesignPropertiesSettings(int OFF_Id)
			=> _msp.GetDesignPropertiesSettings(OFF_Id);

		public string FindAndUpdateLoadCarrierPackageId(OnlineScanInfo onlineScanInfo) =>
			_msp.FindAndUpdateLoadCarrierPackageId(onlineScanInfo);
		public string GetActiveLoadCarrier(int OFF_Id, string LCA_ReferenceId) 
			=> _msp.GetActiveLoadCarrier(OFF_Id, LCA_ReferenceId);
		public string ResetLoadCarrier(int OFF_Id, string LCA_ReferenceId) 
			=> _msp.ResetLoadCarrier(OFF_Id, LCA_ReferenceId);

		/// <summary>
		/// `_threadWorkerRunning` is true only while this loop runs; the loop ends at the first
		/// check after `_stopSignaled` is set.
		/// </summary>
		private void SynchronizeThreadWorker()
		{
			_threadWorkerRunning = true;
			while (!_stopSignaled)
			{
				// `Reset` comes before the pass, so a `Set` during the pass is not lost: the wait
				// below returns at once and the new data gets another pass right away.
				_resetEvent.Reset();
				NewDataToWaitingToBeSynced = false;
				
				Synchronize();
				Console.WriteLine("SYNC WAITING");
				// Waits the safety interval while connected (for example, 60 s gives 60000 ms) and
				// 30 s otherwise; either wait ends early when the event is set.
				if (_msp.ConnectionStatus >= ProxyConnectionStatus.On)
				{
					_resetEvent.WaitOne(_safetySyncIntervalSeconds * 1000, false);
				}
				else if (_msp.ConnectionStatus < ProxyConnectionStatus.On)
				{
					_resetEvent.WaitOne(30000, false);
				}
				Console.WriteLine("SYNC WAITING DONE");
			}

			_threadWorkerRunning = false;
		}

		/// <summary>
		/// Shifts each not-yet-adjusted object back by the offset, in place. It does nothing before
		/// an offset exists. Changes with a null `DataObject` are skipped, because null `== false`
		/// is false.
		/// </summary>
		private void AdjustTimes(List<DataChange> changes)
		{
			if (_timeDifference == null)
			{
				return;
			}

			changes.Where(dc => dc.DataObject?.AdjustedTimes == false)
				   .ToList()
				   .ForEach(dc =>
				   {
					   dc.DataObject.AdjustTimes(-(long)_timeDifference);
				   });
		}

		/// <summary>
		/// Uses the same null rule as `AdjustTimes`: only objects whose `AdjustedTimes` is
		/// explicitly false count.
		/// </summary>
		private bool UnadjustedTimesExists(List<DataChange> changes)
		{
			return changes.Any(dc => dc.DataObject?.AdjustedTimes == false);
		}

		/// <summary>
		/// Runs one full pass and returns whether the final upload succeeded. The status goes to
		/// `Started` and then to `ServerSyncSuccessful` or `ServerSyncFailed`; an early return
		/// leaves it at `Started`.
		/// </summary>
		private bool Synchronize()
		{
			if (_syncInProgress) {
				Util.AddBreadcrumb($"Synchronize is called before another is finished");
			}
			
			try {
				SetSyncStatus(SyncStatuses.Started);
				_syncInProgress = true;	
				
				// This first fetch is used only to spot new objects. The list is fetched again
				// below, because the missing-id pass may change the container.
				var deviceChanges = _dataContainer.GetChanges(SyncBase.TypeOfChanges.Default, true);
				// A new object's change (NewObjectClearAndIgnoreChanges) makes a missing-id sync run first. If that sync
				// fails, the whole pass is abandoned and nothing else is sent.
				if (deviceChanges.Any(dc => dc.PropertyNumber == (int)SyncBase.PropertyNumbers.NewObjectClearAndIgnoreChanges)) {
					var syncMissing  = Synchronize(true, false);
						
					if (!syncMissing) {
						return false;
					}
				}
				
			
				var changes = _dataContainer.GetChanges(SyncBase.TypeOfChanges.Default, true); 
						
				if (changes.Count > 0)
				{
					// A StartWork (vehicle ready) resource status among the inserted objects lets them be
					// sent without first fetching server time.
					var startWorkIncluded = changes.Where(x => x.DataObject is Cyritia.Main.Mobile.SyncData.ResourceStatusLog).Select(x => ((Cyritia.Main.Mobile.SyncData.ResourceStatusLog)x.DataObject).RSL_RST_Id).Any(x => x == ResourceStatusLog.RST_ResourceStatusType.StartWork);
							
					// With an offset known, every unadjusted change is shifted directly, without
					// an extra server call.
					if (AdjustedTimeExists) {
						AdjustTimes(changes);
					}
					else {
						var unadjustedTimesExists = UnadjustedTimesExists(changes); 

						// Without an offset, unadjusted times cause a times-only pass to learn
						// server time first. The pass fails if that call fails or still yields no
						// offset; otherwise the changes are re-read and shifted.
						if (unadjustedTimesExists && !startWorkIncluded)
						{
							if (!Synchronize(false, true)) {
								return false;
							}

							if (!AdjustedTimeExists) {
								return false;
							}
							
							changes = _dataContainer.GetChanges(SyncBase.TypeOfChanges.Default, true);
							AdjustTimes(changes);
						}		
					}
					

					
				}
				
				// Marks every change in this pass. After the server answers, the upload clears
				// only marked changes, so anything added after this line survives for the next
				// pass.
				changes.ForEach(x => x.SerializeAttemptMade = true);

				if (Synchronize(false, false)) {
					SetSyncStatus(SyncStatuses.ServerSyncSuccessful);
					return true;
				}
				SetSyncStatus(SyncStatuses.ServerSyncFailed);
				return false;
			} catch (Exception ex) {
				Util.LogError(ex);
				SetSyncStatus(SyncStatuses.ServerSyncFailed); 
				return false;
			} finally {
				// Runs on every exit, including the early returns and the exceptions, so the
				// breadcrumb check stays accurate.
				_syncInProgress = false;
			}
		}

      

        public string GetVehicles() {
			return _msp.GetVehicles();
		}
		
		public string GetEmployees() {
			return _msp.GetEmployees();
		}

		public string GetImage(int OFF_Id, int IMG_Id)
		{
			return _msp.GetCustomerImage(OFF_Id, IMG_Id);
		}

		/// <summary>
		/// Chooses one of three requests. `syncMissingIds` sends a times-only body to
		/// `SynchronizeMissingResponse`; `dontSendData` sends a times-only body to `Synchronize`;
		/// otherwise the full `SerializeV2` body goes to `Synchronize`. A null result returns false
		/// without logging a failed status.
		/// </summary>
		private bool Synchronize(bool syncMissingIds, bool dontSendData)
		{
			try {
				// Captured before the call, so `PerformExtraAfterSyncTasks` can compare the
				// previous sync date with the new one.
				var start = _dataContainer.PreviousDynamicSyncTime;
				Console.WriteLine("SYNC START ----------------------------------------------------");
				SyncDataLog.Update(SyncProgressEventArgs.ActionType.Sync, SyncProgressEventArgs.StatusType.Start);
				
				List<SyncBase> changes = new List<SyncBase>();
				
				BinarySerializer bsSent;
				byte[] result;
				
				if (syncMissingIds) {
					bsSent = _dataContainer.SerializeV2TimesOnly(SyncBase.SerializeMethod.ToServer, HardwareManager.DeviceInformation);
					SyncDataLog.Update(SyncProgressEventArgs.ActionType.Sync, SyncProgressEventArgs.StatusType.SendingRequest);
					
					result = _msp.SynchronizeMissingResponse(bsSent.GetBinaryData());
				}
				else {
				
					if (dontSendData) {
						bsSent = _dataContainer.SerializeV2TimesOnly(SyncBase.SerializeMethod.ToServer, HardwareManager.DeviceInformation);
					}
					else
					{
						bsSent = _dataContainer.SerializeV2(SyncBase.SerializeMethod.ToServer, HardwareManager.DeviceInformation);
					}
					
					SyncDataLog.Update(SyncProgressEventArgs.ActionType.Sync, SyncProgressEventArgs.StatusType.SendingRequest);
					
					result = _msp.Synchronize(bsSent.GetBinaryData());
				}

				if (result != null)
				{
					// Inserted-object changes are cleared only after the server has answered what
					// was sent. A null result returns false and keeps them for the next attempt;
					// a times-only call sent none, so it keeps them for the upload that follows.
					if (!syncMissingIds && !dontSendData)
					{
						// Only the changes that were sent are cleared, one by one: changes made while
						// the upload was under way, even during this clearing, are kept for the next upload.
						var sent = _dataContainer.GetChanges(SyncBase.TypeOfChanges.Default, true).Where(dc => dc.SerializeAttemptMade).ToList();
						sent.ForEach(dc => dc.DataObject?.RemoveChange(dc));
					}

					// Fills `changes` with the objects received and returns the server times. Null
					// times count as failure. The missing-id pass skips the after-sync tasks, so
					// the offset and notifications come only from the other two kinds of pass.
					var times = _dataContainer.DeserializeV2(result, SyncBase.SerializeMethod.FromServer, changes, 0, 0, !syncMissingIds, HardwareManager.DeviceInformation);

					if (times != null)
					{
						if (!syncMissingIds)
						{
							PerformExtraAfterSyncTasks(times, changes, start);
						}
					}
					else
					{
						SyncDataLog.Update(SyncProgressEventArgs.ActionType.Sync, SyncProgressEventArgs.StatusType.Failed);
						
						Console.WriteLine("SYNC FAILED ----------------------------------------------------");
						return false;
					}
				}
				else
				{
					return false;
				}

				// Collected before the cleanup below and passed with the received objects to
				// `NewChanges` listeners.
				var changesDuringDeserialize = 
					_dataContainer.GetChanges(SyncBase.TypeOfChanges.DuringLastDeserialization, true);

				// Log data is not needed. Memory management
			
				_dataContainer.ClearPositions(changes);
				_dataContainer.ClearLogData(changes);

				if (changes.Count > 0) {
					OnNewChanges(changes, changesDuringDeserialize);
				}
				
				Console.WriteLine("SYNC DONE ----------------------------------------------------");
				// Set only on success, after deserialization and cleanup have all completed.
				_lastSuccessfulSyncTickCount = Environment.TickCount;
				SyncDataLog.Update(SyncProgressEventArgs.ActionType.Sync, SyncProgressEventArgs.StatusType.Success);
				return true;
			} catch (Exception ex) {
				Util.LogError(ex);
				SyncDataLog.Update(SyncProgressEventArgs.ActionType.Sync, SyncProgressEventArgs.StatusType.Failed, 0, 0, ex.ToString());
				return false;
			}
		}
		
		/// <summary>
		/// A separate full refresh. It does not touch `SyncStatus`, `_syncInProgress`, the offset
		/// or the notifications. Only an exception makes it return false, and no success step is
		/// logged.
		/// </summary>
		public bool SynchronizeForceFull() {
            var changes = new List<SyncBase>();

            SyncDataLog.Update(SyncProgressEventArgs.ActionType.Sync, SyncProgressEventArgs.StatusType.SendingRequest);
            try
			{
				var bsSent = DataContainer.SerializeV2DontSendDataFullSync(HardwareManager.DeviceInformation);
				var result = _msp.SynchronizeForceFull(bsSent.GetBinaryData());
				_dataContainer.DeserializeV2(result, SyncBase.SerializeMethod.FromServer, changes, 0, 0, false, HardwareManager.DeviceInformation);
				var changesDuringDeserialize = _dataContainer.GetChanges(SyncBase.TypeOfChanges.DuringLastDeserialization, true);
				if (changes.Count > 0)
				{
					OnNewChanges(changes, changesDuringDeserialize);
				}
			}
			catch (Exception ex)
			{
				Util.LogError(ex);
				SyncDataLog.Update(SyncProgressEventArgs.ActionType.Sync, SyncProgressEventArgs.StatusType.Failed, 0, 0, ex.ToString());
				return false;
			}
			return true;
        }

		/// <summary>
		/// For example, device ticks 1000 and server ticks 400 store 600; later `AdjustedTime` is
		/// device time minus 600 ticks.
		/// </summary>
		private void UpdateAdjustedTime(DateTime serverTime)
		{
			_timeDifference = Time.Now.Ticks - serverTime.Ticks;
		}

		/// <summary>
		/// Expects `DynamicSyncTime` to be set: `.Value` on null throws, and the caller's catch
		/// turns that into a failed pass. It then walks the received objects and sends
		/// notifications according to each object's type.
		/// </summary>
		private void PerformExtraAfterSyncTasks(SyncBase.SyncTimes syncTimes, List<SyncBase> changes, DateTime? dynamicSyncTimeBeforeThisSync)
		{
			UpdateAdjustedTime(syncTimes.DynamicSyncTime!.Value);

			if (dynamicSyncTimeBeforeThisSync != null)
			{
				if (syncTimes.DynamicSyncTime != null)
				{
					// Cleanup runs when the calendar date moves forward between syncs. For
					// example, a previous sync at 23:58 on day 1 and a new one at 00:01 on day 2
					// trigger it. The first sync, with no previous time, never does.
					if (syncTimes.DynamicSyncTime.Value.Date > dynamicSyncTimeBeforeThisSync.Value.Date)
					{
						_dataContainer.DailyCleanup(syncTimes.DynamicSyncTime!.Value);
					}
				}
			}

			// Keeps one notification per message id within this pass, even if the same message
			// appears twice in `changes`.
			HashSet<int> AddedMessageIds = new HashSet<int>();
			
			foreach (var dso in changes)
			{
				if (dso is Shipment shipment)
				{
					shipment.ClearCache();
					
					if (shipment.Unrevoked) // Unrevoking may only be signalled from the server
					{
						shipment.NewIncomingShipment = true;
						shipment.Unrevoked = false;
					}
	
					if (shipment.NewIncomingShipment)
					{
						if (!shipment.StatusArrived && !shipment.IsReadOnly) // Status arrived for this shipment is not arrivedStatus status, so differs from normal practice
						{
							SendMessageArrivedIfNotAlreadyExists(shipment);
						}
					}
						
					if (shipment.IsNewShipment() && shipment.ShowConsignedOrConsignment() && !shipment.IsReadOnly)
					{
						// A new shipment is notified at most once: hidden future or locked
						// shipments are skipped, and `NotificationSent` stops repeats on later
						// passes.
						if (StorageManager.Instance.HideFutureShipments && shipment.IsFuture())
						{
							// Do nothing if hide future shipments is selected, and the shipment is future dated
						}
						else if (StorageManager.Instance.HideLockedShipments && shipment.SHI_Locked)
						{
							// Do nothing if hide locked shipments is selected, and the shipment is locked
						}
						else if (shipment.NotificationSent) // We may have received a already new shipment
						{
						}
						else
						{
							// Records the device time of the last new-shipment notification.
							Preferences.Set("LastNewShipmentSync", Time.Now);

							SendNewShipmentNotification(shipment);

							shipment.NotificationSent = true;
						}
					}

					// A revoked shipment is notified once, and only when it has a non-blank
					// `SHI_DEL_Id`.
					if (shipment.IsRevokedAndNotConfirmed() && shipment.ShowConsignedOrConsignment())
					{
						if (!shipment.RevokedNotificationSent && !string.IsNullOrWhiteSpace(shipment.SHI_DEL_Id))
						{
							SendRevokedNotification(shipment);

							shipment.RevokedNotificationSent = true;
						}
					}

					// Reset on every pass, so the arrived-status step runs only in the pass where
					// the flag was set.
					shipment.NewIncomingShipment = false;
				}
				else if (dso is ShipmentChange shipmentChange)
				{
					// Only a change explicitly marked true is notified; null and false are
					// skipped.
					if (!(shipmentChange.DataChanged == true))
					{
						continue;
					}

					SendShipmentChangeNotification(shipmentChange);
					// Cleared once notified, so a later sync that returns the change unaltered does
					// not notify again; the setters mark it changed when the server alters it.
					shipmentChange.DataChanged = false;
				}
				else if (dso is FreeTextMessage ftm)
				{
					// Only messages with `FTM_Outgoing` set go on to notification.
					if (!ftm.FTM_Outgoing)
					{
						continue;
					}
					
					if (AddedMessageIds.Add(ftm.FTM_Id))
					{
						if (!ftm.FTM_Confirmed)
						{
							SendChatNotification(ftm);

							// Publishes a status whose `NewMessages` is one above the stored
							// count, once for each unconfirmed message notified.
							WeakReferenceMessenger.Default.Send(new SystemStatusDataUpdateMessage(new SystemStatus
							{
								NewMessages = StorageManager.Instance.Status.NewMessages + 1
							}));
						}
					}
				}
			}
		}


		/// <summary>
		/// Uses the first status flagged `SHS_Arrived`. A log is added only when the current status
		/// order is at or below it; for example, order 2 against 3 adds one. A null current status
		/// compares false and adds nothing. The new log is then queued for upload.
		/// </summary>
		private void SendMessageArrivedIfNotAlreadyExists(Shipment shi)
		{
			ShipmentStatus arrivedStatus =
				shi.ShipmentStatus.Where(shs => shs.SHS_Arrived).FirstOrDefault();

			if (arrivedStatus != null)
			{
				int? thisShsOrder = shi.CurrentStatus?.SHS_Order;

				if (thisShsOrder <= arrivedStatus.SHS_Order)
				{
					shi.ShipmentStatusLog.Add
						(
							new ShipmentStatusLog
							{
								OFF_Id = PersistentData.OFF_Id,
								SSL_LogTime = ServerProxy.AdjustedTime,
								AdjustedTimes = ServerProxy.AdjustedTimeExists,
								SSL_SHS_Id = arrivedStatus.SHS_Id
							}
						);

					ServerProxy.NewDataToSync();
				}
			}
		}

		/// <summary>
		/// The notification is still passed on, with `sendNotification` false, while the messages
		/// page is open. Every notify method here also stops the logout reminder timer.
		/// </summary>
		private void SendChatNotification(FreeTextMessage ftm)
		{
			bool sendNotification = Util.GetPageName(Shell.Current.CurrentPage.ToString()) != "MessagesPage";

			NotificationManager.SendNotification(
				title: Util.GetLocalized("Chat_Notification_Title") + " " + ftm.FTM_FirstAndLastName,
				message: ftm.FTM_Text,
				notificationCategory: NotificationCategory.Chat,
				notificationType: NotificationType.New,
				eventIdentifier: new object[] { ftm.FTM_Id + 100000000 }, // Colision preventer
				sendNotification: sendNotification);

			App.LogoutReminderTimer.Stop();
		}

		/// <summary>
		/// The cast selects the overload that builds the address text.
		/// </summary>
		private String GetShipmentAddress(Shipment shi)
		{
			return GetShipmentAddress((Cyritia.Main.Mobile.SyncData.Shipment)shi);
		}

		/// <summary>
		/// Null addresses or fields become empty text, but the separators remain. For example: "A,
		/// B 1  &lt;arrow&gt; \nC, D 2".
		/// </summary>
		private String GetShipmentAddress(Cyritia.Main.Mobile.SyncData.Shipment shi)
		{
			Address addrFrom = shi.AddressFrom;
			Address addrTo = shi.AddressTo;

			return
			   addrFrom?.ADR_AddrLine1 + ", " +
				addrFrom?.ADR_Street + " " +
				addrFrom?.ADR_StreetNo + "  " +
				Util.GetLocalized("Design_ArrowRight_Alt") + " \n" +
				addrTo?.ADR_AddrLine1 + ", " +
				addrTo?.ADR_Street + " " +
				addrTo?.ADR_StreetNo;
		}

		/// <summary>
		/// Suppressed while the items page is shown. Repeats follow the stored resend interval.
		/// </summary>
		private void SendNewShipmentNotification(Shipment shi)
		{
			bool sendNotification = !(Shell.Current.CurrentPage is ItemsPage);

			NotificationManager.SendNotification(
				title: Util.GetLocalized("Shipment_Notification_Title"),
				message: GetShipmentAddress(shi),
				notificationCategory: NotificationCategory.Shipment,
				notificationType: NotificationType.New,
				eventIdentifier: new object[] { shi.SHI_Id, shi.Key.ToString() },
				sendNotification: sendNotification,
				resendIntervalInMinutes: StorageManager.Instance.NotificationResendInterval);

			App.LogoutReminderTimer.Stop();
		}

		private void SendAssignedShipmentNotification(Shipment shi)
		{
			NotificationManager.SendNotification(
				title: Util.GetLocalized("Shipment_Notification_Assigned_Title", shi.CurrentStatus.SHS_Name),
				message: GetShipmentAddress(shi),
				notificationCategory: NotificationCategory.Shipment,
				notificationType: NotificationType.Assigned,
				eventIdentifier: new object[] { shi.SHI_Id, shi.Key.ToString() },
				sendNotification: true,
				resendIntervalInMinutes: StorageManager.Instance.NotificationResendInterval);

			App.LogoutReminderTimer.Stop();
		}

		/// <summary>
		/// Always shown, with a resend interval of 0, unlike the new and revoked notifications.
		/// </summary>
		private void SendShipmentChangeNotification(ShipmentChange shc)
		{
			NotificationManager.SendNotification(
				title: Util.GetLocalized("Shipment_Notification_Changed_Title"),
				message: GetShipmentAddress(shc.Shipment),
				notificationCategory: NotificationCategory.Shipment,
				notificationType: NotificationType.Changed,
				eventIdentifier: new object[] { shc.Shipment.SHI_Id, shc.Shipment.Key.ToString() },
				sendNotification: true,
				resendIntervalInMinutes: 0);

			App.LogoutReminderTimer.Stop();
		}

		private void SendRevokedNotification(Shipment shi)
		{
			// Only send notification if shipment list is not the current view
			bool sendNotification = Util.GetPageName(Shell.Current.CurrentPage.ToString()) != "ItemsPage";

			NotificationManager.SendNotification(
				title: Util.GetLocalized("Shipment_Notification_Revoked_Title"),
				message: GetShipmentAddress(shi),
				notificationCategory: NotificationCategory.Shipment,
				notificationType: NotificationType.Revoked,
				eventIdentifier: new object[] { shi.SHI_Id, shi.Key.ToString() },
				sendNotification: sendNotification,
				resendIntervalInMinutes: StorageManager.Instance.NotificationResendInterval);

			App.LogoutReminderTimer.Stop();
		}

		/// <summary>
		/// Raises the event only when the value actually changes.
		/// </summary>
		private void SetSyncStatus(SyncStatuses syncStatus)
		{
			if (__syncStatus != syncStatus)
			{
				__syncStatus = syncStatus;
				OnSyncStatusChanged(syncStatus);
			}
		}

		/// <summary>
		/// Returns false for a null status. The log carries `AdjustedTime` and the
		/// `AdjustedTimeExists` flag, so a later sync can tell whether it still needs shifting. The
		/// shipment's current status and cache are updated before the optional sync trigger.
		/// </summary>
		public async Task<bool> SetShipmentStatus(Cyritia.Main.Mobile.SyncData.Shipment shi, ShipmentStatus shs, bool triggerSync)
		{
			if (shs == null)
			{
				return false;
			}
			 
			var shsLog = new ShipmentStatusLog
			{
				SSL_SHS_Id = shs.SHS_Id,
				SSL_LogTime = AdjustedTime,
				AdjustedTimes = AdjustedTimeExists
			};
			
			shi.ShipmentStatusLog.Add(shsLog);
			shi.SHI_SHS_Id = shs.SHS_Id;
			shi.ClearCache();
			shsLog.SSL_SHI_Id = shi.SHI_Id;

			if (triggerSync)
			{
				await NewDataToSync();
			}

			return true;
		}

		/// <summary>
		/// Adds the log to the container reached through `ServerProxy`, stamped the same way as
		/// shipment logs. It always returns true when no exception occurs.
		/// </summary>
		public async Task<bool> SetResourceStatus(Cyritia.Main.Mobile.SyncData.Resource res, Vehicle vhc, ResourceStatusLog.RST_ResourceStatusType rst, bool triggerSync)
		{
			var rsl = new ResourceStatusLog
			{
				OFF_Id = vhc.OFF_Id,
				RSL_RES_Id = res.RES_Id,
				RSL_VHC_Id = vhc.VHC_Id,
				RSL_Outgoing = false,
				RSL_RST_Id = rst,
				RSL_LogTime = AdjustedTime,
				AdjustedTimes = AdjustedTimeExists
			};

			ServerProxy.DataContainer.ResourceStatusLog.Add(rsl);

			if (triggerSync)
			{
				await NewDataToSync();
			}

			return true;
		}

		/// <summary>
		/// Zeros fill the resource pair when the target is a vehicle; the overload below zeros the
		/// vehicle pair instead.
		/// </summary>
		public bool TransferShipment(Shipment shi, Vehicle vhc)
		{
			return _msp.AssignShipmentToAnotherResource(shi.OFF_Id, shi.SHI_Id, vhc.OFF_Id, vhc.VHC_Id, 0, 0);
		}

		public bool TransferShipment(Shipment shi, Cyritia.Main.Mobile.SyncData.Resource res)
		{
			return _msp.AssignShipmentToAnotherResource(shi.OFF_Id, shi.SHI_Id, 0, 0, res.OFF_Id, res.RES_Id);
		}

		/// <summary>
		/// The proxy takes `HUB_OFF_Id` before `HUB_Id`, the reverse of this method's parameter
		/// order.
		/// </summary>
		public bool LeaveAtTerminal(Shipment shi, int HUB_Id, int HUB_OFF_Id, int RES_OFF_Id, int RES_Id, int VHC_Id)
		{
			return _msp.ShipmentDeliveryAtTerminal(shi.OFF_Id, shi.SHI_Id, HUB_OFF_Id, HUB_Id, RES_OFF_Id, RES_Id, VHC_Id);
		}

		/// <summary>
		/// Returns false for null input, and also when adding the change or triggering sync throws.
		/// </summary>
		public async Task<bool> AddShipmentChange(Cyritia.Main.Mobile.SyncData.Shipment shi, Cyritia.Main.Mobile.SyncData.ShipmentChange sch, bool triggerSync)
		{
			if (sch == null || shi == null)
			{
				return false;
			}

			try
			{
				shi.ShipmentChange.Add(sch);
				
				if (triggerSync)
				{
					await NewDataToSync();	
				}
					

				return true;
			}
			catch
			{
				return false;
			}
		}
	}
}
