/*
 * Holds one proof-of-delivery type record linked to a shipment through SPT_SHI_Id: its name,
 * description, external ids, a link to another type's id, and flags for mandatory inputs, sub
 * types, default, revoked and pickup timing. It follows the same SyncBase pattern as the other
 * synced records: setters that ignore unchanged values and otherwise register the change and mark
 * data changed, a text format tagged "SPT" with one-letter codes, and a binary format keyed by
 * PropertyNumbers. The two formats do not carry the same fields: picture and comment mandatory and
 * both pickup flags travel only in the binary form. Binary input goes through the setters and is
 * recorded as changes; text input writes fields directly.
 */
using System.Text;
using Cyritia.Main.Mobile.SyncData;

namespace Cyritia.Main.Mobile.SyncData
{   
    // Base structure  
    public class ShipmentPodType : SyncBase, IShipmentParent
    {
        // --------- Enums ------------------
        public enum PropertyNumbers
        {
            /// <summary>
            /// These tags are read through the enum in DeserializeV2 but written as literal numbers
            /// in SerializeV2, so a renumbering must be made in both places.
            /// </summary>
            SPT_SHI_Id = 1,
            SPT_NameMandatory = 2,
            SPT_SignatureMandatory = 3,
            SPT_RemarkMandatory = 4,
            SPT_Name = 5,
            SPT_Descr = 6,
            SPT_Revoked = 7,
            SPT_ExternalId = 8,
            SPT_Default = 9,
            SPT_SPT_Id_Main = 10,
            SPT_ShowSubPodTypes = 11,
            SPT_RequireSubPodTypes = 12,
            SPT_ExternalIdMain = 13,
            SPT_CommentMandatory = 14,
            SPT_PictureMandatory = 15,
            SPT_AllowBeforePickup = 16,
            SPT_AllowAfterPickup = 17,
        }

        // --------- Members ----------------
        protected int _SPT_SHI_Id = 0;
        protected string _SPT_Name = "";
        protected string _SPT_Descr = "";
        protected bool _SPT_Revoked = false;
        protected string _SPT_ExternalId = "";
        protected bool _SPT_NameMandatory = false;
        protected bool _SPT_SignatureMandatory = false;
        protected bool _SPT_RemarkMandatory = false;
        /// <summary>
        /// This field and the next three are absent from Serialize and Deserialize, so the text
        /// format neither writes nor resets them and they keep whatever value they already had.
        /// </summary>
        protected bool _SPT_PictureMandatory = false;
        protected bool _SPT_CommentMandatory = false;
        protected bool _SPT_Default = false;
        /// <summary>
        /// Both pickup flags start true while every other flag starts false; SerializeV2 passes
        /// true as their default to match.
        /// </summary>
        protected bool _SPT_AllowBeforePickup = true;
        protected bool _SPT_AllowAfterPickup = true;
        protected int _SPT_SPT_Id_Main = 0;
        protected bool _SPT_ShowSubPodTypes = false;
        protected bool _SPT_RequireSubPodTypes = false;
        protected string _SPT_ExternalIdMain = "";
        // --------- Base members and functions ----------------
        // Basic data and functions
        public override Tables Table
        {
            get { return Tables.ShipmentPodType; }
        }

        public Shipment Shipment { get; set; }

        public int SPT_Id
        {
            get { return XXX_Id; }
            set { XXX_Id = value; }
        }
        public int SPT_SHI_Id
        {
            get { return _SPT_SHI_Id; }
            set 
            { 
                if (_SPT_SHI_Id != value)
                {
                    // The change is registered under the property's tag before the field is
                    // assigned; the inequality check above keeps repeated assignments of the same
                    // value from registering anything, a pattern every setter here follows.
                    RegisterChange((int)PropertyNumbers.SPT_SHI_Id, value, "SPT_SHI_Id");
                    _SPT_SHI_Id = value;
                    SetDataChanged(true, "SPT_SHI_Id");
                } 
            }
        }
        public bool SPT_NameMandatory
        {
            get { return _SPT_NameMandatory; }
            set 
            { 
                if (_SPT_NameMandatory != value)
                {
                    RegisterChange((int)PropertyNumbers.SPT_NameMandatory, value, "SPT_NameMandatory");
                    _SPT_NameMandatory = value;
                    SetDataChanged(true, "SPT_NameMandatory");
                } 
            }
        }
        public bool SPT_SignatureMandatory
        {
            get { return _SPT_SignatureMandatory; }
            set 
            { 
                if (_SPT_SignatureMandatory != value)
                {
                    RegisterChange((int)PropertyNumbers.SPT_SignatureMandatory, value, "SPT_SignatureMandatory");
                    _SPT_SignatureMandatory = value;
                    SetDataChanged(true, "SPT_SignatureMandatory");
                } 
            }
        }
        public bool SPT_RemarkMandatory
        {
            get { return _SPT_RemarkMandatory; }
            set 
            { 
                if (_SPT_RemarkMandatory != value)
                {
                    RegisterChange((int)PropertyNumbers.SPT_RemarkMandatory, value, "SPT_RemarkMandatory");
                    _SPT_RemarkMandatory = value;
                    SetDataChanged(true, "SPT_RemarkMandatory");
                } 
            }
        }
        public bool SPT_PictureMandatory
        {
            get { return _SPT_PictureMandatory; }
            set 
            { 
                if (_SPT_PictureMandatory != value)
                {
                    RegisterChange((int)PropertyNumbers.SPT_PictureMandatory, value, "SPT_PictureMandatory");
                    _SPT_PictureMandatory = value;
                    SetDataChanged(true, "SPT_PictureMandatory");
                } 
            }
        }
        public bool SPT_CommentMandatory
        {
            get { return _SPT_CommentMandatory; }
            set 
            { 
                if (_SPT_CommentMandatory != value)
                {
                    RegisterChange((int)PropertyNumbers.SPT_CommentMandatory, value, "SPT_CommentMandatory");
                    _SPT_CommentMandatory = value;
                    SetDataChanged(true, "SPT_CommentMandatory");
                } 
            }
        }
        public string SPT_Name
        {
            get { return _SPT_Name; }
            set 
            { 
                if (_SPT_Name != value)
                {
                    RegisterChange((int)PropertyNumbers.SPT_Name, value, "SPT_Name");
                    _SPT_Name = value;
                    SetDataChanged(true, "SPT_Name");
                } 
            }
        }
        public string SPT_Descr
        {
            get { return _SPT_Descr; }
            set 
            { 
                if (_SPT_Descr != value)
                {
                    RegisterChange((int)PropertyNumbers.SPT_Descr, value, "SPT_Descr");
                    _SPT_Descr = value;
                    SetDataChanged(true, "SPT_Descr");
                } 
            }
        }
        public bool SPT_Revoked
        {
            get { return _SPT_Revoked; }
            set 
            { 
                if (_SPT_Revoked != value)
                {
                    RegisterChange((int)PropertyNumbers.SPT_Revoked, value, "SPT_Revoked");
                    _SPT_Revoked = value;
                    SetDataChanged(true, "SPT_Revoked");
                } 
            }
        }
        public string SPT_ExternalId
        {
            get { return _SPT_ExternalId; }
            set 
            { 
                if (_SPT_ExternalId != value)
                {
                    RegisterChange((int)PropertyNumbers.SPT_ExternalId, value, "SPT_ExternalId");
                    _SPT_ExternalId = value;
                    SetDataChanged(true, "SPT_ExternalId");
                } 
            }
        }
        public bool SPT_Default
        {
            get { return _SPT_Default; }
            set 
            { 
                if (_SPT_Default != value)
                {
                    RegisterChange((int)PropertyNumbers.SPT_Default, value, "SPT_Default");
                    _SPT_Default = value;
                    SetDataChanged(true, "SPT_Default");
                } 
            }
        }
        public int SPT_SPT_Id_Main
        {
            get { return _SPT_SPT_Id_Main; }
            set 
            { 
                if (_SPT_SPT_Id_Main != value)
                {
                    RegisterChange((int)PropertyNumbers.SPT_SPT_Id_Main, value, "SPT_SPT_Id_Main");
                    _SPT_SPT_Id_Main = value;
                    SetDataChanged(true, "SPT_SPT_Id_Main");
                } 
            }
        }
        public bool SPT_ShowSubPodTypes
        {
            get { return _SPT_ShowSubPodTypes; }
            set 
            { 
                if (_SPT_ShowSubPodTypes != value)
                {
                    RegisterChange((int)PropertyNumbers.SPT_ShowSubPodTypes, value, "SPT_ShowSubPodTypes");
                    _SPT_ShowSubPodTypes = value;
                    SetDataChanged(true, "SPT_ShowSubPodTypes");
                } 
            }
        }
        public bool SPT_RequireSubPodTypes
        {
            get { return _SPT_RequireSubPodTypes; }
            set 
            { 
                if (_SPT_RequireSubPodTypes != value)
                {
                    RegisterChange((int)PropertyNumbers.SPT_RequireSubPodTypes, value, "SPT_RequireSubPodTypes");
                    _SPT_RequireSubPodTypes = value;
                    SetDataChanged(true, "SPT_RequireSubPodTypes");
                } 
            }
        }
        public bool SPT_AllowBeforePickup
        {
            get { return _SPT_AllowBeforePickup; }
            set
            {
                // Because this flag starts true, setting it to false on a fresh object passes the
                // check and registers a change, while setting it to true does nothing.
                if (_SPT_AllowBeforePickup != value)
                {
                    RegisterChange((int)PropertyNumbers.SPT_AllowBeforePickup, value, "SPT_AllowBeforePickup");
                    _SPT_AllowBeforePickup = value;
                    SetDataChanged(true, "SPT_AllowBeforePickup");
                }
            }
        }
        public bool SPT_AllowAfterPickup
        {
            get { return _SPT_AllowAfterPickup; }
            set
            {
                if (_SPT_AllowAfterPickup != value)
                {
                    RegisterChange((int)PropertyNumbers.SPT_AllowAfterPickup, value, "SPT_AllowAfterPickup");
                    _SPT_AllowAfterPickup = value;
                    SetDataChanged(true, "SPT_AllowAfterPickup");
                }
            }
        }
        public string SPT_ExternalIdMain
        {
            get { return _SPT_ExternalIdMain; }
            set 
            { 
                if (_SPT_ExternalIdMain != value)
                {
                    RegisterChange((int)PropertyNumbers.SPT_ExternalIdMain, value, "SPT_ExternalIdMain");
                    _SPT_ExternalIdMain = value;
                    SetDataChanged(true, "SPT_ExternalIdMain");
                } 
            }
        }
        public string Serialize(SerializeMethod method)
        {
            // With no server response and no pending sync there is nothing to send; File output
            // bypasses this and always produces the object.
            if (!this.Response && !SyncRequired && method != SerializeMethod.File)
            {
                return "";
            }
            else if (method == SerializeMethod.ToServer)
            {
                // A send to the server is additionally gated, and a false result leaves the object
                // out as an empty string.
                if (!this.CheckForLastSerilizeTimeAndSetTime())
                {
                    return "";
                }
            }
            StringBuilder s = new StringBuilder();
            SyncBase.StartObject(s, "SPT");
            SerializeId(s);
            // Without data only the id is emitted unless writing to a file, in which case all
            // thirteen text fields are written.
            if (ContainsData || method == SerializeMethod.File)
            {
                AddField(s, "A", this.SPT_SHI_Id);
                AddField(s, "B", this.SPT_Name);
                AddField(s, "C", this.SPT_Descr);
                AddField(s, "D", this.SPT_ExternalId);
                // Code E is not used, and F follows D directly; these codes must stay in step with
                // the switch in Deserialize.
                AddField(s, "F", this.SPT_NameMandatory);
                AddField(s, "G", this.SPT_SignatureMandatory);
                AddField(s, "H", this.SPT_Revoked);
                AddField(s, "I", this.SPT_RemarkMandatory);
                AddField(s, "J", this.SPT_Default);
                AddField(s, "K", this.SPT_SPT_Id_Main);
                AddField(s, "L", this.SPT_ShowSubPodTypes);
                AddField(s, "M", this.SPT_RequireSubPodTypes);
                AddField(s, "N", this.SPT_ExternalIdMain);
            }
            SyncBase.EndObject(s);

            return s.ToString();
        }

        public void Deserialize(ObjectData o, SerializeMethod method)
        {
            // Both counters are static on SyncBase and so shared across record types; the total
            // counts every object seen, the other only those that carry data.
            SyncBase._totalDeserializeItemCount++;
            DeserializeId(o, method);
            if (ContainsData)
            {
                SyncBase._deserializeItemCount++;
                // Resetting before reading makes a text field absent from o.Fields end at its
                // default; for example an object that carries only code B leaves SPT_SHI_Id at 0
                // and SPT_Descr empty.
                this._SPT_SHI_Id = 0;
                this._SPT_Name = "";
                this._SPT_Descr = "";
                this._SPT_Revoked = false;
                this._SPT_ExternalId = "";
                this._SPT_NameMandatory = false;
                this._SPT_SignatureMandatory = false;
                this._SPT_RemarkMandatory = false;
                this._SPT_Default = false;
                this._SPT_SPT_Id_Main = 0;
                this._SPT_ShowSubPodTypes = false;
                this._SPT_RequireSubPodTypes = false;
                this._SPT_ExternalIdMain = "";
                // Unknown codes fall through the switch and are ignored, and assigning backing
                // fields skips RegisterChange so incoming data is not treated as a local edit.
                foreach (FieldData f in o.Fields)
                {
                    switch (f.Code)
                    {
                        case "A":
                            this._SPT_SHI_Id = SyncBase.GetInt(f.Value);
                            break;
                        case "B":
                            this._SPT_Name = f.Value;
                            break;
                        case "C":
                            this._SPT_Descr = f.Value;
                            break;
                        case "D":
                            this._SPT_ExternalId = f.Value;
                            break;
                        case "F":
                            this._SPT_NameMandatory = SyncBase.GetBool(f.Value);
                            break;
                        case "G":
                            this._SPT_SignatureMandatory = SyncBase.GetBool(f.Value);
                            break;
                        case "H":
                            this._SPT_Revoked = SyncBase.GetBool(f.Value);
                            break;
                        case "I":
                            this._SPT_RemarkMandatory = SyncBase.GetBool(f.Value);
                            break;
                        case "J":
                            this._SPT_Default = SyncBase.GetBool(f.Value);
                            break;
                        case "K":
                            this._SPT_SPT_Id_Main = SyncBase.GetInt(f.Value);
                            break;
                        case "L":
                            this._SPT_ShowSubPodTypes = SyncBase.GetBool(f.Value);
                            break;
                        case "M":
                            this._SPT_RequireSubPodTypes = SyncBase.GetBool(f.Value);
                            break;
                        case "N":
                            this._SPT_ExternalIdMain = f.Value;
                            break;
                    }
                }
            }
            // A server response clears the pending sync flag for this object.
            if (Response)
            {
                SyncRequired = false;
            }
        }

        public void SerializeV2(BinarySerializer bs, SerializeMethod method, bool includeAll, DeviceInformation os)
        {
            // Nothing at all is written unless HasChanges reports something for this method and
            // includeAll setting.
            if (HasChanges(method, includeAll))
            {
                // Saving both values lets the block be discarded afterwards if it held no data
                // items.
                long originalPosition = bs.Position;
                long originalDataItemsSerialized = bs.DataItemsSerialized;
                SerializeV2StartTable(bs);
                // The basic table data is written before any property value and SerializeChanges
                // after them, all between the start and end table markers.
                SerializeV2BasicTableData(bs, includeAll);
                SerializeV2Data(bs, 1, _SPT_SHI_Id, 0, includeAll);
                SerializeV2Data(bs, 2, _SPT_NameMandatory, false, includeAll);
                SerializeV2Data(bs, 3, _SPT_SignatureMandatory, false, includeAll);
                SerializeV2Data(bs, 4, _SPT_RemarkMandatory, false, includeAll);
                // Values are written with their PropertyNumbers tag, not in numeric order: 15 and
                // 14 follow 4, and 16 and 17 come before 13.
                SerializeV2Data(bs, 15, _SPT_PictureMandatory, false, includeAll);
                SerializeV2Data(bs, 14, _SPT_CommentMandatory, false, includeAll);
                SerializeV2Data(bs, 5, _SPT_Name, "", includeAll);
                SerializeV2Data(bs, 6, _SPT_Descr, "", includeAll);
                SerializeV2Data(bs, 7, _SPT_Revoked, false, includeAll);
                SerializeV2Data(bs, 8, _SPT_ExternalId, "", includeAll);
                SerializeV2Data(bs, 9, _SPT_Default, false, includeAll);
                SerializeV2Data(bs, 10, _SPT_SPT_Id_Main, 0, includeAll);
                SerializeV2Data(bs, 11, _SPT_ShowSubPodTypes, false, includeAll);
                SerializeV2Data(bs, 12, _SPT_RequireSubPodTypes, false, includeAll);
                // True is the default here because both pickup flags start true, unlike the other
                // flags.
                SerializeV2Data(bs, 16, _SPT_AllowBeforePickup, true, includeAll);
                SerializeV2Data(bs, 17, _SPT_AllowAfterPickup, true, includeAll);
                SerializeV2Data(bs, 13, _SPT_ExternalIdMain, "", includeAll);
                this.SerializeChanges(bs, method, os);
                SerializeV2EndTable(bs);
                // If the item counter did not move, for example still 40 before and after,
                // Position is set back so the start marker and basic table data just written are
                // dropped.
                if (bs.DataItemsSerialized == originalDataItemsSerialized)
                {
                    bs.Position = originalPosition;
                } // reset, if we have serialized nothing. by doing this we should save space in binary output
                // Only FileDiff output sets SerializedToFile; other methods leave it unchanged.
                if (method == SerializeMethod.FileDiff)
                {
                    this.SerializedToFile = true;
                }

            }
        }

        protected override void DeserializeV2(int propertyNumber, object data, DeviceInformation os)
        {
            // Every case goes through the public setter, so each value that differs from the
            // current one is registered as a change and marks the data changed.
            switch ((PropertyNumbers)propertyNumber)
            {
                case PropertyNumbers.SPT_SHI_Id:
                    // The unboxing cast throws InvalidCastException if data does not hold the
                    // expected type, and a property number outside the enum matches no case and is
                    // ignored.
                    SPT_SHI_Id = (int)data;
                    break;
                case PropertyNumbers.SPT_NameMandatory:
                    SPT_NameMandatory = (bool)data;
                    break;
                case PropertyNumbers.SPT_SignatureMandatory:
                    SPT_SignatureMandatory = (bool)data;
                    break;
                case PropertyNumbers.SPT_RemarkMandatory:
                    SPT_RemarkMandatory = (bool)data;
                    break;
                // This and the next case, along with the two pickup flags, are the only way these
                // values arrive, since the text format does not carry them.
                case PropertyNumbers.SPT_PictureMandatory:
                    SPT_PictureMandatory = (bool)data;
                    break;
                case PropertyNumbers.SPT_CommentMandatory:
                    SPT_CommentMandatory = (bool)data;
                    break;
                case PropertyNumbers.SPT_Name:
                    SPT_Name = (string)data;
                    break;
                case PropertyNumbers.SPT_Descr:
                    SPT_Descr = (string)data;
                    break;
                case PropertyNumbers.SPT_Revoked:
                    SPT_Revoked = (bool)data;
                    break;
                case PropertyNumbers.SPT_ExternalId:
                    SPT_ExternalId = (string)data;
                    break;
                case PropertyNumbers.SPT_Default:
                    SPT_Default = (bool)data;
                    break;
                case PropertyNumbers.SPT_SPT_Id_Main:
                    SPT_SPT_Id_Main = (int)data;
                    break;
                case PropertyNumbers.SPT_ShowSubPodTypes:
                    SPT_ShowSubPodTypes = (bool)data;
                    break;
                case PropertyNumbers.SPT_RequireSubPodTypes:
                    SPT_RequireSubPodTypes = (bool)data;
                    break;
                case PropertyNumbers.SPT_AllowBeforePickup:
                    SPT_AllowBeforePickup = (bool)data;
                    break;
                case PropertyNumbers.SPT_AllowAfterPickup:
                    SPT_AllowAfterPickup = (bool)data;
                    break;
                case PropertyNumbers.SPT_ExternalIdMain:
                    SPT_ExternalIdMain = (string)data;
                    break;
            }
        }
        /// <summary>
        /// This record holds no time values, so there is nothing to shift.
        /// </summary>
        public override void AdjustTimes(long ticks) { }
	}	
}
