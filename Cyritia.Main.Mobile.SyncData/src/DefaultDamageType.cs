/*
 * Holds one damage-type record that the sync layer reads and writes in two formats, a lettered
 * text object and a binary stream keyed by property number. The id lives in the base class's
 * XXX_Id, and every other value has a backing field plus a setter. When a setter receives a new
 * value, it first passes the change to RegisterChange, then stores it, then flags the record
 * through SetDataChanged. The text path covers only name, description, external id, order and
 * active. The binary path writes all twelve property numbers, and reading it goes back through the
 * setters so that incoming values are tracked like local edits.
 */
using System.Text;

namespace Cyritia.Main.Mobile.SyncData
{
    public class DefaultDamageType : SyncBase
    {
        public override Tables Table
        {
            get
            {
                return Tables.DefaultDamageType;
            }
        }

        /// <summary>
        /// Reads and writes the base-class XXX_Id directly, so unlike the other setters an id
        /// assignment registers no change and sets no changed flag; DeserializeV2 ignores incoming
        /// DAT_Id entries as well.
        /// </summary>
        public int DAT_Id
        {
            get { return XXX_Id; }
            set { XXX_Id = value; }
        }

        /// <summary>
        /// A new instance starts with empty strings, order 0 and Active true, and these match the
        /// defaults handed to SerializeV2Data. Deserialize instead resets Active to false, so a
        /// text payload without an "E" field leaves a record inactive.
        /// </summary>
        protected string _DAT_Name = "";
        protected string _DAT_Descr = "";
        protected string _DAT_ExternalId = "";
        protected int _DAT_Order;
        protected bool _DAT_Active = true;

        protected bool _DAT_Default;
        protected bool _DAT_ForceComment;
        protected bool _DAT_ForceEvent;
        protected bool _DAT_ForcePicture;
        /// <summary>
        /// Both availability flags default to true, matching the default passed for them in
        /// SerializeV2, while the other booleans default to false.
        /// </summary>
        protected bool _DAT_AvailableInMobileDevice = true;
        protected bool _DAT_AvailableInTerminalApp = true;

        public string DAT_Name
        {
            get { return _DAT_Name; }
            set
            {
                // The guard makes assigning an equal value a no-op, so no change is registered and
                // the record is not marked dirty; string != compares by value, so an equal but
                // separate string also counts as unchanged.
                if (_DAT_Name != value)
                {
                    // RegisterChange is called before the field is overwritten and SetDataChanged
                    // after, and every setter below follows this same order.
                    RegisterChange((int)DefaultDamageType.PropertyNumbers.DAT_Name, value, "DAT_Name");
                    _DAT_Name = value;
                    SetDataChanged(true, "DAT_Name");
                }
            }
        }

        public string DAT_Descr
        {
            get { return _DAT_Descr; }
            set
            {
                if (_DAT_Descr != value)
                {
                    RegisterChange((int)DefaultDamageType.PropertyNumbers.DAT_Descr, value, "DAT_Descr");
                    _DAT_Descr = value;
                    SetDataChanged(true, "DAT_Descr");
                }
            }
        }

        public string DAT_ExternalId
        {
            get { return _DAT_ExternalId; }
            set
            {
                if (_DAT_ExternalId != value)
                {
                    RegisterChange((int)DefaultDamageType.PropertyNumbers.DAT_ExternalId, value, "DAT_ExternalId");
                    _DAT_ExternalId = value;
                    SetDataChanged(true, "DAT_ExternalId");
                }
            }
        }

        public int DAT_Order
        {
            get { return _DAT_Order; }
            set
            {
                if (_DAT_Order != value)
                {
                    RegisterChange((int)DefaultDamageType.PropertyNumbers.DAT_Order, value, "DAT_Order");
                    _DAT_Order = value;
                    SetDataChanged(true, "DAT_Order");
                }
            }
        }

        public bool DAT_Active
        {
            get { return _DAT_Active; }
            set
            {
                if (_DAT_Active != value)
                {
                    RegisterChange((int)DefaultDamageType.PropertyNumbers.DAT_Active, value, "DAT_Active");
                    _DAT_Active = value;
                    SetDataChanged(true, "DAT_Active");
                }
            }
        }

        public bool DAT_Default
        {
            get { return _DAT_Default; }
            set
            {
                if (_DAT_Default != value)
                {
                    RegisterChange((int)DefaultDamageType.PropertyNumbers.DAT_Default, value, "DAT_Default");
                    _DAT_Default = value;
                    SetDataChanged(true, "DAT_Default");
                }
            }
        }

        public bool DAT_ForceComment
        {
            get { return _DAT_ForceComment; }
            set
            {
                if (_DAT_ForceComment != value)
                {
                    RegisterChange((int)DefaultDamageType.PropertyNumbers.DAT_ForceComment, value, "DAT_ForceComment");
                    _DAT_ForceComment = value;
                    SetDataChanged(true, "DAT_ForceComment");
                }
            }
        }

        public bool DAT_ForceEvent
        {
            get { return _DAT_ForceEvent; }
            set
            {
                if (_DAT_ForceEvent != value)
                {
                    RegisterChange((int)DefaultDamageType.PropertyNumbers.DAT_ForceEvent, value, "DAT_ForceEvent");
                    _DAT_ForceEvent = value;
                    SetDataChanged(true, "DAT_ForceEvent");
                }
            }
        }

        public bool DAT_ForcePicture
        {
            get { return _DAT_ForcePicture; }
            set
            {
                if (_DAT_ForcePicture != value)
                {
                    RegisterChange((int)DefaultDamageType.PropertyNumbers.DAT_ForcePicture, value, "DAT_ForcePicture");
                    _DAT_ForcePicture = value;
                    SetDataChanged(true, "DAT_ForcePicture");
                }
            }
        }

        public bool DAT_AvailableInMobileDevice
        {
            get { return _DAT_AvailableInMobileDevice; }
            set
            {
                if (_DAT_AvailableInMobileDevice != value)
                {
                    RegisterChange((int)DefaultDamageType.PropertyNumbers.DAT_AvailableInMobileDevice, value, "DAT_AvailableInMobileDevice");
                    _DAT_AvailableInMobileDevice = value;
                    SetDataChanged(true, "DAT_AvailableInMobileDevice");
                }
            }
        }

        public bool DAT_AvailableInTerminalApp
        {
            get { return _DAT_AvailableInTerminalApp; }
            set
            {
                if (_DAT_AvailableInTerminalApp != value)
                {
                    RegisterChange((int)DefaultDamageType.PropertyNumbers.DAT_AvailableInTerminalApp, value, "DAT_AvailableInTerminalApp");
                    _DAT_AvailableInTerminalApp = value;
                    SetDataChanged(true, "DAT_AvailableInTerminalApp");
                }
            }
        }

        /// <summary>
        /// Returns an empty string when the record is neither a response nor pending sync, unless
        /// writing a file. A ToServer call also returns empty if CheckForLastSerilizeTimeAndSetTime
        /// reports false. Only the five lettered fields are written, and the six boolean flags from
        /// DAT_Default onward are not part of this format.
        /// </summary>
        public string Serialize(SerializeMethod method)
        {
            if (!Response && !SyncRequired && method != SerializeMethod.File)
            {
                return "";
            }

            if (method == SerializeMethod.ToServer && !CheckForLastSerilizeTimeAndSetTime())
            {
                return "";
            }

            StringBuilder s = new StringBuilder();
            StartObject(s, "DAT");
            SerializeId(s);
            // With ContainsData false, a non-file call emits just the object wrapper and the id. A
            // File call always includes the fields.
            if (ContainsData || method == SerializeMethod.File)
            {
                AddField(s, "A", DAT_Name);
                AddField(s, "B", DAT_Descr);
                AddField(s, "C", DAT_ExternalId);
                AddField(s, "D", DAT_Order);
                AddField(s, "E", DAT_Active);
            }

            EndObject(s);

            return s.ToString();
        }

        /// <summary>
        /// Each call increments the total counter, and only calls where ContainsData holds
        /// increment the data counter, so the two counts can differ.
        /// </summary>
        public void Deserialize(ObjectData o, SerializeMethod method)
        {
            _totalDeserializeItemCount++;
            DeserializeId(o, method);
            if (ContainsData)
            {
                _deserializeItemCount++;
                // Fields are cleared before the payload is read so that a field missing from the
                // object ends up blank, 0 or false instead of keeping its earlier value. These
                // assignments write the backing fields directly, so nothing here registers a
                // change.
                _DAT_Name = "";
                _DAT_Descr = "";
                _DAT_ExternalId = "";
                _DAT_Order = 0;
                _DAT_Active = false;
                foreach (FieldData f in o.Fields)
                {
                    // Unknown codes are skipped. If a code repeats, the later value wins because
                    // each match simply overwrites the field.
                    switch (f.Code)
                    {
                        case "A":
                            _DAT_Name = f.Value;
                            break;
                        case "B":
                            _DAT_Descr = f.Value;
                            break;
                        case "C":
                            _DAT_ExternalId = f.Value;
                            break;
                        case "D":
                            _DAT_Order = GetInt(f.Value);
                            break;
                        case "E":
                            _DAT_Active = GetBool(f.Value);
                            break;
                    }
                }
            }

            // A response clears SyncRequired only after the id and fields have been applied, so
            // the record drops out of the "pending" test at the top of Serialize.
            if (Response)
            {
                SyncRequired = false;
            }
        }

        /// <summary>
        /// Writes nothing unless HasChanges reports something for this method and includeAll. The
        /// stream position and item count are captured first so that an empty table can be undone.
        /// </summary>
        public void SerializeV2(BinarySerializer bs, SerializeMethod method, bool includeAll, DeviceInformation os)
        {
            if (HasChanges(method, includeAll))
            {
                long pos = bs.Position;
                long items = bs.DataItemsSerialized;

                SerializeV2StartTable(bs);
                SerializeV2BasicTableData(bs, includeAll);
                // Each entry passes its property number, current value and that property's
                // default, and includeAll is forwarded to decide what is written. Entries follow
                // the order below, not numeric order, because DAT_Id (6) comes after Active (5)
                // and Default (8) comes before ForceComment (7).
                SerializeV2Data(bs, (int)DefaultDamageType.PropertyNumbers.DAT_Name, DAT_Name, "", includeAll);
                SerializeV2Data(bs, (int)DefaultDamageType.PropertyNumbers.DAT_Descr, DAT_Descr, "", includeAll);
                SerializeV2Data(bs, (int)DefaultDamageType.PropertyNumbers.DAT_ExternalId, DAT_ExternalId, "", includeAll);
                SerializeV2Data(bs, (int)DefaultDamageType.PropertyNumbers.DAT_Order, DAT_Order, 0, includeAll);
                SerializeV2Data(bs, (int)DefaultDamageType.PropertyNumbers.DAT_Active, DAT_Active, true, includeAll);
                SerializeV2Data(bs, (int)DefaultDamageType.PropertyNumbers.DAT_Id, DAT_Id, 0, includeAll);
                SerializeV2Data(bs, (int)DefaultDamageType.PropertyNumbers.DAT_ForceComment, DAT_ForceComment, false, includeAll);
                SerializeV2Data(bs, (int)DefaultDamageType.PropertyNumbers.DAT_Default, DAT_Default, false, includeAll);
                SerializeV2Data(bs, (int)DefaultDamageType.PropertyNumbers.DAT_ForceEvent, DAT_ForceEvent, false, includeAll);
                SerializeV2Data(bs, (int)DefaultDamageType.PropertyNumbers.DAT_ForcePicture, DAT_ForcePicture, false, includeAll);
                SerializeV2Data(bs, (int)DefaultDamageType.PropertyNumbers.DAT_AvailableInMobileDevice, DAT_AvailableInMobileDevice, true, includeAll);
                SerializeV2Data(bs, (int)DefaultDamageType.PropertyNumbers.DAT_AvailableInTerminalApp, DAT_AvailableInTerminalApp, true, includeAll);
                // Change entries are written after the property values and before the table is
                // closed, so they belong to the same table block.
                SerializeChanges(bs, method, os);
                SerializeV2EndTable(bs);
                // If nothing was counted, the start and end markers alone are discarded by
                // rewinding the stream. For example, a count of 40 before and 40 after puts
                // Position back to pos, and the next table overwrites those bytes.
                if (bs.DataItemsSerialized == items)
                {
                    // We have not really serialized anything, so revert the position back to where it was.
                    bs.Position = pos;
                }

                // This flag is set for FileDiff even when the rewind above removed the table, as
                // long as HasChanges was true.
                if (method == SerializeMethod.FileDiff)
                {
                    SerializedToFile = true;
                }
            }
        }

        /// <summary>
        /// Each incoming value is assigned through its public setter, so a value that differs from
        /// the current one is registered as a change and marks the record dirty, while an equal
        /// value is ignored. The unboxing casts need the exact runtime type, for example an int for
        /// DAT_Order; a boxed long there would throw InvalidCastException. Property numbers not
        /// listed are silently ignored.
        /// </summary>
        protected override void DeserializeV2(int propertyNumber, object data, DeviceInformation os)
        {
            PropertyNumbers pn = (PropertyNumbers)propertyNumber;
            switch (pn)
            {
                case PropertyNumbers.DAT_Name:
                    DAT_Name = (string)data;
                    break;
                case PropertyNumbers.DAT_Descr:
                    DAT_Descr = (string)data;
                    break;
                case PropertyNumbers.DAT_ExternalId:
                    DAT_ExternalId = (string)data;
                    break;
                case PropertyNumbers.DAT_Order:
                    DAT_Order = (int)data;
                    break;
                case PropertyNumbers.DAT_Active:
                    DAT_Active = (bool)data;
                    break;
                case PropertyNumbers.DAT_ForceComment:
                    DAT_ForceComment = (bool)data;
                    break;
                case PropertyNumbers.DAT_Default:
                    DAT_Default = (bool)data;
                    break;
                case PropertyNumbers.DAT_ForceEvent:
                    DAT_ForceEvent = (bool)data;
                    break;
                case PropertyNumbers.DAT_ForcePicture:
                    DAT_ForcePicture = (bool)data;
                    break;
                case PropertyNumbers.DAT_AvailableInMobileDevice:
                    DAT_AvailableInMobileDevice = (bool)data;
                    break;
                case PropertyNumbers.DAT_AvailableInTerminalApp:
                    DAT_AvailableInTerminalApp = (bool)data;
                    break;
                case PropertyNumbers.DAT_Id:
                    // These are not added as changes
                    break;
            }
        }

        /// <summary>
        /// These numbers identify properties in the binary stream and in RegisterChange calls, so
        /// changing one alters how existing binary data is read.
        /// </summary>
        public enum PropertyNumbers
        {
            DAT_Name = 1,
            DAT_Descr = 2,
            DAT_ExternalId = 3,
            DAT_Order = 4,
            DAT_Active = 5,
            DAT_Id = 6,
            DAT_ForceComment = 7,
            DAT_Default = 8,
            DAT_ForceEvent = 9,
            DAT_ForcePicture = 10,
            DAT_AvailableInMobileDevice = 11,
            DAT_AvailableInTerminalApp = 12
        }

        /// <summary>
        /// Empty override, as this record has no time-based fields that would need shifting by
        /// ticks.
        /// </summary>
        public override void AdjustTimes(long ticks) { }
    }
}
