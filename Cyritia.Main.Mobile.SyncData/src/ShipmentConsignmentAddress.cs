/*
 * Holds the ids and flags that tie deliveries, shipments and addresses to a consignment address,
 * along with the consignment Address object itself. Each tracked setter compares the new value,
 * registers a change under its fixed property number and then marks the data changed. SerializeV2
 * writes one table block with this record's values, then whatever the nested address writes, then
 * the base-class changes, and rewinds the stream if none of them added an item. DeserializeV2 runs
 * the other way and feeds incoming values back through the same setters, so received data is
 * tracked exactly like local edits.
 */
using System;

namespace Cyritia.Main.Mobile.SyncData
{
    /// <summary>
    /// Links a shipment and its address to a consignment address. Changes are tracked per property
    /// for binary sync.
    /// </summary>
    public class ShipmentConsignmentAddress : SyncBase
    {
        /// <summary>
        /// These fields back the tracked properties below. Writing a field directly skips
        /// RegisterChange and SetDataChanged, so only a value set through its property counts as
        /// changed and reaches SerializeV2 as a change.
        /// </summary>
        protected int _CAR_DEL_Id;
        protected int _CAR_ADR_Id_Child;
        protected int _CAR_ADR_Id_Consignment;
        protected int _CAR_SHI_Id_Child;
        protected int _CAR_SHI_Id_Consignment_From;
        protected int _CAR_SHI_Id_Consignment_To;
        protected bool _CAR_ManuallyAssigned;
        protected bool _isShipmentSenderAddress;
        protected int _shipmentOrder;
        protected int _DEL_Id_Child;
        protected string _CAR_ExternalId;
        protected bool _CAR_Revoked;
        /// <summary>
        /// Only SerializeV2 uses this reference, and only when it is not null. DeserializeV2 has no
        /// case that sets it, so an incoming record never fills it.
        /// </summary>
        protected Address _addressConsignment;

        public override SyncBase.Tables Table
        {
            get { return SyncBase.Tables.ShipmentConsignmentAddress; }
        }

        #region Extended percperties

        /// <summary>
        /// Binary keys for this table. They must stay fixed, and each must match its case in
        /// DeserializeV2.
        /// </summary>
        public enum PropertyNumbers
        {
            /// <summary>
            /// Each number is the key that RegisterChange and SerializeV2Data receive and that
            /// DeserializeV2 switches on. Renumbering a member would make previously serialized
            /// data land in a different case when it is read back.
            /// </summary>
            CAR_DEL_Id = 1,
            CAR_ADR_Id_Child = 2,
            CAR_ADR_Id_Consignment = 3,
            CAR_SHI_Id_Consignment_From = 4,
            CAR_SHI_Id_Consignment_To = 5,
            CAR_ManuallyAssigned = 6,
            IsShipmentSenderAddress = 7,
            ShipmentOrder = 8,
            DEL_Id_Child = 9,
            CAR_ExternalId = 10,
            /// <summary>
            /// The numbers do not follow the field order: this child shipment id is declared beside
            /// the other child ids but carries 11. Moving it next to its group with a lower number
            /// would shift the keys of the members after it.
            /// </summary>
            CAR_SHI_Id_Child = 11,
            CAR_Revoked = 12
        }

        #endregion
        #region Native properties

        /// <summary>
        /// Reads and writes the base XXX_Id directly, with no equality check and no change
        /// registration, so setting the id never marks the record changed.
        /// </summary>
        public int CAR_Id
        {
            get { return XXX_Id; }
            set { XXX_Id = value; }
        }

        public int CAR_DEL_Id
        {
            get { return _CAR_DEL_Id; }
            // Only real changes are registered. The registration happens before the field is
            // overwritten so the change sees the new value.
            set
            {
                if (_CAR_DEL_Id != value)
                {
                    RegisterChange((int)PropertyNumbers.CAR_DEL_Id, value, "CAR_DEL_Id");
                    _CAR_DEL_Id = value;
                    SetDataChanged(true, "CAR_DEL_Id");
                }
            }
        }

        public int CAR_ADR_Id_Child
        {
            get { return _CAR_ADR_Id_Child; }
            set
            {
                if (_CAR_ADR_Id_Child != value)
                {
                    RegisterChange((int)PropertyNumbers.CAR_ADR_Id_Child, value, "CAR_ADR_Id_Child");
                    _CAR_ADR_Id_Child = value;
                    SetDataChanged(true, "CAR_ADR_Id_Child");
                }
            }
        }

        public int CAR_ADR_Id_Consignment
        {
            get { return _CAR_ADR_Id_Consignment; }
            set
            {
                if (_CAR_ADR_Id_Consignment != value)
                {
                    RegisterChange((int)PropertyNumbers.CAR_ADR_Id_Consignment, value, "CAR_ADR_Id_Consignment");
                    _CAR_ADR_Id_Consignment = value;
                    SetDataChanged(true, "CAR_ADR_Id_Consignment");
                }
            }
        }

        public int CAR_SHI_Id_Child
        {
            get { return _CAR_SHI_Id_Child; }
            set
            {
                if (_CAR_SHI_Id_Child != value)
                {
                    RegisterChange((int)PropertyNumbers.CAR_SHI_Id_Child, value, "CAR_SHI_Id_Child");
                    _CAR_SHI_Id_Child = value;
                    SetDataChanged(true, "CAR_SHI_Id_Child");
                }
            }
        }

        public int CAR_SHI_Id_Consignment_From
        {
            get { return _CAR_SHI_Id_Consignment_From; }
            set
            {
                if (_CAR_SHI_Id_Consignment_From != value)
                {
                    RegisterChange((int)PropertyNumbers.CAR_SHI_Id_Consignment_From, value, "CAR_SHI_Id_Consignment_From");
                    _CAR_SHI_Id_Consignment_From = value;
                    SetDataChanged(true, "CAR_SHI_Id_Consignment_From");
                }
            }
        }

        public int CAR_SHI_Id_Consignment_To
        {
            get { return _CAR_SHI_Id_Consignment_To; }
            set
            {
                if (_CAR_SHI_Id_Consignment_To != value)
                {
                    RegisterChange((int)PropertyNumbers.CAR_SHI_Id_Consignment_To, value, "CAR_SHI_Id_Consignment_To");
                    _CAR_SHI_Id_Consignment_To = value;
                    SetDataChanged(true, "CAR_SHI_Id_Consignment_To");
                }
            }
        }

        public bool CAR_ManuallyAssigned
        {
            get { return _CAR_ManuallyAssigned; }
            set
            {
                if (_CAR_ManuallyAssigned != value)
                {
                    RegisterChange((int)PropertyNumbers.CAR_ManuallyAssigned, value, "CAR_ManuallyAssigned");
                    _CAR_ManuallyAssigned = value;
                    SetDataChanged(true, "CAR_ManuallyAssigned");
                }
            }
        }

        public bool IsShipmentSenderAddress
        {
            get { return _isShipmentSenderAddress; }
            set
            {
                if (_isShipmentSenderAddress != value)
                {
                    RegisterChange((int)PropertyNumbers.IsShipmentSenderAddress, value, "IsShipmentSenderAddress");
                    _isShipmentSenderAddress = value;
                    SetDataChanged(true, "IsShipmentSenderAddress");
                }
            }
        }

        public int ShipmentOrder
        {
            get { return _shipmentOrder; }
            set
            {
                if (_shipmentOrder != value)
                {
                    RegisterChange((int)PropertyNumbers.ShipmentOrder, value, "ShipmentOrder");
                    _shipmentOrder = value;
                    SetDataChanged(true, "ShipmentOrder");
                }
            }
        }

        public int DEL_Id_Child
        {
            get { return _DEL_Id_Child; }
            set
            {
                if (_DEL_Id_Child != value)
                {
                    RegisterChange((int)PropertyNumbers.DEL_Id_Child, value, "DEL_Id_Child");
                    _DEL_Id_Child = value;
                    SetDataChanged(true, "DEL_Id_Child");
                }
            }
        }

        /// <summary>
        /// Strings compare by value here, but null and "" are different, so replacing a null
        /// external id with "" still registers a change and marks the data changed.
        /// </summary>
        public string CAR_ExternalId
        {
            get { return _CAR_ExternalId; }
            set
            {
                if (_CAR_ExternalId != value)
                {
                    RegisterChange((int)PropertyNumbers.CAR_ExternalId, value, "CAR_ExternalId");
                    _CAR_ExternalId = value;
                    SetDataChanged(true, "CAR_ExternalId");
                }
            }
        }

        public bool CAR_Revoked
        {
            get { return _CAR_Revoked; }
            set
            {
                if (_CAR_Revoked != value)
                {
                    RegisterChange((int)PropertyNumbers.CAR_Revoked, value, "CAR_Revoked");
                    _CAR_Revoked = value;
                    SetDataChanged(true, "CAR_Revoked");
                }
            }
        }

        /// <summary>
        /// This is a plain field with no change tracking. Assigning an address registers nothing
        /// for this record.
        /// </summary>
        public Address AddressConsignment
        {
            get { return _addressConsignment; }
            set { _addressConsignment = value; }
        }

        #endregion


        /// <summary>
        /// The same rollback pattern as other tables: if nothing beyond the header is written, the
        /// block is removed from the stream.
        /// </summary>
        public void SerializeV2(BinarySerializer bs, SyncBase.SerializeMethod method, bool includeAll, SyncBase.DeviceInformation os)
        {
            // When this record reports no changes, the method returns before it reaches the nested
            // address, so the address's own changes are not written through this record in that
            // call.
            if (HasChanges(method, includeAll) == false)
                return;

            // Both values are captured before the header is written, so the rollback can remove
            // the header as well. For example, if startPos is 120 and only the header and end
            // marker get written, DataItemsSerialized is unchanged and the position goes back to
            // 120, as if the block had never been started.
            long startPos = bs.Position;
            long itemsSerializedBefore = bs.DataItemsSerialized;
            SerializeV2StartTable(bs);
            SerializeV2BasicTableData(bs, includeAll);

            // The default passed with each value is what a field counts as when unset: 0 for ids
            // and order, false for flags, "" for the external id.
            SerializeV2Data(bs, (int)PropertyNumbers.CAR_DEL_Id, CAR_DEL_Id, 0, includeAll);
            SerializeV2Data(bs, (int)PropertyNumbers.CAR_ADR_Id_Child, CAR_ADR_Id_Child, 0, includeAll);
            SerializeV2Data(bs, (int)PropertyNumbers.CAR_ADR_Id_Consignment, CAR_ADR_Id_Consignment, 0, includeAll);
            SerializeV2Data(bs, (int)PropertyNumbers.CAR_SHI_Id_Child, CAR_SHI_Id_Child, 0, includeAll);
            SerializeV2Data(bs, (int)PropertyNumbers.CAR_SHI_Id_Consignment_From, CAR_SHI_Id_Consignment_From, 0, includeAll);
            SerializeV2Data(bs, (int)PropertyNumbers.CAR_SHI_Id_Consignment_To, CAR_SHI_Id_Consignment_To, 0, includeAll);
            SerializeV2Data(bs, (int)PropertyNumbers.CAR_ManuallyAssigned, CAR_ManuallyAssigned, false, includeAll);
            SerializeV2Data(bs, (int)PropertyNumbers.IsShipmentSenderAddress, IsShipmentSenderAddress, false, includeAll);
            SerializeV2Data(bs, (int)PropertyNumbers.ShipmentOrder, ShipmentOrder, 0, includeAll);
            SerializeV2Data(bs, (int)PropertyNumbers.DEL_Id_Child, DEL_Id_Child, 0, includeAll);
            SerializeV2Data(bs, (int)PropertyNumbers.CAR_ExternalId, CAR_ExternalId, "", includeAll);
            SerializeV2Data(bs, (int)PropertyNumbers.CAR_Revoked, CAR_Revoked, false, includeAll);
            // The consignment address is written inside this record's table block, before the base
            // changes. Any items it writes count toward the check below, so they keep this block
            // in the stream.
            if (this._addressConsignment != null)
            {
                // The address receives the same method, includeAll flag and device information, so
                // it applies the same rules when it picks which of its own properties to write.
                _addressConsignment.SerializeV2(bs, method, includeAll, os);
            }
            // Base-class changes follow the nested address and come before the end marker, so they
            // are also inside this record's block.
            base.SerializeChanges(bs, method, os);
            SerializeV2EndTable(bs);

            // The item count compared here includes anything the nested address wrote.
            if (bs.DataItemsSerialized == itemsSerializedBefore)
                bs.Position = startPos;
            // Only FileDiff sets the saved-to-file flag.
            if (method == SerializeMethod.FileDiff)
                SerializedToFile = true;
        }

        /// <summary>
        /// Values come in through the setters, so applying incoming data registers changes just as
        /// local edits do. Unknown property numbers are skipped. A payload of the wrong type throws
        /// on the cast.
        /// </summary>
        protected override void DeserializeV2(int propertyNumber, object data, DeviceInformation os)
        {
            // An int that matches no enum member still converts to the enum without error. It
            // matches no case, so nothing is changed.
            switch ((PropertyNumbers)propertyNumber)
            {
                case PropertyNumbers.CAR_DEL_Id:
                    CAR_DEL_Id = (int)data;
                    break;
                case PropertyNumbers.CAR_ADR_Id_Child:
                    CAR_ADR_Id_Child = (int)data;
                    break;
                case PropertyNumbers.CAR_ADR_Id_Consignment:
                    CAR_ADR_Id_Consignment = (int)data;
                    break;
                case PropertyNumbers.CAR_SHI_Id_Child:
                    CAR_SHI_Id_Child = (int)data;
                    break;
                case PropertyNumbers.CAR_SHI_Id_Consignment_From:
                    CAR_SHI_Id_Consignment_From = (int)data;
                    break;
                case PropertyNumbers.CAR_SHI_Id_Consignment_To:
                    CAR_SHI_Id_Consignment_To = (int)data;
                    break;
                case PropertyNumbers.CAR_ManuallyAssigned:
                    CAR_ManuallyAssigned = (bool)data;
                    break;
                case PropertyNumbers.IsShipmentSenderAddress:
                    IsShipmentSenderAddress = (bool)data;
                    break;
                case PropertyNumbers.ShipmentOrder:
                    ShipmentOrder = (int)data;
                    break;
                case PropertyNumbers.DEL_Id_Child:
                    DEL_Id_Child = (int)data;
                    break;
                case PropertyNumbers.CAR_ExternalId:
                    // A null payload passes this cast and sets the external id to null, which
                    // counts as a change if the current value is "".
                    CAR_ExternalId = (string)data;
                    break;
                case PropertyNumbers.CAR_Revoked:
                    CAR_Revoked = (bool)data;
                    break;
            }
        }

        /// <summary>
        /// This record holds no time values, so there is nothing to shift.
        /// </summary>
        public override void AdjustTimes(Int64 ticks)
        {
        }
    }
}
