/*
 * Extends the shared shipment record with non-serialized state the driver app derives from it: the
 * current and next status, status flags, the address side now in play, the shipment type and a
 * filter bucket. ClearCache recomputes all of these from SHI_SHS_Id, the ShipmentStatus list and
 * ShipmentStatusLog in a fixed order, because later steps read flags set by earlier ones.
 * PersistentData and ServerProxy are fetched lazily through DependencyService and feed the
 * read-only, hub, date and setting checks. The remaining methods group a shipment with its
 * consignment children, decide daily cleanup, and judge scans against the current status.
 */
using Microsoft.Maui.Controls;
using Cyritia.Main.Mobile.Driver.CoreFunctionality;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.Managers;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.SyncData;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cyritia.Main.Mobile.Driver.DataMobile
{
    public class Shipment : SyncData.Shipment
    {
        #region private members fields
        private CoreFunctionality.PersistentData _persistentData;
        private ServerProxy _serverProxy;
        /// <summary>
        /// Resolved through DependencyService on first access and cached in the field; a null
        /// result is fetched again on the next access. ServerProxy below works the same way.
        /// </summary>
        private CoreFunctionality.PersistentData PersistentData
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

        private ServerProxy ServerProxy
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
        #endregion private members fields

        #region work fields

        private ShipmentStatus _currentStatus;
        private ShipmentStatus _nextStatus;
        private int _currentStatusOrder;
        private int _pickupStatusOrder;
        private int _deliveryStatusOrder;
        /// <summary>
        /// Holds 9999 until CalculateCurrentStatusAddressType writes SHI_AddressIndexFrom or
        /// SHI_AddressIndexTo, each falling back to 0 when null.
        /// </summary>
        private int _currentStatusAddressIndex = 9999;

        #endregion wor fields
        #region Enumerations/Structures
        /// <summary>
        /// Assigned by CalculateShipmentType from the two addresses' hub ids; that method never
        /// yields Consignment.
        /// </summary>
        public enum ShipmentTypes
        {
            PointToPoint,
            Pickup,
            LineHaul,
            Delivery,
            Consignment
        }

        /// <summary>
        /// Assigned by CalculateShipmentFilterType from StatusConfirmed, StatusCompleted and
        /// SHI_Id.
        /// </summary>
        public enum ShipmentFilterTypes
        {
            None,
            Unconfirmed,
            Active,
            Completed
        }

        public enum AddressTypes
        {
            Pickup,
            Delivery
        }

        public enum Icons
        {
            Inactive,
            MDC,
            Shipment,
            Trashed,
            Todo,
            Delivered
        }
        #endregion Enumerations/Structures

        #region Public Properties

        // Not serialized:
        public ShipmentTypes ShipmentType { get; set; }
        public ShipmentFilterTypes ShipmentFilterType { get; set; }
        public AddressTypes CurrentStatusAddressType { get; set; }
        /// <summary>
        /// Calls SetDataChanged only when the value actually differs; CurrentStatus and NextStatus
        /// do the same, comparing status objects by reference.
        /// </summary>
        public int CurrentStatusAddressIndex { get { return _currentStatusAddressIndex; }set{ if(_currentStatusAddressIndex != value) {
                    _currentStatusAddressIndex = value;
                    SetDataChanged(true);
                } } }
        public DateTime CurrentStatusTime { get; set; }

        public ShipmentStatus CurrentStatus { get { return _currentStatus; } set { if (_currentStatus != value) { _currentStatus = value; SetDataChanged(true); } } }

        public bool IsBeforePickup
        {
            get
            {
                int order = CurrentStatus?.SHS_Order ?? 0;
                // Takes the pickup statuses in list order, not sorted by SHS_Order, and skips the
                // first one only when exactly three exist. With pickup orders 20, 30, 40 the limit
                // is 30, so a current order of 25 counts as before pickup; with only 20 and 30 the
                // limit is 20 and 25 does not. When there is no current status or no pickup
                // status, the missing values become 0.
                int? pickupCompleteOrder = ShipmentStatus?.Where(sts => sts.SHS_Pickup).Skip(ShipmentStatus?.Count(sts => sts.SHS_Pickup) == 3 ? 1 : 0).FirstOrDefault()?.SHS_Order;
                return order < (pickupCompleteOrder ?? 0);
            }
        }

        public ShipmentStatus NextStatus { get { return _nextStatus; } set { if (_nextStatus != value) { _nextStatus = value; SetDataChanged(true); } } }

        /// <summary>
        /// Plain setters with no SetDataChanged call; CalculateCurrentStatusAddressType keeps its
        /// orders in locals and does not write these.
        /// </summary>
        public int CurrentStatusOrder { get { return _currentStatusOrder; } set { if (_currentStatusOrder != value) _currentStatusOrder = value; } }
        public int PickupStatusOrder { get { return _pickupStatusOrder; } set { if (_pickupStatusOrder != value) _pickupStatusOrder = value; } }
        public int DeliveryStatusOrder { get { return _deliveryStatusOrder; } set { if (_deliveryStatusOrder != value) _deliveryStatusOrder = value; } }

        /// <summary>
        /// Both address line properties read and write straight through AddressFrom or AddressTo,
        /// so the address object must be present.
        /// </summary>
        public string ADR_AddrLine1_From { get => AddressFrom.ADR_AddrLine1; set => AddressFrom.ADR_AddrLine1 = value; }

        public string ADR_AddrLine1_To { get => AddressTo.ADR_AddrLine1; set => AddressTo.ADR_AddrLine1 = value; }

        /// <summary>
        /// Looked up on every access: the first hub in the server proxy's list whose HUB_Id equals
        /// AddressTo's ADR_HUB_Id. It is null when the list or AddressTo is missing or nothing
        /// matches.
        /// </summary>
        private SyncData.Hub HubTo
        {
            get
            {
                var hubs = ServerProxy.DataContainer.Hubs;
                return hubs?.FirstOrDefault(x => x.HUB_Id == AddressTo?.ADR_HUB_Id);
            }
        }

        public bool HUB_ForcePODOnArrival
        {
            get
            {
                // With no matching hub, arrival POD is forced by default, while
                // HUB_OptionalPODOnArrival below falls back to false.
                return HubTo?.HUB_ForcePODOnArrival ?? true;
            }
        }

        public bool HUB_OptionalPODOnArrival
        {
            get
            {
                return HubTo?.HUB_OptionalPODOnArrival ?? false;
            }
        }


        public string IconName { get; set; }

        // Normal imdicator of shipment type.
        public Icons Icon { get; set; }

        // Flags:
        public bool StatusAccepted { get; set; }

        public bool StatusRejected { get; set; }

        public bool StatusConfirmed { get; set; }

        public bool StatusArrived { get; set; }

        public bool StatusPickup { get; set; }

        public bool StatusDelivery { get; set; }

        public bool StatusCompleted { get; set; }

        public bool StatusRevoked { get; set; }

        public bool NotificationSent { get; set; }

        public bool RevokedNotificationSent { get; set; }

        public bool IsReadOnly
        {
            get
            {
                // Can be true only with GroupConsignments on, and never while a revoke is
                // unconfirmed. Otherwise the shipment is read-only when it belongs to another
                // vehicle or resource, or to another office. For example, with MOT_AssignToVehicle
                // set, SHI_VHC_Id 5 against the device's VHC_Id 7 makes it read-only.
                return StorageManager.Instance.GroupConsignments ?
                            !SAS_Revoked || SAS_RevokedConfirmed
                            ?
                            (PersistentData.MOT_AssignToVehicle ? SHI_VHC_Id != PersistentData.VHC_Id || SHI_VHC_OFF_Id != PersistentData.OFF_Id
                            : SHI_RES_Id != PersistentData.RES_Id || SHI_RES_OFF_Id != PersistentData.OFF_Id)
                            : false
                        : false;
            }
        }

        #endregion Public Properties

        #region Private Methods

        /// <summary>
        /// Reads the base backing fields. Both hub ids 0 gives PointToPoint and both nonzero gives
        /// LineHaul. Only the sender at a hub gives Delivery, and only the receiver at a hub gives
        /// Pickup. A missing address also gives PointToPoint.
        /// </summary>
        private void CalculateShipmentType()
        {
            if (_addressFrom == null || _addressTo == null)
            {
                ShipmentType = ShipmentTypes.PointToPoint;
                return;
            }

            if (_addressFrom.ADR_HUB_Id == 0 &&  _addressTo.ADR_HUB_Id == 0)
            {
                ShipmentType = ShipmentTypes.PointToPoint;
                return;
            }

            if (_addressFrom.ADR_HUB_Id != 0 && _addressTo.ADR_HUB_Id != 0)
            {
                ShipmentType = ShipmentTypes.LineHaul;
                return;
            }

            if (_addressFrom.ADR_HUB_Id != 0)
            {
                ShipmentType = ShipmentTypes.Delivery;
                return;
            }

            ShipmentType = ShipmentTypes.Pickup;
        }

        internal bool IsFuture()
        {
            var d = SHI_ShipmentDate;
            // A shipment date whose day equals DateTime.MinValue is treated as unset, so
            // SHI_OrderDate is used instead. Only the day parts are compared against the
            // server-adjusted clock, so today is not in the future.
            if (d.Date == DateTime.MinValue.Date)
            {
                d = SHI_OrderDate;
            }

            var now = ServerProxy.AdjustedTime;
            return d.Date > now.Date;
        }

        internal bool IsUserAttentionRequired()
        {
            // An unconfirmed revoke needs attention even when the shipment is read-only or its
            // status is unknown.
            if (IsRevokedAndNotConfirmed())
                return true;

            if (CurrentStatus == null)
            {
                // Recomputes all derived state once; if SHI_SHS_Id still matches no status, no
                // attention is asked for.
                ClearCache();
                if (CurrentStatus == null)
                    return false;
            }

            if (IsReadOnly) 
                return false;

            return IsNewShipment();
        }

        public bool IsRevokedAndNotConfirmed()
        {
            return SAS_Revoked && !SAS_RevokedConfirmed;
        }

        public bool ShowConsignedOrConsignment()
        {
            // A consignment child, one with a positive SHI_DEL_Id_Consignment, is hidden unless
            // IncludeConsignmentChildren is on. A consignment is hidden unless IncludeConsignments
            // is on, so a shipment that is both needs both settings.
            if ((SHI_DEL_Id_Consignment > 0)
                && (!ServerProxy.DataContainer.GetSetting("IncludeConsignmentChildren", false)))
            {
                return false;
            }
            
            if (SHI_IsConsignment
                && (!ServerProxy.DataContainer.GetSetting("IncludeConsignments", false)))
            {
                return false;
            }

            return true;
        }

        public bool IsNewShipment()
        {
            // New means not revoked and the current status carries none of the accepted, pickup,
            // delivery, completed or rejected flags.
            return !SAS_Revoked
                && CurrentStatus != null
                && !CurrentStatus.SHS_Accepted
                && !CurrentStatus.SHS_Pickup
                && !CurrentStatus.SHS_Delivery
                && !CurrentStatus.SHS_Completed
                && !CurrentStatus.SHS_Rejected;
                
        }

        private void CalculateShipmentFilterType()
        {
            // Must run after CalculateShipmentStatusInformation. An unconfirmed shipment with
            // SHI_Id 0 skips Unconfirmed and lands in Completed if StatusCompleted is set,
            // otherwise in None.
            if (!StatusConfirmed && SHI_Id != 0)
            {
                ShipmentFilterType = ShipmentFilterTypes.Unconfirmed;
                return;
            }

            if (StatusConfirmed && !StatusCompleted)
            {
                ShipmentFilterType = ShipmentFilterTypes.Active;
                return;
            }

            if (StatusCompleted)
            {
                ShipmentFilterType = ShipmentFilterTypes.Completed;
                return;
            }

            ShipmentFilterType = ShipmentFilterTypes.None;
        }

        public void CalculateCurrentStatusAddressType()
        {
            int currentStatusOrder = 0;
            int pickupStatusOrder = 0;
            int deliveryStatusOrder = 0;

            foreach (ShipmentStatus shipmentStatus in ShipmentStatus)
            {
                // When several statuses share a flag, the last one in list order wins. If
                // SHI_SHS_Id matches nothing, the current order stays 0.
                if (shipmentStatus.SHS_Id == SHI_SHS_Id) currentStatusOrder = shipmentStatus.SHS_Order;
                if (shipmentStatus.SHS_Pickup) pickupStatusOrder = shipmentStatus.SHS_Order;
                if (shipmentStatus.SHS_Delivery) deliveryStatusOrder = shipmentStatus.SHS_Order;
            }

            // A current order strictly below the pickup order selects the pickup side. With
            // current 10 and pickup 20 this uses the from-address index and SHI_LatestPickupTime.
            // With no pickup status both orders are 0, so the delivery side is chosen.
            if (currentStatusOrder < pickupStatusOrder)
            {
                CurrentStatusAddressType = AddressTypes.Pickup;
                CurrentStatusAddressIndex = SHI_AddressIndexFrom ?? 0;
                CurrentStatusTime = SHI_LatestPickupTime;
            }
            else
            {
                CurrentStatusAddressType = AddressTypes.Delivery;
                CurrentStatusAddressIndex = SHI_AddressIndexTo ?? 0;
                CurrentStatusTime = SHI_LatestDeliveryTime;
            }
        }

        //Description:
        //Set status info from a single status.
        private bool CalculateShipmentStatusInformation(ShipmentStatus shs, bool includeArrived)
        {
            // Only ever raises flags and never clears them; accepted and rejected both imply
            // confirmed, and includeArrived decides whether arrival counts.
            if (includeArrived && shs.SHS_Arrived) StatusArrived = true;
            if (shs.SHS_Accepted)
            {
                StatusAccepted = true;
                StatusConfirmed = true;
            }
            if (shs.SHS_Rejected)
            {
                StatusRejected = true;
                StatusConfirmed = true;
            }
            if (shs.SHS_Pickup) StatusPickup = true;
            if (shs.SHS_Delivery) StatusDelivery = true;
            if (shs.SHS_Completed) StatusCompleted = true;

            return true;
        }

        /// <summary>
        /// Starts from cleared flags, so each call reflects only the current data. Logs marked
        /// SSL_Deleted are ignored, and the method always returns true.
        /// </summary>
        private bool CalculateShipmentStatusInformation()
        //Description:
        //Set status info based on statuslogs and current status.
        {
            StatusAccepted = false;
            StatusRejected = false;
            StatusConfirmed = false;
            StatusArrived = false;
            StatusPickup = false;
            StatusDelivery = false;
            StatusCompleted = false;
            StatusRevoked = SAS_Revoked;
            int CurrentStatus_order = 0;

            if (CurrentStatus != null)
            {
                CalculateShipmentStatusInformation(CurrentStatus, true);

                CurrentStatus_order = CurrentStatus.SHS_Order;

                foreach (ShipmentStatusLog ssl in ShipmentStatusLog)
                {
                    if (!ssl.SSL_Deleted)
                    {
                        foreach (ShipmentStatus sts in ShipmentStatus)
                        {
                            if (ssl.SSL_SHS_Id == sts.SHS_Id)
                            {
                                // A logged status ordered before the current one and not rejected
                                // adds all its flags; any other logged status adds only Arrived.
                                // With a current order of 30, a log for a pickup status at 20 sets
                                // StatusPickup, while an arrived status at 40 sets only
                                // StatusArrived.
                                if (sts.SHS_Order < CurrentStatus_order && !sts.SHS_Rejected)
                                {
                                    CalculateShipmentStatusInformation(sts, true);
                                }
                                else if (sts.SHS_Arrived)
                                {
                                    StatusArrived = true;
                                }
                            }
                        }
                    }
                }

                // Rejected should always be confirmed (Rejected status + no statuslog)
                foreach (ShipmentStatus sts in ShipmentStatus)
                {
                    // Needs no log, but covers only the accepted, rejected, pickup and delivery
                    // flags; completed and arrived still come only from the current status or a
                    // log.
                    if (CurrentStatus_order > sts.SHS_Order)
                    {
                        if (sts.SHS_Accepted) StatusConfirmed = true;
                        if (sts.SHS_Rejected) StatusConfirmed = true;
                        if (sts.SHS_Pickup) StatusPickup = true;
                        if (sts.SHS_Delivery) StatusDelivery = true;
                    }
                }
            }

            // Overwrite last status to be confirmed based on revoke confirm
            if (SAS_Revoked)
            {
                // Overrides every flag set above: an unconfirmed revoke is never confirmed, and a
                // confirmed revoke also counts as completed, which places it in the Completed
                // filter bucket.
                StatusConfirmed = SAS_RevokedConfirmed;
                if (SAS_RevokedConfirmed)
                {
                    StatusCompleted = true;
                }
            }

            return true;
        }

        private void CalculateCurrentStatus()
        {
            // Takes the first status whose id matches; if none matches, CurrentStatus keeps
            // whatever value it had before.
            foreach (ShipmentStatus shs in ShipmentStatus)
            {
                if (shs.SHS_Id == SHI_SHS_Id)
                {
                    CurrentStatus = shs;
                    return;
                }
            }
        }

        private void CalculateNextStatus()
        {
            int nextOrder = int.MaxValue;
            ShipmentStatus ret = null;

            if (CurrentStatus == null)
            {
                NextStatus = null;
                return;
            }

            if (CurrentStatus.SHS_Completed)
            {
                NextStatus = null;
                return;
            }

            foreach (ShipmentStatus shs in ShipmentStatus)
            {
                // Picks the user-option status with the lowest order above the current one,
                // skipping rejected statuses, and picks none once StatusRejected is set. With
                // current order 20 and user options at 40 and 30, the result is 30.
                if (shs.SHS_UserOption && shs.SHS_Order > CurrentStatus.SHS_Order && shs.SHS_Order < nextOrder && !shs.SHS_Rejected && !StatusRejected)
                {
                    ret = shs;
                    nextOrder = shs.SHS_Order;
                }
            }

            NextStatus = ret;
        }

        #endregion Private Methods

        #region Public Methods
        public override void ClearCache()
        {
            // The order matters: flags need CurrentStatus, NextStatus reads StatusRejected, and
            // the filter type reads StatusConfirmed and StatusCompleted. Address side and shipment
            // type read only base fields.
            CalculateCurrentStatus();
            CalculateShipmentStatusInformation();
            CalculateNextStatus();
            CalculateCurrentStatusAddressType();
            CalculateShipmentType();
            CalculateShipmentFilterType();
        }

        public bool DailyCleanup(DateTime date)
        {
            bool ret = false;

            // Removal needs both the age check and fully transferred data, and then either a
            // revoke or a completed current status.
            if (Old(date) && AllDataTransferred())
            {
                if (_SAS_Revoked)
                {
                    ret = true;
                }
                else
                {
                    if (CurrentStatus != null && CurrentStatus.SHS_Completed)
                    {
                        ret = true;
                    }
                }
            }

            return ret;
        }

        public int GetThisShipmentAndItsConsignmentShipmentPackageCount(SyncData.ObjectList<SyncData.Shipment> shipments)
        {
            int count = 0;

            foreach (Shipment shp in GetThisShipmentAndItsConsignmentShipment(shipments))
            {
                // Counts packages over this shipment plus every consignment child found in the
                // given list.
                count += shp.ShipmentPackage.Count;
            }

            return count;
        }
        public List<ShipmentPackage> GetThisShipmentAndItsConsignmentShipmentPackages(SyncData.ObjectList<SyncData.Shipment> shipments)
        {
            List<ShipmentPackage> list = new List<ShipmentPackage>();

            foreach (Shipment shp in GetThisShipmentAndItsConsignmentShipment(shipments))
            {
                foreach (ShipmentPackage package in shp.ShipmentPackage)
                {
                    list.Add(package);
                }
            }

            return list;
        }

        public List<Shipment> GetThisShipmentAndItsConsignmentShipment(SyncData.ObjectList<SyncData.Shipment> shipments)
        {
            List<Shipment> list = new List<Shipment>();

            // This shipment always comes first. Children are those whose non-empty
            // SHI_ConsignmentExternalId equals this shipment's external id, and the foreach casts
            // each list item to the DataMobile Shipment.
            list.Add(this);

            foreach (Shipment shipment in shipments)
            {
                if (shipment.SHI_ConsignmentExternalId != "")
                {
                    if (shipment.SHI_ConsignmentExternalId == _SHI_ExternalId)
                        list.Add(shipment);
                }
            }

            return list;
        }

        public override bool GetScanStatus()
        {
            ShipmentStatus sts = CurrentStatus;
            if (sts == null)
            {
                return false;
            }

            foreach (ShipmentScan shs in ShipmentScans)
            {
                // True on the first scan that is not undone and matches the current status's
                // direction: departure scans for a pickup status, other scans for a delivery
                // status.
                if (sts.SHS_Pickup && shs.SHL_Departure && !shs.SHL_Undo)
                {
                    return true;
                }
                else if (sts.SHS_Delivery && !shs.SHL_Departure && !shs.SHL_Undo)
                {
                    return true;
                }
            }

            return false;
        }

        public override bool ValidScan(bool delivery)
        {
            if (CurrentStatus == null)
            {
                return false;
            }

            // A scan is refused when the current status already is the pickup (for a pickup scan)
            // or the delivery (for a delivery scan), or when there is no current status.
            if (!delivery && CurrentStatus.SHS_Pickup)
            {
                return false;
            }

            if (delivery && CurrentStatus.SHS_Delivery)
            {
                return false;
            }

            return true;
        }
        public DateTime? GetShipmentDateTimeIfAvailable(bool isPickup, bool isEarliest)
        {
            int timePeriodId;
            DateTime dateTime;

            if (isPickup)
            {
                if (isEarliest)
                {
                    timePeriodId = SHI_EarliestPickUpTimeTTY_Id;
                    dateTime = SHI_EarliestPickUpDateTime;
                }
                else
                {
                    timePeriodId = SHI_LatestPickUpTimeTTY_Id;
                    dateTime = SHI_LatestPickUpDateTime;
                }
            }
            else
            if (isEarliest)
            {
                timePeriodId = SHI_EarliestDeliveryTimeTTY_Id;
                dateTime = SHI_EarliestDeliveryDateTime;
            }
            else
            {
                timePeriodId = SHI_LatestDeliveryTimeTTY_Id;
                dateTime = SHI_LatestDeliveryDateTime;
            }

            // The time is reported only when its time-period id is set. For example, a
            // delivery-earliest request with SHI_EarliestDeliveryTimeTTY_Id 0 yields null.
            if (timePeriodId != 0)
            {
                return dateTime;
            }

            return null;
        }

        public List<SyncData.ShipmentConsignmentAddress> GetConnectedConsignmentShipments()
        {
            // Keeps the consignment address links that name this shipment as either the from or
            // the to consignment.
            return ShipmentConsignmentAddress.Where(x => x.CAR_SHI_Id_Consignment_From == SHI_Id || x.CAR_SHI_Id_Consignment_To == SHI_Id).ToList();
        }
        #endregion Public Methods
    }
}
