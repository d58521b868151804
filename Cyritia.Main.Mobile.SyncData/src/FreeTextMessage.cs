/*
 * Defines a free-text message sync record with two wire formats: a text format of single-letter
 * field codes (Serialize and Deserialize) and the V2 binary format keyed by PropertyNumbers.
 * Setters register changes and flag data changes when a value differs. The text Deserialize writes
 * the backing fields directly, so it triggers neither. The V2 path goes through the setters.
 * FTM_FirstAndLastName travels only in V2. The two ACD ids appear in neither format. AdjustTimes
 * shifts the creation time once, guarded by AdjustedTimes.
 */
using System;
using System.Text;
using Cyritia.Main.AdjustedTime;

namespace Cyritia.Main.Mobile.SyncData
{
    public class FreeTextMessage : SyncBase
    {
        /// <summary>V2 serialization property numbers (enum with fixed underlying numbers).</summary>
        public enum PropertyNumbers
        {
            FTM_RES_Id = 1,
            FTM_VHC_Id = 2,
            FTM_SHI_Id = 3,
            FTM_Outgoing = 4,
            FTM_Confirmed = 5,
            FTM_Text = 6,
            FTM_Created = 7,
            FTM_ExternalId = 8,
            FTM_FirstAndLastName = 9,
        }

        protected int _FTM_RES_Id;
        protected int _FTM_VHC_Id;
        protected int _FTM_SHI_Id;
        /// <summary>
        /// These two fields have no PropertyNumbers entry and are written by neither serializer.
        /// </summary>
        protected int _FTM_ACD_OFF_Id;
        protected int _FTM_ACD_Id;
        protected bool _FTM_Outgoing;
        protected bool _FTM_Confirmed;
        protected string _FTM_Text = "";
        protected DateTime _FTM_Created;
        protected string _FTM_ExternalId = "";
        protected string _FTM_FirstAndLastName = "";

        public override Tables Table { get { return Tables.FreeTextMessage; } }

        public int FTM_Id
        {
            get { return XXX_Id; }
            set { XXX_Id = value; }
        }

        public int FTM_RES_Id
        {
            get { return _FTM_RES_Id; }
            set { if (_FTM_RES_Id != value) { RegisterChange(1, value, "FTM_RES_Id"); _FTM_RES_Id = value; SetDataChanged(true, "FTM_RES_Id"); } }
        }

        public int FTM_VHC_Id
        {
            get { return _FTM_VHC_Id; }
            set { if (_FTM_VHC_Id != value) { RegisterChange(2, value, "FTM_VHC_Id"); _FTM_VHC_Id = value; SetDataChanged(true, "FTM_VHC_Id"); } }
        }

        public int FTM_SHI_Id
        {
            get { return _FTM_SHI_Id; }
            set { if (_FTM_SHI_Id != value) { RegisterChange(3, value, "FTM_SHI_Id"); _FTM_SHI_Id = value; SetDataChanged(true, "FTM_SHI_Id"); } }
        }

        public int FTM_ACD_OFF_Id
        {
            get { return _FTM_ACD_OFF_Id; }
            // This setter flags the data change but calls no RegisterChange, so the value gets no
            // change number.
            set { if (_FTM_ACD_OFF_Id != value) { _FTM_ACD_OFF_Id = value; SetDataChanged(true, "FTM_ACD_OFF_Id"); } }
        }

        public int FTM_ACD_Id
        {
            get { return _FTM_ACD_Id; }
            set { if (_FTM_ACD_Id != value) { _FTM_ACD_Id = value; SetDataChanged(true, "FTM_ACD_Id"); } }
        }

        public bool FTM_Outgoing
        {
            get { return _FTM_Outgoing; }
            set { if (_FTM_Outgoing != value) { RegisterChange(4, value, "FTM_Outgoing"); _FTM_Outgoing = value; SetDataChanged(true, "FTM_Outgoing"); } }
        }

        public bool FTM_Confirmed
        {
            get { return _FTM_Confirmed; }
            set { if (_FTM_Confirmed != value) { RegisterChange(5, value, "FTM_Confirmed"); _FTM_Confirmed = value; SetDataChanged(true, "FTM_Confirmed"); } }
        }

        public string FTM_Text
        {
            get { return _FTM_Text; }
            set { if (_FTM_Text != value) { RegisterChange(6, value, "FTM_Text"); _FTM_Text = value; SetDataChanged(true, "FTM_Text"); } }
        }

        public DateTime FTM_Created
        {
            get { return _FTM_Created; }
            // DateTime != compares tick values, so a value that differs only in Kind counts as
            // equal.
            set { if (_FTM_Created != value) { RegisterChange(7, value, "FTM_Created"); _FTM_Created = value; SetDataChanged(true, "FTM_Created"); } }
        }

        public string FTM_ExternalId
        {
            get { return _FTM_ExternalId; }
            set { if (_FTM_ExternalId != value) { RegisterChange(8, value, "FTM_ExternalId"); _FTM_ExternalId = value; SetDataChanged(true, "FTM_ExternalId"); } }
        }

        public string FTM_FirstAndLastName
        {
            get { return _FTM_FirstAndLastName; }
            set { if (_FTM_FirstAndLastName != value) { RegisterChange(9, value, "FTM_FirstAndLastName"); _FTM_FirstAndLastName = value; SetDataChanged(true, "FTM_FirstAndLastName"); } }
        }

        public string Serialize(SerializeMethod method)
        {
            // A record that is neither a response nor marked for sync yields "", except when
            // writing a full File, which always proceeds.
            if (!Response && !SyncRequired && method != SerializeMethod.File)
            {
                return "";
            }

            // For ToServer, CheckForLastSerilizeTimeAndSetTime can veto the send, again yielding
            // "".
            if (method == SerializeMethod.ToServer && !CheckForLastSerilizeTimeAndSetTime())
            {
                return "";
            }

            StringBuilder sb = new StringBuilder();

            StartObject(sb, "FTM");
            SerializeId(sb);

            // The id is always written. The field values follow only when the object carries data
            // or when writing to File, so other cases send just the id.
            if (ContainsData || method == SerializeMethod.File)
            {
                AddField(sb, "A", FTM_RES_Id);
                AddField(sb, "B", FTM_Outgoing);
                AddField(sb, "C", FTM_Text);
                AddField(sb, "D", FTM_Created);
                AddField(sb, "E", FTM_ExternalId);
                AddField(sb, "G", FTM_Confirmed);
                AddField(sb, "H", FTM_VHC_Id);
                AddField(sb, "I", FTM_SHI_Id);
            }

            EndObject(sb);

            return sb.ToString();
        }

        public bool Deserialize(ObjectData o, SyncBase.SerializeMethod method)
        {
            // Both counters are instance-visible fields: the total counts every call, while
            // _deserializeItemCount counts only calls whose object carried data.
            _totalDeserializeItemCount++;

            DeserializeId(o, method);

            // ContainsData is checked after DeserializeId, so it reflects the object just read.
            if (ContainsData)
            {
                _deserializeItemCount++;

                // Fields are reset before reading, so any field missing from the object ends up at
                // its default.
                _FTM_RES_Id = 0;
                _FTM_VHC_Id = 0;
                _FTM_SHI_Id = 0;
                _FTM_Outgoing = false;
                _FTM_Confirmed = false;
                _FTM_Text = "";
                _FTM_ExternalId = "";
                _FTM_Created = new DateTime();

                // Unknown codes match no case and are skipped; a repeated code overwrites the
                // earlier value.
                foreach(FieldData f in o.Fields)
                {
                    switch (f.Code)
                    {
                        case "A":
                            _FTM_RES_Id = SyncBase.GetInt(f.Value);
                            break;
                        case "B":
                            _FTM_Outgoing = SyncBase.GetBool(f.Value);
                            break;
                        case "C":
                            // Values go to the backing fields rather than the setters, so nothing
                            // received here is registered as a change or flagged.
                            _FTM_Text = f.Value;
                            break;
                        case "D":
                            _FTM_Created = SyncBase.GetDateTime(f.Value);
                            break;
                        case "E":
                            _FTM_ExternalId = f.Value;
                            break;
                        case "G":
                            _FTM_Confirmed = SyncBase.GetBool(f.Value);
                            break;
                        case "H":
                            _FTM_VHC_Id = SyncBase.GetInt(f.Value);
                            break;
                        case "I":
                            _FTM_SHI_Id = SyncBase.GetInt(f.Value);
                            break;
                    }
                }
            }

            // A response clears SyncRequired, so the next Serialize call, unless for File, returns
            // "".
            if (Response)
            {
                SyncRequired = false;
            }


            // The method returns true on every path.
            return true;
        }

        public void SerializeV2(BinarySerializer bs, SerializeMethod method, bool includeAll, DeviceInformation os)
        {
            if (HasChanges(method, includeAll))
            {
                long PositionBeforeSerialization = bs.Position;
                long CountBeforeSerialization = bs.DataItemsSerialized;

                SerializeV2StartTable(bs);
                SerializeV2BasicTableData(bs, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.FTM_RES_Id, FTM_RES_Id, 0, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.FTM_VHC_Id, FTM_VHC_Id, 0, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.FTM_SHI_Id, FTM_SHI_Id, 0, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.FTM_Outgoing, FTM_Outgoing, false, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.FTM_Confirmed, FTM_Confirmed, false, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.FTM_Text, FTM_Text, "", includeAll);
                // The DateTime overload takes includeAll and the device information instead of a
                // default value.
                SerializeV2Data(bs, (int)PropertyNumbers.FTM_Created, FTM_Created, includeAll, os);
                SerializeV2Data(bs, (int)PropertyNumbers.FTM_ExternalId, FTM_ExternalId, "", includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.FTM_FirstAndLastName, FTM_FirstAndLastName, "", includeAll);
                SerializeChanges(bs, method, os);
                SerializeV2EndTable(bs);

                if (bs.DataItemsSerialized == CountBeforeSerialization)
                {
                    bs.Position = PositionBeforeSerialization;
                }

                if (method == SerializeMethod.FileDiff)
                {
                    SerializedToFile = true;
                }
            }
        }

        protected override void DeserializeV2(int propertyNumber, object data, DeviceInformation os)
        {
            switch ((PropertyNumbers)propertyNumber)
            {
                case PropertyNumbers.FTM_RES_Id:
                    FTM_RES_Id = (int)data;
                    break;
                case PropertyNumbers.FTM_VHC_Id:
                    FTM_VHC_Id = (int)data;
                    break;
                case PropertyNumbers.FTM_SHI_Id:
                    FTM_SHI_Id = (int)data;
                    break;
                case PropertyNumbers.FTM_Outgoing:
                    FTM_Outgoing = (bool)data;
                    break;
                case PropertyNumbers.FTM_Confirmed:
                    FTM_Confirmed = (bool)data;
                    break;
                case PropertyNumbers.FTM_Text:
                    FTM_Text = (string)data;
                    break;
                case PropertyNumbers.FTM_Created:
                    // The creation time goes through SyncBase.NewDateIfNull rather than a direct
                    // cast, unlike the other properties.
                    FTM_Created = SyncBase.NewDateIfNull(data);
                    break;
                case PropertyNumbers.FTM_ExternalId:
                    FTM_ExternalId = (string)data;
                    break;
                case PropertyNumbers.FTM_FirstAndLastName:
                    FTM_FirstAndLastName = (string)data;
                    break;
                default:
                    // unknown property number – skip
                    break;
            }
        }

        public override void AdjustTimes(long ticks)
        {
            // AdjustedTimes makes the shift happen once: with ticks of 36,000,000,000 (one hour),
            // a creation time of 10:00 becomes 11:00, and a second call leaves it alone.
            if (!AdjustedTimes)
            {
                // The assignment uses the setter, so a nonzero shift registers change number 7; a
                // zero shift changes nothing but still sets the flag.
                FTM_Created = FTM_Created.AddTicks(ticks);
                AdjustedTimes = true;
            }
        }

    }
}
