/*
 * Holds one question attached to a shipment, together with its list of answers, as a syncable
 * record. Each setter reports a real change under the property's number, and the V2 binary
 * routines write and read those same numbers. SerializeV2 opens a table and nests every answer's
 * table inside it before this record's own fields, then rewinds the stream if nothing was written.
 * On reading, DeserializeV2GetOrCreateChildObject finds or builds an answer by key, and
 * DeserializeV2AddChildObject attaches only new ones, with TableData.Exists carrying that state
 * between the two calls.
 */
using System;
using System.Collections.Generic;

namespace Cyritia.Main.Mobile.SyncData
{
    public class ShipmentQuery : SyncBase, IShipmentParent
    {
        /// <summary>
        /// Setters pass these same numbers as literals to RegisterChange, so renumbering a member
        /// means changing its setter too.
        /// </summary>
        public enum PropertyNumbers
        {
            SHQ_SHI_Id=1,
            SHQ_Question=2,
            SHQ_IsBoolean=3,
            SHQ_AskOnPickup=4,
            SHQ_AskOnDelivery=5,
            SHQ_ExternalId=6,
            SHQ_Changed=7
        }

        protected int _SHQ_SHI_Id;
        protected string _SHQ_Question = "";
        protected int _SHQ_IsBoolean;
        protected bool _SHQ_AskOnPickup;
        protected bool _SHQ_AskOnDelivery;
        protected string _SHQ_ExternalId = "";
        protected DateTime _SHQ_Changed;
        protected ObjectListWithParent<ShipmentAnswer, ShipmentQuery> _shipmentAnswer;

        public override Tables Table { get { return Tables.ShipmentQuery; } }

        /// <summary>
        /// The answer list is created with this query as parent, so a new query iterates an empty
        /// list rather than null.
        /// </summary>
        public ShipmentQuery(): base()
        {_shipmentAnswer = new ObjectListWithParent<ShipmentAnswer, ShipmentQuery>(this);
        }

        public Shipment Shipment { get; set; }

        public int SHQ_Id { get { return XXX_Id; } set { XXX_Id = value; } }
        public int SHQ_SHI_Id { get { return _SHQ_SHI_Id; }
            // Setters do nothing for an equal value; otherwise RegisterChange runs while the field
            // still holds the old value, then the field is written and SetDataChanged raised, and
            // every numbered property below repeats this.
            set { if (_SHQ_SHI_Id != value) { RegisterChange(1, value, "SHQ_SHI_Id"); _SHQ_SHI_Id = value; SetDataChanged(true, "SHQ_SHI_Id"); } } }
        public string SHQ_Question { get { return _SHQ_Question; }
            set { if (_SHQ_Question != value) { RegisterChange(2, value, "SHQ_Question"); _SHQ_Question = value; SetDataChanged(true, "SHQ_Question"); } } }
        public int SHQ_IsBoolean { get { return _SHQ_IsBoolean; }
            set { if (_SHQ_IsBoolean != value) { RegisterChange(3, value, "SHQ_IsBoolean"); _SHQ_IsBoolean = value; SetDataChanged(true, "SHQ_IsBoolean"); } } }
        public bool SHQ_AskOnPickup { get { return _SHQ_AskOnPickup; }
            set { if (_SHQ_AskOnPickup != value) { RegisterChange(4, value, "SHQ_AskOnPickup"); _SHQ_AskOnPickup = value; SetDataChanged(true, "SHQ_AskOnPickup"); } } }
        public bool SHQ_AskOnDelivery { get { return _SHQ_AskOnDelivery; }
            set { if (_SHQ_AskOnDelivery != value) { RegisterChange(5, value, "SHQ_AskOnDelivery"); _SHQ_AskOnDelivery = value; SetDataChanged(true, "SHQ_AskOnDelivery"); } } }
        public string SHQ_ExternalId { get { return _SHQ_ExternalId; }
            set { if (_SHQ_ExternalId != value) { RegisterChange(6, value, "SHQ_ExternalId"); _SHQ_ExternalId = value; SetDataChanged(true, "SHQ_ExternalId"); } } }
        public DateTime SHQ_Changed { get { return _SHQ_Changed; }
            set { if (_SHQ_Changed != value) { RegisterChange(7, value, "SHQ_Changed"); _SHQ_Changed = value; SetDataChanged(true, "SHQ_Changed"); } } }

        public ObjectListWithParent<ShipmentAnswer, ShipmentQuery> ShipmentAnswer { get { return _shipmentAnswer; } set { _shipmentAnswer = value; } }

        public void SerializeV2(BinarySerializer bs, SerializeMethod method, bool includeAll, DeviceInformation os)
        {
            // The position and item count are saved so an empty table can be dropped; answers
            // count as items, so a query whose only changes are in its answers is kept.
            long pos = bs.Position, data = bs.DataItemsSerialized;
            SerializeV2StartTable(bs);
            SerializeV2BasicTableData(bs, includeAll);
            foreach (var i in ShipmentAnswer) { i.SerializeV2(bs, method, includeAll, os); }

            if (HasChanges(method, includeAll))
            {
                // Each value goes with its default (0, empty string, false), while SHQ_Changed
                // uses the overload that takes the device information instead.
                SerializeV2Data(bs, (int)PropertyNumbers.SHQ_SHI_Id, SHQ_SHI_Id, 0, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.SHQ_Question, SHQ_Question, "", includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.SHQ_IsBoolean, SHQ_IsBoolean, 0, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.SHQ_AskOnPickup, SHQ_AskOnPickup, false, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.SHQ_AskOnDelivery, SHQ_AskOnDelivery, false, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.SHQ_ExternalId, SHQ_ExternalId, "", includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.SHQ_Changed, SHQ_Changed, includeAll, os);
                if (method == SerializeMethod.FileDiff) SerializedToFile = true;
            }
            
            SerializeChanges(bs, method, os);
            SerializeV2EndTable(bs);
            
            // If the count is, say, 40 before and still 40 here, rewinding the position discards
            // the empty table's bytes.
            if (bs.DataItemsSerialized == data) bs.Position = pos;
            if (method == SerializeMethod.FileDiff) SerializedToFile = true;
        }

        protected override void DeserializeV2(int propertyNumber, object data, DeviceInformation os)
        {
            // Values arrive boxed and are cast straight to the property type, so a mismatched type
            // throws; going through the setters registers each value as a change, and unknown
            // numbers are ignored.
            switch ((PropertyNumbers)propertyNumber)
            {
                case PropertyNumbers.SHQ_SHI_Id: SHQ_SHI_Id = (int)data; break;
                case PropertyNumbers.SHQ_Question: SHQ_Question = (string)data; break;
                case PropertyNumbers.SHQ_IsBoolean: SHQ_IsBoolean = (int)data; break;
                case PropertyNumbers.SHQ_AskOnPickup: SHQ_AskOnPickup = (bool)data; break;
                case PropertyNumbers.SHQ_AskOnDelivery: SHQ_AskOnDelivery = (bool)data; break;
                case PropertyNumbers.SHQ_ExternalId: SHQ_ExternalId = (string)data; break;
                case PropertyNumbers.SHQ_Changed: SHQ_Changed = NewDateIfNull(data); break;
                default: break;
            }
        }

        public override void ClearChanges(TypeOfClearChanges type, bool recursive)
        {
            base.ClearChanges(type, recursive);
            if (recursive) foreach (var i in ShipmentAnswer) { i.ClearChanges(type, recursive); }
            
        }

        public override List<DataChange> GetChanges(TypeOfChanges type, bool recursive)
        {
            var changes = new List<DataChange>();
            changes.AddRange(base.GetChanges(type, recursive));
            // Answer changes are appended after the query's own, so the list runs parent first.
            if (recursive) foreach (var i in ShipmentAnswer) { changes.AddRange(i.GetChanges(type, recursive)); }
            
            return changes;
        }

        protected override bool DeserializeV2AddChildObject(TableData tableData, SyncBase syncObject, SerializeMethod method, List<SyncBase> changes)
        {
            // An existing child is already in the list, so true is returned without adding it
            // again; a new ShipmentAnswer is added and marked existing, and any other type is
            // ignored, both returning false.
            if (tableData.Exists) return true;
            if (syncObject is ShipmentAnswer)
            {
                var childObject = syncObject as ShipmentAnswer;
                ShipmentAnswer.Add(childObject);
                tableData.Exists = true;
            }
            return false;
        }

        protected override SyncBase DeserializeV2GetOrCreateChildObject(TableData tableData, int ACD_OFF_Id, int ACD_Id)
        {
            if (tableData.Table == Tables.ShipmentAnswer)
            {
                // A new answer gets its identity from the key but is not added here;
                // DeserializeV2AddChildObject adds it once it sees Exists false. Tables other than
                // ShipmentAnswer yield null.
                if (ShipmentAnswer.Contains(tableData.Key)) { tableData.Exists = true; return ShipmentAnswer[tableData.Key]; }
                tableData.Exists = false;
                var childObject = ObjectCreator.InjectedObjectOrDefault.CreateShipmentAnswer();
                childObject.SetIdentityFromKey(tableData.Key);
                return childObject;
            }
            return null;
        }

        public override void AdjustTimes(long ticks)
        {
            // The flag limits the shift to one per object: ticks of 36,000,000,000 (one hour) move
            // 08:00 to 09:00, and a second call leaves it there. The setter registers the new
            // time, and AddTicks throws if the result leaves the DateTime range.
            if (AdjustedTimes) return;
            
            SHQ_Changed = SHQ_Changed.AddTicks(ticks);
            
            AdjustedTimes = true;
        }

    }
}
