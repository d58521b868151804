/*
 * Holds one shipment article record (owning shipment id, code, name, description, two unit names,
 * external id, revoked flag) and moves it through two sync formats. The text format builds an
 * "SAR" object with letter-coded fields in Serialize and fills the backing fields directly in
 * Deserialize, bypassing change tracking. The binary V2 format writes every property by number in
 * SerializeV2 and reads it back through the tracking setters in DeserializeV2. The setters skip
 * equal values and otherwise register the change, store the value and set the data-changed flag,
 * in that order. The article has no date fields, so AdjustTimes does nothing.
 */
using System;
using System.Text;

namespace Cyritia.Main.Mobile.SyncData
{
    public class ShipmentArticle : SyncBase, IShipmentParent
    {
        /// <summary>
        /// Wire numbers for the V2 format, shared by SerializeV2 and DeserializeV2; SAR_Descr is 8
        /// even though its field is declared earlier.
        /// </summary>
        public enum PropertyNumbers
        {
            SAR_SHI_Id = 1,
            SAR_Code = 2,
            SAR_Name = 3,
            SAR_Unit1Name = 4,
            SAR_Unit2Name = 5,
            SAR_ExternalId = 6,
            SAR_Revoked = 7,
            SAR_Descr = 8
        }

        protected int _SAR_SHI_Id;
        protected String _SAR_Code = "";
        protected String _SAR_Name = "";
        protected String _SAR_Descr = "";
        protected String _SAR_Unit1Name = "";
        protected String _SAR_Unit2Name = "";
        protected String _SAR_ExternalId = "";
        /// <summary>
        /// The revoked flag starts false, which is also the default SerializeV2 passes for it.
        /// </summary>
        protected Boolean _SAR_Revoked;

        /// <summary>
        /// Identifies which sync table this record belongs to.
        /// </summary>
        public override SyncBase.Tables Table
        {
            get
            {
                return SyncBase.Tables.ShipmentArticle;
            }
        }

        #region properties
        public Shipment Shipment { get; set; }

        /// <summary>
        /// The record id lives in the base class's XXX_Id; SAR_Id only exposes it under this
        /// table's prefix.
        /// </summary>
        public int SAR_Id
        {
            get { return XXX_Id; }
            set { XXX_Id = value; }
        }
        /// <summary>
        /// The setters below all skip an equal value, then register the change under the property
        /// number and name, store the value, and mark the data as changed.
        /// </summary>
        public int SAR_SHI_Id
        {
            get => _SAR_SHI_Id;
            set
            {
                if (_SAR_SHI_Id != value)
                {
                    RegisterChange((int)PropertyNumbers.SAR_SHI_Id, value, "SAR_SHI_Id");
                    _SAR_SHI_Id = value;
                    SetDataChanged(true, "SAR_SHI_Id");
                }
            }
        }
        public String SAR_Code
        {
            get => _SAR_Code;
            set
            {
                if (_SAR_Code != value)
                {
                    RegisterChange((int)PropertyNumbers.SAR_Code, value, "SAR_Code");
                    _SAR_Code = value;
                    SetDataChanged(true, "SAR_Code");
                }
            }
        }
        public String SAR_Name
        {
            get => _SAR_Name;
            set
            {
                if (_SAR_Name != value)
                {
                    RegisterChange((int)PropertyNumbers.SAR_Name, value, "SAR_Name");
                    _SAR_Name = value;
                    SetDataChanged(true, "SAR_Name");
                }
            }
        }
        public String SAR_Descr
        {
            get => _SAR_Descr;
            set
            {
                if (_SAR_Descr != value)
                {
                    RegisterChange((int)PropertyNumbers.SAR_Descr, value, "SAR_Descr");
                    _SAR_Descr = value;
                    SetDataChanged(true, "SAR_Descr");
                }
            }
        }
        public String SAR_Unit1Name
        {
            get => _SAR_Unit1Name;
            set
            {
                if (_SAR_Unit1Name != value)
                {
                    RegisterChange((int)PropertyNumbers.SAR_Unit1Name, value, "SAR_Unit1Name");
                    _SAR_Unit1Name = value;
                    SetDataChanged(true, "SAR_Unit1Name");
                }
            }
        }
        public String SAR_Unit2Name
        {
            get => _SAR_Unit2Name;
            set
            {
                if (_SAR_Unit2Name != value)
                {
                    RegisterChange((int)PropertyNumbers.SAR_Unit2Name, value, "SAR_Unit2Name");
                    _SAR_Unit2Name = value;
                    SetDataChanged(true, "SAR_Unit2Name");
                }
            }
        }
        public String SAR_ExternalId
        {
            get => _SAR_ExternalId;
            set
            {
                if (_SAR_ExternalId != value)
                {
                    RegisterChange((int)PropertyNumbers.SAR_ExternalId, value, "SAR_ExternalId");
                    _SAR_ExternalId = value;
                    SetDataChanged(true, "SAR_ExternalId");
                }
            }
        }
        public Boolean SAR_Revoked
        {
            get => _SAR_Revoked;
            set
            {
                if (_SAR_Revoked != value)
                {
                    RegisterChange((int)PropertyNumbers.SAR_Revoked, value, "SAR_Revoked");
                    _SAR_Revoked = value;
                    SetDataChanged(true, "SAR_Revoked");
                }
            }
        }
        #endregion


        /// <summary>
        /// Builds the text form of the record, or "" when there is nothing to send for this method.
        /// </summary>
        public string Serialize(SerializeMethod method)
        {
            // A record that is neither a response nor flagged as needing sync is skipped, except
            // when writing to a file, which always includes it.
            if (!Response && !SyncRequired && method != SerializeMethod.File)
                return "";
            // For a send to the server, a false result from CheckForLastSerilizeTimeAndSetTime
            // also yields "".
            if (method == SerializeMethod.ToServer && !CheckForLastSerilizeTimeAndSetTime())
                return "";

            StringBuilder sb = new StringBuilder();

            StartObject(sb, "SAR");
            SerializeId(sb);

            // Without data (and outside a file write) the object carries only its id.
            if (ContainsData || method == SerializeMethod.File)
            {
                // Letter codes A–D and F–H map to fields; SAR_Descr has no code, so it travels
                // only in the V2 format.
                AddField(sb, "A", SAR_SHI_Id);
                AddField(sb, "B", SAR_Code);
                AddField(sb, "C", SAR_Name);
                AddField(sb, "D", SAR_ExternalId);
                AddField(sb, "F", SAR_Revoked);
                AddField(sb, "G", SAR_Unit1Name);
                AddField(sb, "H", SAR_Unit2Name);
            }
            EndObject(sb);

            return sb.ToString();
        }

        /// <summary>
        /// Reads the text form of the record into the backing fields, so no change is registered
        /// and no data-changed flag is set.
        /// </summary>
        public void Deserialize(ObjectData o, SerializeMethod method)
        {
            // The total counter rises for every object, while the data counter below rises only
            // for objects that carry data.
            _totalDeserializeItemCount++;
            DeserializeId(o, method);
                        
            if (ContainsData)
            {
                _deserializeItemCount++;
                // Fields are reset first so any code missing from o ends up at its default;
                // _SAR_Descr is neither reset nor read here and keeps its current value.
                _SAR_SHI_Id = 0;
                _SAR_Code = "";
                _SAR_Name = "";
                _SAR_Unit1Name = "";
                _SAR_Unit2Name = "";
                _SAR_ExternalId = "";
                _SAR_Revoked = false;

                // Unknown codes are ignored, and if a code repeats, the last value wins.
                foreach (FieldData f in o.Fields)
                {
                    switch (f.Code)
                    {
                        case "A":
                            // GetInt and GetBool convert the raw text, while string fields are
                            // taken as they arrive.
                            _SAR_SHI_Id = GetInt(f.Value);
                            break;
                        case "B":
                            _SAR_Code = f.Value;
                            break;
                        case "C":
                            _SAR_Name = f.Value;
                            break;
                        case "D":
                            _SAR_ExternalId = f.Value;
                            break;
                        case "F":
                            _SAR_Revoked = GetBool(f.Value);
                            break;
                        case "G":
                            _SAR_Unit1Name = f.Value;
                            break;
                        case "H":
                            _SAR_Unit2Name = f.Value;
                            break;
                    }
                }
            }
            // A response clears SyncRequired once it has been read.
            if (Response)
            {
                SyncRequired = false;
            }
        }

        /// <summary>
        /// Writes the V2 form only when HasChanges allows it for this method or includeAll is set,
        /// and it covers SAR_Descr as well.
        /// </summary>
        public void SerializeV2(BinarySerializer bs, SyncBase.SerializeMethod method, bool includeAll, SyncBase.DeviceInformation os)
        {
            if (HasChanges(method, includeAll))
            {
                // The start position and data-item counter are saved so an empty record can be
                // rolled back.
                var initialBSPosition = bs.Position;
                var initialItemsSerialized = bs.DataItemsSerialized;
                SerializeV2StartTable(bs);
                SerializeV2BasicTableData(bs, includeAll);
                // Each call passes the property number, its current value and its default value
                // ("" for text, 0 and false otherwise), together with includeAll.
                SerializeV2Data(bs, (int)PropertyNumbers.SAR_SHI_Id, SAR_SHI_Id, 0, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.SAR_Code, SAR_Code, "", includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.SAR_Name, SAR_Name, "", includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.SAR_Descr, SAR_Descr, "", includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.SAR_Unit1Name, SAR_Unit1Name, "", includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.SAR_Unit2Name, SAR_Unit2Name, "", includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.SAR_ExternalId, SAR_ExternalId, "", includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.SAR_Revoked, SAR_Revoked, false, includeAll);
                SerializeChanges(bs, method, os);
                SerializeV2EndTable(bs);
                // If no data item was counted, the position goes back to this record's start so
                // the next write begins there.
                if (bs.DataItemsSerialized == initialItemsSerialized)
                {
                    bs.Position = initialBSPosition;
                }
                // A file-diff pass marks the record as written to file once HasChanges let it in,
                // even after a rollback.
                if (method == SerializeMethod.FileDiff)
                    SerializedToFile = true;
            }
        }
        /// <summary>
        /// Unlike Deserialize, each value goes through its setter, so differing incoming values are
        /// registered and flagged as changes.
        /// </summary>
        protected override void DeserializeV2(int propertyNumber, object data, SyncBase.DeviceInformation os)
        {
            switch ((PropertyNumbers)propertyNumber)
            {
                case PropertyNumbers.SAR_SHI_Id:
                    // Each cast throws InvalidCastException if the boxed value has a different
                    // type than the property.
                    SAR_SHI_Id = (int)data;
                    break;
                case PropertyNumbers.SAR_Code:
                    SAR_Code = (String)data;
                    break;
                case PropertyNumbers.SAR_Name:
                    SAR_Name = (String)data;
                    break;
                case PropertyNumbers.SAR_Descr:
                    SAR_Descr = (String)data;
                    break;
                case PropertyNumbers.SAR_Unit1Name:
                    SAR_Unit1Name = (String)data;
                    break;
                case PropertyNumbers.SAR_Unit2Name:
                    SAR_Unit2Name = (String)data;
                    break;
                case PropertyNumbers.SAR_ExternalId:
                    SAR_ExternalId = (String)data;
                    break;
                case PropertyNumbers.SAR_Revoked:
                    SAR_Revoked = (Boolean)data;
                    break;
                // Property numbers not listed here are ignored.
                default:
                    break;
            }
        }
        /// <summary>
        /// There are no date fields, so a time shift has nothing to change.
        /// </summary>
        public override void AdjustTimes(long ticks)
        {
            //No dates to adjust
        }
    }
}
