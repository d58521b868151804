/*
 * Holds one resource status record for syncing and moves it through two wire formats. Each tracked
 * property setter ignores an equal value; for a different value it registers the change under its
 * property number, stores the value and marks the object changed. Serialize and Deserialize use a
 * text object tagged "RSL" with one-letter field codes. SerializeV2 and DeserializeV2 use a binary
 * stream keyed by PropertyNumbers. Deserialize writes the backing fields directly, which bypasses
 * change registration, while DeserializeV2 goes through the setters; AdjustTimes shifts only the
 * log time, and only once.
 */
using System;
using System.Text;
using Cyritia.Main.AdjustedTime;

namespace Cyritia.Main.Mobile.SyncData
{
    public class ResourceStatusLog : SyncBase
    {
        /// <summary>
        /// Status values are cast to int on both wire formats, with None as 0 and the rest numbered
        /// 1 to 7 in declaration order, so reordering or inserting members changes what is sent and
        /// read.
        /// </summary>
        public enum RST_ResourceStatusType : int
        {
            None,
            StartWork,
            EndWork,
            StartLunch,
            EndLunch,
            StartBreak,
            EndBreak,
            ChangeSecondaryResource,
        }

        protected int _RSL_RES_Id;
        protected RST_ResourceStatusType _RSL_RST_Id;
        protected int _RSL_VHC_Id;
        /// <summary>
        /// The two ACD ids have no property number, no RegisterChange call and no field code, so
        /// this class keeps them only in memory.
        /// </summary>
        protected int _RSL_ACD_OFF_Id;
        protected int _RSL_ACD_Id;
        protected string _RSL_PhoneNumber = "";
        protected string _RSL_Zone = "";
        protected bool _RSL_Outgoing;
        protected DateTime _RSL_ZoneEntryTime;
        protected int _RSL_ZoneQueuePosition;
        protected DateTime _RSL_EmptyTime;
        protected DateTime _RSL_LogTime;

        /// <summary>
        /// These numbers must match the first argument of RegisterChange in each setter and of
        /// SerializeV2Data, because DeserializeV2 maps incoming numbers back through this enum.
        /// </summary>
        public enum PropertyNumbers : int
        {
            RSL_RES_Id = 1,
            RSL_RST_Id = 2,
            RSL_VHC_Id = 3,
            RSL_Outgoing = 4,
            RSL_PhoneNumber = 5,
            RSL_Zone = 6,
            RSL_ZoneEntryTime = 7,
            RSL_ZoneQueuePosition = 8,
            RSL_EmptyTime = 9,
            RSL_LogTime = 10,
        }

        public override Tables Table { get { return Tables.ResourceStatusLog; } }
        public int RSL_Id { get { return XXX_Id; } set { XXX_Id = value; } }
        /// <summary>
        /// A different value is registered under number 1 before the field is overwritten, and the
        /// object is then marked changed; the other tracked setters follow the same order with
        /// their own numbers.
        /// </summary>
        public int RSL_RES_Id { get { return this._RSL_RES_Id; } set { if (_RSL_RES_Id != value) { RegisterChange(1, value, "RSL_RES_Id"); _RSL_RES_Id = value; SetDataChanged(true, "RSL_RES_Id"); } } }
        public RST_ResourceStatusType RSL_RST_Id { get { return this._RSL_RST_Id; } set { if (_RSL_RST_Id != value) { RegisterChange(2, value, "RSL_RST_Id"); _RSL_RST_Id = value; SetDataChanged(true, "RSL_RST_Id"); } } }
        public int RSL_VHC_Id { get { return this._RSL_VHC_Id; } set { if (_RSL_VHC_Id != value) { RegisterChange(3, value, "RSL_VHC_Id"); _RSL_VHC_Id = value; SetDataChanged(true, "RSL_VHC_Id"); } } }
        public int RSL_ACD_OFF_Id { get { return this._RSL_ACD_OFF_Id; } set { if (_RSL_ACD_OFF_Id != value) { _RSL_ACD_OFF_Id = value; SetDataChanged(true, "RSL_ACD_OFF_Id"); } } }
        public int RSL_ACD_Id { get { return this._RSL_ACD_Id; } set { if (_RSL_ACD_Id != value) { _RSL_ACD_Id = value; SetDataChanged(true, "RSL_ACD_Id"); } } }
        public bool RSL_Outgoing { get { return this._RSL_Outgoing; } set { if (_RSL_Outgoing != value) { RegisterChange(4, value, "RSL_Outgoing"); _RSL_Outgoing = value; SetDataChanged(true, "RSL_Outgoing"); } } }
        /// <summary>
        /// String inequality compares contents, so assigning an equal string held in another
        /// instance is ignored.
        /// </summary>
        public string RSL_PhoneNumber { get { return this._RSL_PhoneNumber; } set { if (_RSL_PhoneNumber != value) { RegisterChange(5, value, "RSL_PhoneNumber"); _RSL_PhoneNumber = value; SetDataChanged(true, "RSL_PhoneNumber"); } } }
        public string RSL_Zone { get { return this._RSL_Zone; } set { if (_RSL_Zone != value) { RegisterChange(6, value, "RSL_Zone"); _RSL_Zone = value; SetDataChanged(true, "RSL_Zone"); } } }
        public DateTime RSL_ZoneEntryTime { get { return this._RSL_ZoneEntryTime; } set { if (_RSL_ZoneEntryTime != value) { RegisterChange(7, value, "RSL_ZoneEntryTime"); _RSL_ZoneEntryTime = value; SetDataChanged(true, "RSL_ZoneEntryTime"); } } }
        public int RSL_ZoneQueuePosition { get { return this._RSL_ZoneQueuePosition; } set { if (_RSL_ZoneQueuePosition != value) { RegisterChange(8, value, "RSL_ZoneQueuePosition"); _RSL_ZoneQueuePosition = value; SetDataChanged(true, "RSL_ZoneQueuePosition"); } } }
        public DateTime RSL_EmptyTime { get { return this._RSL_EmptyTime; } set { if (_RSL_EmptyTime != value) { RegisterChange(9, value, "RSL_EmptyTime"); _RSL_EmptyTime = value; SetDataChanged(true, "RSL_EmptyTime"); } } }
        public DateTime RSL_LogTime { get { return this._RSL_LogTime; } set { if (_RSL_LogTime != value) { RegisterChange(10, value, "RSL_LogTime"); _RSL_LogTime = value; SetDataChanged(true, "RSL_LogTime"); } } }

        /// <summary>
        /// Returns an empty string when nothing should be sent: for File, for any method when the
        /// record is neither a response nor flagged with SyncRequired, and for ToServer when
        /// CheckForLastSerilizeTimeAndSetTime returns false. Otherwise it writes the wrapper with
        /// the id, plus the values when ContainsData is set.
        /// </summary>
        public string Serialize(SerializeMethod method)
        {
            if (method == SerializeMethod.File) { return ""; }

            if (!Response && !SyncRequired && method != SerializeMethod.File) { return ""; }
            if (method == SerializeMethod.ToServer)
            {
                if (!CheckForLastSerilizeTimeAndSetTime()) { return ""; }
            }

            StringBuilder sb = new StringBuilder();
            StartObject(sb, "RSL");
            SerializeId(sb);
            // Without ContainsData only the wrapper and the id are written. Codes run A to K with
            // no D, and each must match its case in Deserialize.
            if (ContainsData || method == SerializeMethod.File)
            {
                AddField(sb, "A", RSL_RES_Id);
                // The status is written as its integer value; for example, EndLunch becomes 4.
                AddField(sb, "B", (int)RSL_RST_Id);
                AddField(sb, "C", RSL_LogTime);
                AddField(sb, "E", RSL_VHC_Id);
                AddField(sb, "F", RSL_Outgoing);
                AddField(sb, "G", RSL_Zone);
                AddField(sb, "H", RSL_ZoneEntryTime);
                AddField(sb, "I", RSL_ZoneQueuePosition);
                AddField(sb, "J", RSL_EmptyTime);
                AddField(sb, "K", RSL_PhoneNumber);
            }
            EndObject(sb);

            return sb.ToString();
        }

        /// <summary>
        /// _totalDeserializeItemCount counts every call, while _deserializeItemCount counts only
        /// the calls that carry data.
        /// </summary>
        public void Deserialize(ObjectData o, SerializeMethod method)
        {
            _totalDeserializeItemCount++;
            DeserializeId(o, method);
            if (ContainsData || method == SerializeMethod.File)
            {
                _deserializeItemCount++;
                // All ten values are reset first, so any code missing from o leaves a default (0,
                // None, false, empty string or DateTime.MinValue) rather than the previous value.
                // These direct writes skip RegisterChange.
                _RSL_RES_Id = 0;
                _RSL_RST_Id = RST_ResourceStatusType.None;
                _RSL_VHC_Id = 0;
                _RSL_LogTime = new DateTime();
                _RSL_Outgoing = false;
                _RSL_PhoneNumber = "";
                _RSL_Zone = "";
                _RSL_ZoneEntryTime = new DateTime();
                _RSL_ZoneQueuePosition = 0;
                _RSL_EmptyTime = new DateTime();

                // Fields can arrive in any order, and codes with no case are ignored.
                foreach (FieldData f in o.Fields)
                {
                    switch (f.Code)
                    {
                        case "A": _RSL_RES_Id = GetInt(f.Value); break;
                        case "B": _RSL_RST_Id = (RST_ResourceStatusType)GetInt(f.Value); break;
                        case "C": _RSL_LogTime = GetDateTime(f.Value); break;
                        case "E": _RSL_VHC_Id = GetInt(f.Value); break;
                        case "F": _RSL_Outgoing = GetBool(f.Value); break;
                        case "G": _RSL_Zone = f.Value; break;
                        case "H": _RSL_ZoneEntryTime = GetDateTime(f.Value); break;
                        case "I": _RSL_ZoneQueuePosition = GetInt(f.Value); break;
                        case "J": _RSL_EmptyTime = GetDateTime(f.Value); break;
                        case "K": _RSL_PhoneNumber = f.Value; break;
                        default: break;
                    }
                }
            }
            // A response clears SyncRequired. The object is marked changed in every case, even
            // when only the id was read.
            if (Response)
            {
                SyncRequired = false;
            }
            SetDataChanged(true, "Deserialize");
        }

        /// <summary>
        /// Writes nothing unless HasChanges is true. Each value goes out with its PropertyNumbers
        /// number and its initial value (0, false or empty string), while the three dates pass
        /// includeAll and os instead.
        /// </summary>
        public void SerializeV2(BinarySerializer bs, SerializeMethod method, bool includeAll, DeviceInformation os)
        {
            if (HasChanges(method, includeAll))
            {
                // The position and item count are captured so that an empty block can be dropped
                // afterwards.
                long serPos = bs.Position;
                long serObjectCount = bs.DataItemsSerialized;

                SerializeV2StartTable(bs);
                SerializeV2BasicTableData(bs, includeAll);

                SerializeV2Data(bs, 1, RSL_RES_Id, 0, includeAll);
                SerializeV2Data(bs, 2, (int)RSL_RST_Id, 0, includeAll);
                SerializeV2Data(bs, 3, RSL_VHC_Id, 0, includeAll);
                SerializeV2Data(bs, 4, RSL_Outgoing, false, includeAll);
                SerializeV2Data(bs, 5, RSL_PhoneNumber, "", includeAll);
                SerializeV2Data(bs, 6, RSL_Zone, "", includeAll);
                SerializeV2Data(bs, 7, RSL_ZoneEntryTime, includeAll, os);
                SerializeV2Data(bs, 8, RSL_ZoneQueuePosition, 0, includeAll);
                SerializeV2Data(bs, 9, RSL_EmptyTime, includeAll, os);
                SerializeV2Data(bs, 10, RSL_LogTime, includeAll, os);

                SerializeChanges(bs, method, os);

                SerializeV2EndTable(bs);

                // If no data item was added, the position moves back to where the block began, so
                // later writes overwrite it. For example, a block starting at 120 with a count of
                // 5 that still shows 5 after EndTable returns Position to 120.
                if (bs.DataItemsSerialized == serObjectCount)
                {
                    bs.Position = serPos;
                }
                if (method == SerializeMethod.FileDiff) { SerializedToFile = true; }
            }
        }

        /// <summary>
        /// Assigns through the public setters, so a received value that differs is registered as a
        /// change and marks the object changed. Boxed values are cast directly, so a value of
        /// another type throws InvalidCastException, and dates go through NewDateIfNull. Unknown
        /// numbers are ignored.
        /// </summary>
        protected override void DeserializeV2(int propertyNumber, object data, DeviceInformation os)
        {
            switch ((PropertyNumbers)propertyNumber)
            {
                case PropertyNumbers.RSL_RES_Id: RSL_RES_Id = (int)data; break;
                case PropertyNumbers.RSL_RST_Id: RSL_RST_Id = (RST_ResourceStatusType)(int)data; break;
                case PropertyNumbers.RSL_VHC_Id: RSL_VHC_Id = (int)data; break;
                case PropertyNumbers.RSL_Outgoing: RSL_Outgoing = (bool)data; break;
                case PropertyNumbers.RSL_PhoneNumber: RSL_PhoneNumber = (string)data; break;
                case PropertyNumbers.RSL_Zone: RSL_Zone = (string)data; break;
                case PropertyNumbers.RSL_ZoneEntryTime: RSL_ZoneEntryTime = NewDateIfNull(data); break;
                case PropertyNumbers.RSL_ZoneQueuePosition: RSL_ZoneQueuePosition = (int)data; break;
                case PropertyNumbers.RSL_EmptyTime: RSL_EmptyTime = NewDateIfNull(data); break;
                case PropertyNumbers.RSL_LogTime: RSL_LogTime = NewDateIfNull(data); break;
                default: return;
            }
        }

        /// <summary>
        /// Only RSL_LogTime is shifted, and only while AdjustedTimes is false. For example, ticks
        /// of 36,000,000,000 (one hour) move 08:00 to 09:00, and a second call changes nothing. A
        /// nonzero shift passes through the setter, so it is registered as a change.
        /// </summary>
        public override void AdjustTimes(long ticks)
        {
            if (!AdjustedTimes)
            {
                RSL_LogTime = RSL_LogTime.AddTicks(ticks);
                AdjustedTimes = true;
            }
        }

    }
}
