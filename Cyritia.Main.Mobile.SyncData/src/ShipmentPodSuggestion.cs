/*
 * Holds one suggestion record linked to a shipment through SPS_SHI_Id, with a name and a revoked
 * flag, and moves it through the sync layer inherited from SyncBase. Each setter ignores an
 * unchanged value; otherwise it registers the change under its PropertyNumbers value, stores the
 * field and flags the data as changed. Serialize and Deserialize handle the text object tagged
 * "SPS" with one-letter field codes, while SerializeV2 and DeserializeV2 handle the binary form
 * keyed by property number. Text deserialization writes fields directly, but binary
 * deserialization goes through the setters and so records changes.
 */
using System.Text;
using Cyritia.Main.Mobile.SyncData;

namespace Cyritia.Main.Mobile.SyncData
{   
    // Base structure  
    public class ShipmentPodSuggestion : SyncBase, IShipmentParent
    {
        // --------- Enums ------------------
        public enum PropertyNumbers
        {
            /// <summary>
            /// SerializeV2 writes these tags as literal numbers while DeserializeV2 maps them back
            /// through this enum, so both sides must keep the same values.
            /// </summary>
            SPS_SHI_Id = 1,
            SPS_Name = 2,
            SPS_Revoked = 3,
        }

        // --------- Members ----------------
        protected int _SPS_SHI_Id = 0;
        /// <summary>
        /// These initial values match what Deserialize resets to and what SerializeV2 passes as
        /// each field's default.
        /// </summary>
        protected string _SPS_Name = "";
        protected bool _SPS_Revoked = false;

        // --------- Base members and functions ----------------
        // Basic data and functions
        public override Tables Table
        {
            get { return Tables.ShipmentPodSuggestion; }
        }

        public Shipment Shipment { get; set; }

        public int SPS_Id
        {
            get { return XXX_Id; }
            set { XXX_Id = value; }
        }
        public int SPS_SHI_Id
        {
            get { return _SPS_SHI_Id; }
            set 
            { 
                if (_SPS_SHI_Id != value)
                {
                    // RegisterChange runs before the field is assigned, and the equality check
                    // means assigning the current value records nothing.
                    RegisterChange((int)PropertyNumbers.SPS_SHI_Id, value, "SPS_SHI_Id");
                    _SPS_SHI_Id = value;
                    SetDataChanged(true, "SPS_SHI_Id");
                } 
            }
        }
        public string SPS_Name
        {
            get { return _SPS_Name; }
            set 
            { 
                if (_SPS_Name != value)
                {
                    RegisterChange((int)PropertyNumbers.SPS_Name, value, "SPS_Name");
                    _SPS_Name = value;
                    SetDataChanged(true, "SPS_Name");
                } 
            }
        }
        public bool SPS_Revoked
        {
            get { return _SPS_Revoked; }
            set 
            { 
                if (_SPS_Revoked != value)
                {
                    RegisterChange((int)PropertyNumbers.SPS_Revoked, value, "SPS_Revoked");
                    _SPS_Revoked = value;
                    SetDataChanged(true, "SPS_Revoked");
                } 
            }
        }

        public string Serialize(SerializeMethod method)
        {
            // With no server response and no pending sync there is nothing to send, so an empty
            // string is returned; File output skips this check.
            if (!this.Response && !SyncRequired && method != SerializeMethod.File)
            {
                return "";
            }
            else if (method == SerializeMethod.ToServer)
            {
                // Sends to the server are also gated: when this check returns false the object is
                // left out with an empty string.
                if (!this.CheckForLastSerilizeTimeAndSetTime())
                {
                    return "";
                }
            }
            StringBuilder s = new StringBuilder();
            SyncBase.StartObject(s, "SPS");
            SerializeId(s);
            // Without data only the id is written, unless writing to a file. The codes used are A,
            // B and D, with no C.
            if (ContainsData || method == SerializeMethod.File)
            {
                AddField(s, "A", this.SPS_SHI_Id);
                AddField(s, "B", this.SPS_Name);
                AddField(s, "D", this.SPS_Revoked);
            }
            SyncBase.EndObject(s);

            return s.ToString();
        }

        public void Deserialize(ObjectData o, SerializeMethod method)
        {
            SyncBase._totalDeserializeItemCount++;
            DeserializeId(o, method);
            if (ContainsData)
            {
                SyncBase._deserializeItemCount++;
                // Resetting first means a code missing from o.Fields leaves its default rather
                // than an old value, and unknown codes are ignored. Writing the fields directly
                // bypasses RegisterChange, so incoming data is not recorded as a local change.
                this._SPS_SHI_Id = 0;
                this._SPS_Name = "";
                this._SPS_Revoked = false;
                foreach (FieldData f in o.Fields)
                {
                    switch (f.Code)
                    {
                        case "A":
                            this._SPS_SHI_Id = SyncBase.GetInt(f.Value);
                            break;
                        case "B":
                            this._SPS_Name = f.Value;
                            break;
                        case "D":
                            this._SPS_Revoked = SyncBase.GetBool(f.Value);
                            break;
                    }
                }
            }
            // A response from the server settles the pending sync for this object.
            if (Response)
            {
                SyncRequired = false;
            }
        }

        public void SerializeV2(BinarySerializer bs, SerializeMethod method, bool includeAll, DeviceInformation os)
        {
            if (HasChanges(method, includeAll))
            {
                // Position and item count are saved so the whole block can be dropped below if no
                // data item ends up written.
                long originalPosition = bs.Position;
                long originalDataItemsSerialized = bs.DataItemsSerialized;
                SerializeV2StartTable(bs);
                SerializeV2BasicTableData(bs, includeAll);
                SerializeV2Data(bs, 1, _SPS_SHI_Id, 0, includeAll);
                SerializeV2Data(bs, 2, _SPS_Name, "", includeAll);
                SerializeV2Data(bs, 3, _SPS_Revoked, false, includeAll);
                this.SerializeChanges(bs, method, os);
                SerializeV2EndTable(bs);
                if (bs.DataItemsSerialized == originalDataItemsSerialized)
                {
                    bs.Position = originalPosition;
                } // reset, if we have serialized nothing. by doing this we should save space in binary output
                // Only FileDiff output marks the object as written to file.
                if (method == SerializeMethod.FileDiff)
                {
                    this.SerializedToFile = true;
                }
                    
            }
        }

        protected override void DeserializeV2(int propertyNumber, object data, DeviceInformation os)
        {
            switch ((PropertyNumbers)propertyNumber)
            {
                case PropertyNumbers.SPS_SHI_Id:
                    // Values pass through the public setters, so each differing value is
                    // registered as a change; the unboxing cast throws InvalidCastException if
                    // data has another type, and unknown numbers are ignored.
                    SPS_SHI_Id = (int)data;
                    break;
                case PropertyNumbers.SPS_Name:
                    SPS_Name = (string)data;
                    break;
                case PropertyNumbers.SPS_Revoked:
                    SPS_Revoked = (bool)data;
                    break;
            }
        }
        /// <summary>
        /// This record has no time values, so there is nothing to shift.
        /// </summary>
        public override void AdjustTimes(long ticks) { }
	}	
}
