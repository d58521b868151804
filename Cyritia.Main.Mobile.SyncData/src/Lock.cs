/*
 * Describes one lock record tied to a delivery and a stop, carrying the lock's app name, display
 * name, download address, three name/value parameter pairs, a creation time and a revoked flag.
 * Value setters record a numbered change and mark the object changed, but only when a value
 * differs. SerializeV2 writes each value to a BinarySerializer tagged with its PropertyNumbers
 * number, and DeserializeV2 reads values back through the same setters. AdjustTimes shifts the
 * creation time once by a tick offset, while the attached Shipment stays outside both
 * serialization paths.
 */
using System;

namespace Cyritia.Main.Mobile.SyncData
{
    /// <summary>
    /// En informationsrad för låsningar.
    /// </summary>
    public class Lock : SyncBase, IShipmentParent
    {
        /// <summary>
        /// Wire numbers run from 1 (LOC_DEL_Id) to 13 (Revoked) in declaration order. Both
        /// SerializeV2 and DeserializeV2 depend on them, so members must keep their positions.
        /// </summary>
        public enum PropertyNumbers
        {
            LOC_DEL_Id = 1,
            LOC_ADR_Id,
            LOC_AppName,
            LOC_LockName,
            LOC_AppDownloadUrl,
            LOC_Param1,
            LOC_Value1,
            LOC_Param2,
            LOC_Value2,
            LOC_Param3,
            LOC_Value3,
            LOC_CreateDate,
            Revoked
        }

        private int _LOC_DEL_Id = 0;
        private int _LOC_ADR_Id = 0;
        private string _LOC_AppName = "";
        private string _LOC_LockName = "";
        private string _LOC_AppDownloadUrl = "";
        private string _LOC_Param1 = "";
        private string _LOC_Value1 = "";
        private string _LOC_Param2 = "";
        private string _LOC_Value2 = "";
        private string _LOC_Param3 = "";
        private string _LOC_Value3 = "";
        /// <summary>
        /// Has no initializer, so it stays at DateTime.MinValue until set.
        /// </summary>
        private DateTime _LOC_CreateDate;
        protected bool _Revoked = false;

        public override Tables Table { get { return Tables.Lock; } }
        /// <summary>
        /// Plain auto-property: changing it records nothing, and it is neither serialized nor
        /// deserialized here.
        /// </summary>
        public Shipment Shipment { get; set; }
        /// <summary>unique identifier for the lock</summary>
        public int LOC_Id
        {
            get
            {
                return XXX_Id;
            }
            // Writes the shared XXX_Id directly, so id changes bypass RegisterChange and
            // SetDataChanged.
            set
            {
                XXX_Id = value;
            }
        }
        /// <summary>Foreign key to Delivery</summary>
        public int LOC_DEL_Id
        {
            get
            {
                return _LOC_DEL_Id;
            }
            set
            {
                // Assigning the current value is a no-op. Otherwise RegisterChange receives the
                // number and the new value while the field still holds the old one, then the field
                // is updated and the object is marked changed. All setters in this class follow
                // this pattern.
                if (_LOC_DEL_Id != value)
                {
                    RegisterChange((int)PropertyNumbers.LOC_DEL_Id, value, "LOC_DEL_Id");
                    _LOC_DEL_Id = value;
                    SetDataChanged(true, "LOC_DEL_Id");
                }
            }
        }
        /// <summary>A reference to a Stop</summary>
        public int LOC_ADR_Id
        {
            get
            {
                return _LOC_ADR_Id;
            }
            set
            {
                if (_LOC_ADR_Id != value)
                {
                    RegisterChange((int)PropertyNumbers.LOC_ADR_Id, value, "LOC_ADR_Id");
                    _LOC_ADR_Id = value;
                    SetDataChanged(true, "LOC_ADR_Id");
                }
            }
        }
        /// <summary>Unique name to to identify the lock on the mobile device</summary>
        public string LOC_AppName
        {
            get
            {
                return _LOC_AppName;
            }
            set
            {
                // Strings compare by ordinal value with !=, so a difference only in case, such as
                // "Gate" versus "gate", still counts as a change.
                if (_LOC_AppName != value)
                {
                    RegisterChange((int)PropertyNumbers.LOC_AppName, value, "LOC_AppName");
                    _LOC_AppName = value;
                    SetDataChanged(true, "LOC_AppName");
                }
            }
        }
        /// <summary>Lock name, used for dispaly purposes</summary>
        public string LOC_LockName
        {
            get
            {
                return _LOC_LockName;
            }
            set
            {
                if (_LOC_LockName != value)
                {
                    RegisterChange((int)PropertyNumbers.LOC_LockName, value, "LOC_LockName");
                    _LOC_LockName = value;
                    SetDataChanged(true, "LOC_LockName");
                }
            }
        }
        /// <summary>Where to download the mobile application if not installed</summary>
        public string LOC_AppDownloadUrl
        {
            get
            {
                return _LOC_AppDownloadUrl;
            }
            set
            {
                if (_LOC_AppDownloadUrl != value)
                {
                    RegisterChange((int)PropertyNumbers.LOC_AppDownloadUrl, value, "LOC_AppDownloadUrl");
                    _LOC_AppDownloadUrl = value;
                    SetDataChanged(true, "LOC_AppDownloadUrl");
                }
            }
        }
        /// <summary>Name of the first parameter to be sent to the mobile device</summary>
        public string LOC_Param1
        {
            get
            {
                return _LOC_Param1;
            }
            set
            {
                if (_LOC_Param1 != value)
                {
                    RegisterChange((int)PropertyNumbers.LOC_Param1, value, "LOC_Param1");
                    _LOC_Param1 = value;
                    SetDataChanged(true, "LOC_Param1");
                }
            }
        }
        /// <summary>Value of the first parameter to send to the mobile device to be used by the lock function in the mobile device</summary>
        public string LOC_Value1
        {
            get
            {
                return _LOC_Value1;
            }
            set
            {
                if (_LOC_Value1 != value)
                {
                    RegisterChange((int)PropertyNumbers.LOC_Value1, value, "LOC_Value1");
                    _LOC_Value1 = value;
                    SetDataChanged(true, "LOC_Value1");
                }
            }
        }
        /// <summary>Name of the second parameter to be sent to the mobile device</summary>
        public string LOC_Param2
        {
            get
            {
                return _LOC_Param2;
            }
            set
            {
                if (_LOC_Param2 != value)
                {
                    RegisterChange((int)PropertyNumbers.LOC_Param2, value, "LOC_Param2");
                    _LOC_Param2 = value;
                    SetDataChanged(true, "LOC_Param2");
                }
            }
        }
        /// <summary>Value of the second parameter to send to the mobile device to be used by the lock function in the mobile device</summary>
        public string LOC_Value2
        {
            get
            {
                return _LOC_Value2;
            }
            set
            {
                if (_LOC_Value2 != value)
                {
                    RegisterChange((int)PropertyNumbers.LOC_Value2, value, "LOC_Value2");
                    _LOC_Value2 = value;
                    SetDataChanged(true, "LOC_Value2");
                }
            }
        }
        /// <summary>Name of the third parameter to be sent to the mobile device</summary>
        public string LOC_Param3
        {
            get
            {
                return _LOC_Param3;
            }
            set
            {
                if (_LOC_Param3 != value)
                {
                    RegisterChange((int)PropertyNumbers.LOC_Param3, value, "LOC_Param3");
                    _LOC_Param3 = value;
                    SetDataChanged(true, "LOC_Param3");
                }
            }
        }
        /// <summary>Value of the third parameter to send to the mobile device to be used by the lock function in the mobile device</summary>
        public string LOC_Value3
        {
            get
            {
                return _LOC_Value3;
            }
            set
            {
                if (_LOC_Value3 != value)
                {
                    RegisterChange((int)PropertyNumbers.LOC_Value3, value, "LOC_Value3");
                    _LOC_Value3 = value;
                    SetDataChanged(true, "LOC_Value3");
                }
            }
        }
        /// <summary>Date and time of creation of the lock</summary>
        public DateTime LOC_CreateDate
        {
            get
            {
                return _LOC_CreateDate;
            }
            set
            {
                // DateTime inequality compares ticks only, so a value with the same ticks but a
                // different Kind records no change.
                if (_LOC_CreateDate != value)
                {
                    RegisterChange((int)PropertyNumbers.LOC_CreateDate, value, "LOC_CreateDate");
                    _LOC_CreateDate = value;
                    SetDataChanged(true, "LOC_CreateDate");
                }
            }
        }
        /// <summary>Flag to show if lock has been inactivated</summary>
        public bool Revoked
        {
            get
            {
                return _Revoked;
            }
            set
            {
                if (_Revoked != value)
                {
                    RegisterChange((int)PropertyNumbers.Revoked, value, "Revoked");
                    _Revoked = value;
                    SetDataChanged(true, "Revoked");
                }
            }
        }
        public static string Serialize(SerializeMethod method)
        {
            return "";
        }

        public static bool Deserialize(ObjectData o, SerializeMethod method)
        {
            return true;
        }

        public void SerializeV2(BinarySerializer bs, SerializeMethod method, bool includeAll, DeviceInformation os)
        {
            // Skips writing entirely when HasChanges(method, includeAll) is false.
            if (HasChanges(method, includeAll))
            {
                // Position and item count are captured before the header so an empty entry can be
                // rolled back below.
                long pos = bs.Position;
                long di = bs.DataItemsSerialized;
                SerializeV2StartTable(bs);
                SerializeV2BasicTableData(bs, includeAll);
                // Integer ids pass 0 and strings pass "" as the fourth argument, matching the
                // field initializers; Revoked passes false.
                SerializeV2Data(bs, (int)PropertyNumbers.LOC_DEL_Id, LOC_DEL_Id, 0, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.LOC_ADR_Id, LOC_ADR_Id, 0, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.LOC_AppName, LOC_AppName, "", includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.LOC_LockName, LOC_LockName, "", includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.LOC_AppDownloadUrl, LOC_AppDownloadUrl, "", includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.LOC_Param1, LOC_Param1, "", includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.LOC_Value1, LOC_Value1, "", includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.LOC_Param2, LOC_Param2, "", includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.LOC_Value2, LOC_Value2, "", includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.LOC_Param3, LOC_Param3, "", includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.LOC_Value3, LOC_Value3, "", includeAll);
                // The creation date uses a different overload, which takes includeAll and the
                // device information instead of a default value.
                SerializeV2Data(bs, (int)PropertyNumbers.LOC_CreateDate, LOC_CreateDate, includeAll, os);
                SerializeV2Data(bs, (int)PropertyNumbers.Revoked, Revoked, false, includeAll);
                // SerializeChanges runs after all values and before the end marker, so whatever it
                // writes stays inside this table entry.
                SerializeChanges(bs, method, os);
                SerializeV2EndTable(bs);
                // An unchanged item count means nothing was written between the markers. The
                // position then moves back to pos, and whatever is written next overwrites the
                // empty entry.
                if (bs.DataItemsSerialized == di)
                {
                    bs.Position = pos;
                }
                // Only a FileDiff run flags the record as saved to file.
                if (method == SerializeMethod.FileDiff)
                {
                    SerializedToFile = true;
                }
            }
        }

        protected override void DeserializeV2(int propertyNumber, object data, DeviceInformation os)
        {
            // Each case assigns through the public setter, so deserialized values are recorded as
            // changes just like local edits. Unboxing casts throw if data is not exactly the
            // expected type, and unknown numbers fall through without effect.
            switch ((PropertyNumbers)propertyNumber)
            {
                case PropertyNumbers.LOC_DEL_Id:
                    LOC_DEL_Id = (int)data;
                    break;
                case PropertyNumbers.LOC_ADR_Id:
                    LOC_ADR_Id = (int)data;
                    break;
                case PropertyNumbers.LOC_AppName:
                    LOC_AppName = (string)data;
                    break;
                case PropertyNumbers.LOC_LockName:
                    LOC_LockName = (string)data;
                    break;
                case PropertyNumbers.LOC_AppDownloadUrl:
                    LOC_AppDownloadUrl = (string)data;
                    break;
                case PropertyNumbers.LOC_Param1:
                    LOC_Param1 = (string)data;
                    break;
                case PropertyNumbers.LOC_Value1:
                    LOC_Value1 = (string)data;
                    break;
                case PropertyNumbers.LOC_Param2:
                    LOC_Param2 = (string)data;
                    break;
                case PropertyNumbers.LOC_Value2:
                    LOC_Value2 = (string)data;
                    break;
                case PropertyNumbers.LOC_Param3:
                    LOC_Param3 = (string)data;
                    break;
                case PropertyNumbers.LOC_Value3:
                    LOC_Value3 = (string)data;
                    break;
                case PropertyNumbers.LOC_CreateDate:
                    // The date is not cast directly but passed through NewDateIfNull, unlike every
                    // other property here.
                    LOC_CreateDate = NewDateIfNull(data);
                    break;
                case PropertyNumbers.Revoked:
                    Revoked = (bool)data;
                    break;
            }
        }

        public override void AdjustTimes(long ticks)
        {
            // AdjustedTimes guards against shifting twice: the first call moves the date and sets
            // the flag, and later calls do nothing. For example, ticks of 36,000,000,000 (one
            // hour) turn 10:00 into 11:00, and a second call leaves it at 11:00.
            if (!AdjustedTimes)
            {
                // The shift goes through the setter, so it is registered as a change. AddTicks
                // throws ArgumentOutOfRangeException if the result leaves the DateTime range, for
                // example a negative offset applied to an unset date at DateTime.MinValue.
                this.LOC_CreateDate = this.LOC_CreateDate.AddTicks(ticks);
                AdjustedTimes = true;
            }
        }
    }
}
