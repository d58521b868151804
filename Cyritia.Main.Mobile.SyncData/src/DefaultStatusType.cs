/*
 * Defines a sync record of nineteen properties, mostly boolean flags plus code, name, description,
 * external id and an integer order. Each property setter records a change under its property
 * number and raises a data-changed notice, but only when the value really changes. SerializeV2
 * writes the record into a BinarySerializer only when HasChanges allows it. It rewinds the stream
 * if no data item was written. DeserializeV2 maps each received property number back onto the
 * matching setter, so incoming values go through the same change tracking as local edits.
 */
#pragma warning disable CS0162

namespace Cyritia.Main.Mobile.SyncData
{
    public class DefaultStatusType : SyncBase
    {
        /// <summary>V2 serialization property numbers (enum with fixed underlying numbers).</summary>
        public enum PropertyNumbers
        {
            /// <summary>
            /// These numbers tag each value in the V2 binary stream, and the setters pass the same
            /// numbers as literals to RegisterChange, so changing one here means changing its
            /// setter literal too.
            /// </summary>
            DST_Arrived = 1,
            DST_Accepted = 2,
            DST_Rejected = 3,
            DST_Pickup = 4,
            DST_Delivery = 5,
            DST_Completed = 6,
            DST_NewOrder = 7,
            DST_UserOption = 8,
            DST_MessageRequired = 9,
            DST_Changes = 10,
            DST_ChangesCustomerAgrees = 11,
            DST_Pod = 12,
            DST_Code = 13,
            DST_Name = 14,
            DST_Descr = 15,
            DST_ExternalId = 16,
            DST_Order = 17,
            DST_QueryEnabled = 18,
            /// <summary>
            /// This member keeps the DLC prefix but shares the table and numbering with the DST
            /// members, taking the next free number.
            /// </summary>
            DLC_CascadePickup = 19,
        }

        /// <summary>
        /// The backing fields are protected, so a subclass that writes them directly skips
        /// RegisterChange and SetDataChanged.
        /// </summary>
        protected bool _DST_Arrived;
        protected bool _DST_Accepted;
        protected bool _DST_Rejected;
        protected bool _DST_Pickup;
        protected bool _DST_Delivery;
        protected bool _DST_Completed;
        protected bool _DST_NewOrder;
        protected bool _DST_UserOption;
        protected bool _DST_MessageRequired;
        protected bool _DST_Changes;
        protected bool _DST_ChangesCustomerAgrees;
        protected bool _DST_Pod;
        /// <summary>
        /// This is the only boolean that starts as true, which matches the default value of true
        /// that SerializeV2 passes for it.
        /// </summary>
        protected bool _DST_QueryEnabled = true;
        protected bool _DLC_CascadePickup;
        /// <summary>
        /// Strings start as "" rather than null, so a new record compares equal to the "" defaults
        /// that SerializeV2 passes.
        /// </summary>
        protected string _DST_Code = "";
        protected string _DST_Name = "";
        protected string _DST_Descr = "";
        protected string _DST_ExternalId = "";
        protected int _DST_Order;

        public override Tables Table { get { return Tables.DefaultStatusType; } }

        /// <summary>
        /// DST_Id maps straight onto the shared XXX_Id and, unlike the other properties, registers
        /// no change.
        /// </summary>
        public int DST_Id
        {
            get { return XXX_Id; }
            set { XXX_Id = value; }
        }

        public bool DST_Arrived
        {
            get { return _DST_Arrived; }
            // Every setter follows this order: compare, call RegisterChange with the new value
            // while the old one is still in the field, then store the value, then call
            // SetDataChanged; assigning the current value does nothing.
            set { if (_DST_Arrived != value) { RegisterChange(1, value, "DST_Arrived"); _DST_Arrived = value; SetDataChanged(true, "DST_Arrived"); } }
        }

        public bool DST_Accepted
        {
            get { return _DST_Accepted; }
            set { if (_DST_Accepted != value) { RegisterChange(2, value, "DST_Accepted"); _DST_Accepted = value; SetDataChanged(true, "DST_Accepted"); } }
        }

        public bool DST_Rejected
        {
            get { return _DST_Rejected; }
            set { if (_DST_Rejected != value) { RegisterChange(3, value, "DST_Rejected"); _DST_Rejected = value; SetDataChanged(true, "DST_Rejected"); } }
        }

        public bool DST_Pickup
        {
            get { return _DST_Pickup; }
            set { if (_DST_Pickup != value) { RegisterChange(4, value, "DST_Pickup"); _DST_Pickup = value; SetDataChanged(true, "DST_Pickup"); } }
        }

        public bool DST_Delivery
        {
            get { return _DST_Delivery; }
            set { if (_DST_Delivery != value) { RegisterChange(5, value, "DST_Delivery"); _DST_Delivery = value; SetDataChanged(true, "DST_Delivery"); } }
        }

        public bool DST_Completed
        {
            get { return _DST_Completed; }
            set { if (_DST_Completed != value) { RegisterChange(6, value, "DST_Completed"); _DST_Completed = value; SetDataChanged(true, "DST_Completed"); } }
        }

        public bool DST_NewOrder
        {
            get { return _DST_NewOrder; }
            set { if (_DST_NewOrder != value) { RegisterChange(7, value, "DST_NewOrder"); _DST_NewOrder = value; SetDataChanged(true, "DST_NewOrder"); } }
        }

        public bool DST_UserOption
        {
            get { return _DST_UserOption; }
            set { if (_DST_UserOption != value) { RegisterChange(8, value, "DST_UserOption"); _DST_UserOption = value; SetDataChanged(true, "DST_UserOption"); } }
        }

        public bool DST_MessageRequired
        {
            get { return _DST_MessageRequired; }
            set { if (_DST_MessageRequired != value) { RegisterChange(9, value, "DST_MessageRequired"); _DST_MessageRequired = value; SetDataChanged(true, "DST_MessageRequired"); } }
        }

        public bool DST_Changes
        {
            get { return _DST_Changes; }
            set { if (_DST_Changes != value) { RegisterChange(10, value, "DST_Changes"); _DST_Changes = value; SetDataChanged(true, "DST_Changes"); } }
        }

        public bool DST_ChangesCustomerAgrees
        {
            get { return _DST_ChangesCustomerAgrees; }
            set { if (_DST_ChangesCustomerAgrees != value) { RegisterChange(11, value, "DST_ChangesCustomerAgrees"); _DST_ChangesCustomerAgrees = value; SetDataChanged(true, "DST_ChangesCustomerAgrees"); } }
        }

        public bool DST_Pod
        {
            get { return _DST_Pod; }
            set { if (_DST_Pod != value) { RegisterChange(12, value, "DST_Pod"); _DST_Pod = value; SetDataChanged(true, "DST_Pod"); } }
        }

        public bool DST_QueryEnabled
        {
            get { return _DST_QueryEnabled; }
            // QueryEnabled uses number 18 even though it sits among the booleans; the numbers
            // follow the enum, not the order of declaration.
            set { if (_DST_QueryEnabled != value) { RegisterChange(18, value, "DST_QueryEnabled"); _DST_QueryEnabled = value; SetDataChanged(true, "DST_QueryEnabled"); } }
        }

        public bool DLC_CascadePickup
        {
            get { return _DLC_CascadePickup; }
            set { if (_DLC_CascadePickup != value) { RegisterChange(19, value, "DLC_CascadePickup"); _DLC_CascadePickup = value; SetDataChanged(true, "DLC_CascadePickup"); } }
        }

        public string DST_Code
        {
            get { return _DST_Code; }
            // String != compares by value, so assigning an equal string registers no change;
            // assigning null differs from "" and is stored and registered.
            set { if (_DST_Code != value) { RegisterChange(13, value, "DST_Code"); _DST_Code = value; SetDataChanged(true, "DST_Code"); } }
        }

        public string DST_Name
        {
            get { return _DST_Name; }
            set { if (_DST_Name != value) { RegisterChange(14, value, "DST_Name"); _DST_Name = value; SetDataChanged(true, "DST_Name"); } }
        }

        public string DST_Descr
        {
            get { return _DST_Descr; }
            set { if (_DST_Descr != value) { RegisterChange(15, value, "DST_Descr"); _DST_Descr = value; SetDataChanged(true, "DST_Descr"); } }
        }

        public string DST_ExternalId
        {
            get { return _DST_ExternalId; }
            set { if (_DST_ExternalId != value) { RegisterChange(16, value, "DST_ExternalId"); _DST_ExternalId = value; SetDataChanged(true, "DST_ExternalId"); } }
        }

        public int DST_Order
        {
            get { return _DST_Order; }
            // For example, setting DST_Order from 0 to 5 calls RegisterChange(17, 5, "DST_Order"),
            // stores 5 and flags the change; setting 5 again is ignored.
            set { if (_DST_Order != value) { RegisterChange(17, value, "DST_Order"); _DST_Order = value; SetDataChanged(true, "DST_Order"); } }
        }

        public void SerializeV2(BinarySerializer bs, SerializeMethod method, bool includeAll, DeviceInformation os)
        {
            // Nothing at all is written unless HasChanges reports changes for this method or
            // includeAll asks for everything.
            if (HasChanges(method, includeAll))
            {
                // Position and item count are saved so the table can be rolled back if it turns
                // out to carry no data items.
                long PositionBeforeSerialization = bs.Position;
                long CountBeforeSerialization = bs.DataItemsSerialized;

                SerializeV2StartTable(bs);
                SerializeV2BasicTableData(bs, includeAll);
                // Each value is passed with its default (false, "" or 0) and the includeAll flag,
                // which SerializeV2Data receives for deciding whether to emit it.
                SerializeV2Data(bs, (int)PropertyNumbers.DST_Arrived, DST_Arrived, false, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.DST_Accepted, DST_Accepted, false, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.DST_Rejected, DST_Rejected, false, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.DST_Pickup, DST_Pickup, false, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.DST_Delivery, DST_Delivery, false, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.DST_Completed, DST_Completed, false, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.DST_NewOrder, DST_NewOrder, false, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.DST_UserOption, DST_UserOption, false, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.DST_MessageRequired, DST_MessageRequired, false, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.DST_Changes, DST_Changes, false, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.DST_ChangesCustomerAgrees, DST_ChangesCustomerAgrees, false, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.DST_Pod, DST_Pod, false, includeAll);
                // DST_QueryEnabled passes true as its fourth argument, unlike the other
                // booleans, which pass false; that argument is the value each is compared against.
                SerializeV2Data(bs, (int)PropertyNumbers.DST_QueryEnabled, DST_QueryEnabled, true, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.DLC_CascadePickup, DLC_CascadePickup, false, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.DST_Code, DST_Code, "", includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.DST_Name, DST_Name, "", includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.DST_Descr, DST_Descr, "", includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.DST_ExternalId, DST_ExternalId, "", includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.DST_Order, DST_Order, 0, includeAll);
                // Recorded changes are written after the property values and before the table is
                // closed.
                SerializeChanges(bs, method, os);
                SerializeV2EndTable(bs);

                // If the item count did not move, the position goes back to where it was before
                // SerializeV2StartTable, so an empty table leaves the position where it started.
                if (bs.DataItemsSerialized == CountBeforeSerialization)
                {
                    bs.Position = PositionBeforeSerialization;
                }

                // Only FileDiff marks the record as written to file; other methods leave
                // SerializedToFile as it was.
                if (method == SerializeMethod.FileDiff)
                {
                    SerializedToFile = true;
                }
            }
        }

        protected override void DeserializeV2(int propertyNumber, object data, DeviceInformation os)
        {
            // The int is cast to PropertyNumbers, so any number with no case falls to default and
            // is ignored.
            switch ((PropertyNumbers)propertyNumber)
            {
                case PropertyNumbers.DST_Arrived:
                    // The value is assigned through the property, not the field, so a differing
                    // incoming value is registered as a change and flagged; a payload of another
                    // type makes the unboxing cast throw.
                    DST_Arrived = (bool)data;
                    break;
                case PropertyNumbers.DST_Accepted:
                    DST_Accepted = (bool)data;
                    break;
                case PropertyNumbers.DST_Rejected:
                    DST_Rejected = (bool)data;
                    break;
                case PropertyNumbers.DST_Pickup:
                    DST_Pickup = (bool)data;
                    break;
                case PropertyNumbers.DST_Delivery:
                    DST_Delivery = (bool)data;
                    break;
                case PropertyNumbers.DST_Completed:
                    DST_Completed = (bool)data;
                    break;
                case PropertyNumbers.DST_NewOrder:
                    DST_NewOrder = (bool)data;
                    break;
                case PropertyNumbers.DST_UserOption:
                    DST_UserOption = (bool)data;
                    break;
                case PropertyNumbers.DST_MessageRequired:
                    DST_MessageRequired = (bool)data;
                    break;
                case PropertyNumbers.DST_Changes:
                    DST_Changes = (bool)data;
                    break;
                case PropertyNumbers.DST_ChangesCustomerAgrees:
                    DST_ChangesCustomerAgrees = (bool)data;
                    break;
                case PropertyNumbers.DST_Pod:
                    DST_Pod = (bool)data;
                    break;
                case PropertyNumbers.DST_QueryEnabled:
                    DST_QueryEnabled = (bool)data;
                    break;
                case PropertyNumbers.DLC_CascadePickup:
                    DLC_CascadePickup = (bool)data;
                    break;
                case PropertyNumbers.DST_Code:
                    DST_Code = (string)data;
                    break;
                case PropertyNumbers.DST_Name:
                    DST_Name = (string)data;
                    break;
                case PropertyNumbers.DST_Descr:
                    DST_Descr = (string)data;
                    break;
                case PropertyNumbers.DST_ExternalId:
                    DST_ExternalId = (string)data;
                    break;
                case PropertyNumbers.DST_Order:
                    DST_Order = (int)data;
                    break;
                default:
                    // unknown property number – skip
                    break;
            }
        }

        /// <summary>
        /// The record holds no DateTime values, so there is nothing to shift and the method is left
        /// empty.
        /// </summary>
        public override void AdjustTimes(long ticks)
        {
        }
    }
}
