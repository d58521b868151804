/*
 * Holds one question record as a sync record: the question text, an active flag, an answer-type
 * flag and four flags for the pickup and delivery points where it applies. Each setter skips an
 * assignment equal to the current value. Otherwise it calls RegisterChange with the property's
 * number before storing the field, then calls SetDataChanged. SerializeV2 writes the seven
 * properties by number with defaults matching the field initial values, and DeserializeV2 routes
 * values by the same numbers back through the setters. There is no time field, so AdjustTimes does
 * nothing.
 */
namespace Cyritia.Main.Mobile.SyncData
{
    public class Query : SyncBase
    {
        /// <summary>
        /// These numbers are matched in DeserializeV2 and passed to SerializeV2Data and
        /// RegisterChange. Number 2 has no member, so a received 2 matches no case and is dropped.
        /// </summary>
        public enum PropertyNumbers
        {
            QUE_Question = 1,
            QUE_Active = 3,
            QUE_BooleanAnswer = 4,
            QUE_AskOnOrderPickup = 5,
            QUE_AskOnOrderDelivery = 6,
            QUE_AskOnShipmentPickup = 7,
            QUE_AskOnShipmentDelivery = 8,
        }

        /// <summary>
        /// These initial values ("", true, true and false for the rest) are the same defaults
        /// passed in SerializeV2. A freshly created Query therefore holds its default values.
        /// </summary>
        protected string _QUE_Question = "";
        protected bool _QUE_Active = true;
        protected bool _QUE_BooleanAnswer = true;
        protected bool _QUE_AskOnOrderPickup;
        protected bool _QUE_AskOnOrderDelivery;
        protected bool _QUE_AskOnShipmentPickup;
        protected bool _QUE_AskOnShipmentDelivery;


        public override Tables Table { get { return Tables.Query; } }
        public int QUE_Id { get { return XXX_Id; } set { XXX_Id = value; } }
        public string QUE_Question
        {
            get { return _QUE_Question; }
            // String != compares contents, so assigning an equal string from another instance
            // registers no change.
            set
            {
                if (_QUE_Question != value)
                {
                    RegisterChange((int)PropertyNumbers.QUE_Question, value, "QUE_Question");
                    _QUE_Question = value;
                    SetDataChanged(true, "QUE_Question");
                }
            }
        }
        public bool QUE_Active
        {
            get { return _QUE_Active; }
            set
            {
                if (_QUE_Active != value)
                {
                    RegisterChange((int)PropertyNumbers.QUE_Active, value, "QUE_Active");
                    _QUE_Active = value;
                    SetDataChanged(true, "QUE_Active");
                }
            }
        }
        public bool QUE_BooleanAnswer
        {
            get { return _QUE_BooleanAnswer; }
            set
            {
                if (_QUE_BooleanAnswer != value)
                {
                    RegisterChange((int)PropertyNumbers.QUE_BooleanAnswer, value, "QUE_BooleanAnswer");
                    _QUE_BooleanAnswer = value;
                    SetDataChanged(true, "QUE_BooleanAnswer");
                }
            }
        }
        public bool QUE_AskOnOrderPickup
        {
            get { return _QUE_AskOnOrderPickup; }
            set
            {
                if (_QUE_AskOnOrderPickup != value)
                {
                    RegisterChange((int)PropertyNumbers.QUE_AskOnOrderPickup, value, "QUE_AskOnOrderPickup");
                    _QUE_AskOnOrderPickup = value;
                    SetDataChanged(true, "QUE_AskOnOrderPickup");
                }
            }
        }
        public bool QUE_AskOnOrderDelivery
        {
            get { return _QUE_AskOnOrderDelivery; }
            set
            {
                if (_QUE_AskOnOrderDelivery != value)
                {
                    RegisterChange((int)PropertyNumbers.QUE_AskOnOrderDelivery, value, "QUE_AskOnOrderDelivery");
                    _QUE_AskOnOrderDelivery = value;
                    SetDataChanged(true, "QUE_AskOnOrderDelivery");
                }
            }
        }
        public bool QUE_AskOnShipmentPickup
        {
            get { return _QUE_AskOnShipmentPickup; }
            set
            {
                if (_QUE_AskOnShipmentPickup != value)
                {
                    RegisterChange((int)PropertyNumbers.QUE_AskOnShipmentPickup, value, "QUE_AskOnShipmentPickup");
                    _QUE_AskOnShipmentPickup = value;
                    SetDataChanged(true, "QUE_AskOnShipmentPickup");
                }
            }
        }
        public bool QUE_AskOnShipmentDelivery
        {
            get { return _QUE_AskOnShipmentDelivery; }
            set
            {
                if (_QUE_AskOnShipmentDelivery != value)
                {
                    RegisterChange((int)PropertyNumbers.QUE_AskOnShipmentDelivery, value, "QUE_AskOnShipmentDelivery");
                    _QUE_AskOnShipmentDelivery = value;
                    SetDataChanged(true, "QUE_AskOnShipmentDelivery");
                }
            }
        }

        /// <summary>
        /// Writes nothing unless HasChanges approves. Otherwise the record is framed by
        /// SerializeV2StartTable and SerializeV2EndTable around the basic table data, the seven
        /// properties and SerializeChanges.
        /// </summary>
        public void SerializeV2(BinarySerializer bs, SerializeMethod method, bool includeAll, DeviceInformation os)
        {
            if (HasChanges(method, includeAll))
            {
                // These values are captured before the start marker so an empty table can be
                // rolled back below.
                long StartPos = bs.Position;
                long StartCount = bs.DataItemsSerialized;
                SerializeV2StartTable(bs);
                SerializeV2BasicTableData(bs, includeAll);
                // Each value is paired with its default: "" for the question, true for QUE_Active
                // and QUE_BooleanAnswer, and false for the four ask flags.
                SerializeV2Data(bs, (int)PropertyNumbers.QUE_Question, QUE_Question, "", includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.QUE_Active, QUE_Active, true, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.QUE_BooleanAnswer, QUE_BooleanAnswer, true, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.QUE_AskOnOrderPickup, QUE_AskOnOrderPickup, false, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.QUE_AskOnOrderDelivery, QUE_AskOnOrderDelivery, false, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.QUE_AskOnShipmentPickup, QUE_AskOnShipmentPickup, false, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.QUE_AskOnShipmentDelivery, QUE_AskOnShipmentDelivery, false, includeAll);
                SerializeChanges(bs, method, os);
                SerializeV2EndTable(bs);
                // If no data item was added, the stream position returns to where the table began,
                // so the next write overwrites this table's markers. Example: a count of 12 before
                // and 12 after rewinds; 13 keeps the table.
                if (bs.DataItemsSerialized == StartCount)
                {
                    bs.Position = StartPos;
                }
                // Only a FileDiff pass sets SerializedToFile.
                if (method == SerializeMethod.FileDiff)
                {
                    SerializedToFile = true;
                }
            }
        }

        /// <summary>
        /// Incoming values go through the setters, so any that differ are registered and flagged. A
        /// (bool) cast throws if data is null or not a boxed bool.
        /// </summary>
        protected override void DeserializeV2(int propertyNumber, object data, DeviceInformation os)
        {
            switch ((PropertyNumbers)propertyNumber)
            {
                case PropertyNumbers.QUE_Question:
                    QUE_Question = (string)data;
                    break;
                case PropertyNumbers.QUE_Active:
                    QUE_Active = (bool)data;
                    break;
                case PropertyNumbers.QUE_BooleanAnswer:
                    QUE_BooleanAnswer = (bool)data;
                    break;
                case PropertyNumbers.QUE_AskOnOrderPickup:
                    QUE_AskOnOrderPickup = (bool)data;
                    break;
                case PropertyNumbers.QUE_AskOnOrderDelivery:
                    QUE_AskOnOrderDelivery = (bool)data;
                    break;
                case PropertyNumbers.QUE_AskOnShipmentPickup:
                    QUE_AskOnShipmentPickup = (bool)data;
                    break;
                case PropertyNumbers.QUE_AskOnShipmentDelivery:
                    QUE_AskOnShipmentDelivery = (bool)data;
                    break;
            }
        }
        /// <summary>
        /// The record has no time field, so there is nothing to shift.
        /// </summary>
        public override void AdjustTimes(long ticks) { }
    }
}
