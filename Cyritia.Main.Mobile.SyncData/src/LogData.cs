/*
 * Represents one logged value from a logger, linked to a resource and a vehicle and stamped with a
 * time. It supports two formats: Serialize and Deserialize build and read a text object tagged
 * "LDA" with fields coded A to E, while SerializeV2 and DeserializeV2 use the numbered
 * BinarySerializer path. Setters for numbered properties record a change before storing a
 * differing value. LDA_ACD_OFF_Id and LDA_ACD_Id have no numbers and appear in neither format.
 * AdjustTimes shifts LDA_Time once by a tick offset.
 */
using System;
using System.Text;

namespace Cyritia.Main.Mobile.SyncData
{
    /// <summary>
    /// En informationsrad för loggdata.
    /// </summary>
    public class LogData : SyncBase
    {
        /// <summary>
        /// A nested enum with no modifier is private to LogData. Its numbers run from 1 to 5 in
        /// declaration order and tag values in the binary format.
        /// </summary>
        enum PropertyNumbers
        {
            LDA_RES_Id = 1,
            LDA_VHC_Id,
            LDA_Logger,
            LDA_Value,
            LDA_Time
        }

        protected int _LDA_RES_Id = 0;
        protected int _LDA_VHC_Id = 0;
        protected int _LDA_ACD_OFF_Id = 0;
        protected int _LDA_ACD_Id = 0;
        protected int _LDA_Logger = 0;
        protected decimal _LDA_Value = 0;
        /// <summary>
        /// Stays at DateTime.MinValue until assigned.
        /// </summary>
        protected DateTime _LDA_Time;

        public override Tables Table { get { return Tables.LogData; } }

        /// <summary>Id, unique in local database</summary>
        public int LDA_Id
        {
            get
            {
                return XXX_Id;
            }
            set
            {
                XXX_Id = value;
            }
        }
        /// <summary>Foreign key to Resource (id for the driver responsible)</summary>
        public int LDA_RES_Id
        {
            get
            {
                return _LDA_RES_Id;
            }
            set
            {
                if (_LDA_RES_Id != value)
                {
                    RegisterChange((int)PropertyNumbers.LDA_RES_Id, value, "LDA_RES_Id");
                    _LDA_RES_Id = value;
                    SetDataChanged(true, "LDA_RES_Id");
                }
            }
        }
        /// <summary>Foreign key to Vehicle</summary>
        public int LDA_VHC_Id
        {
            get
            {
                return _LDA_VHC_Id;
            }
            set
            {
                if (_LDA_VHC_Id != value)
                {
                    RegisterChange((int)PropertyNumbers.LDA_VHC_Id, value, "LDA_VHC_Id");
                    _LDA_VHC_Id = value;
                    SetDataChanged(true, "LDA_VHC_Id");
                }
            }
        }
        /// <summary>Foreign key to Stop</summary>
        public int LDA_ACD_OFF_Id
        {
            get
            {
                return _LDA_ACD_OFF_Id;
            }
            set
            {
                // No PropertyNumbers entry exists for this property, so its setter only marks the
                // object changed and never calls RegisterChange. LDA_ACD_Id below works the same
                // way.
                if (_LDA_ACD_OFF_Id != value)
                {
                    _LDA_ACD_OFF_Id = value;
                    SetDataChanged(true, "LDA_ACD_OFF_Id");
                }
            }
        }
        /// <summary>Foreign key to Stop</summary>
        public int LDA_ACD_Id
        {
            get
            {
                return _LDA_ACD_Id;
            }
            set
            {
                if (_LDA_ACD_Id != value)
                {
                    _LDA_ACD_Id = value;
                    SetDataChanged(true, "LDA_ACD_Id");
                }
            }
        }
        /// <summary>Logger id</summary>
        public int LDA_Logger
        {
            get
            {
                return _LDA_Logger;
            }
            set
            {
                if (_LDA_Logger != value)
                {
                    RegisterChange((int)PropertyNumbers.LDA_Logger, value, "LDA_Logger");
                    _LDA_Logger = value;
                    SetDataChanged(true, "LDA_Logger");
                }
            }
        }
        /// <summary>Logged data value</summary>
        public decimal LDA_Value
        {
            get
            {
                return _LDA_Value;
            }
            set
            {
                if (_LDA_Value != value)
                {
                    RegisterChange((int)PropertyNumbers.LDA_Value, value, "LDA_Value");
                    _LDA_Value = value;
                    SetDataChanged(true, "LDA_Value");
                }
            }
        }
        /// <summary>Date and time for logging</summary>
        public DateTime LDA_Time
        {
            get
            {
                return _LDA_Time;
            }
            set
            {
                if (_LDA_Time != value)
                {
                    RegisterChange((int)PropertyNumbers.LDA_Time, value, "LDA_Time");
                    _LDA_Time = value;
                    SetDataChanged(true, "LDA_Time");
                }
            }
        }

       public string Serialize(SerializeMethod method)
        {
            // An object that is neither a response nor in need of syncing produces an empty
            // string.
            if (!this.Response && !this.SyncRequired)
            {
                return "";
            }
            // For ToServer the call also returns an empty string when
            // CheckForLastSerilizeTimeAndSetTime returns false.
            if (method == SerializeMethod.ToServer)
            {
                if (!CheckForLastSerilizeTimeAndSetTime())
                {
                    return "";
                }
            }
            StringBuilder buf = new StringBuilder();
            SyncBase.StartObject(buf, "LDA");
            SerializeId(buf);
            // Field values are written only when ContainsData is true; otherwise only the output
            // of SerializeId goes out. Codes A to E must stay in step with the switch in
            // Deserialize.
            if (this.ContainsData)
            {
                SyncBase.AddField(buf, "A", this.LDA_RES_Id);
                SyncBase.AddField(buf, "B", this.LDA_VHC_Id);
                SyncBase.AddField(buf, "C", this.LDA_Logger);
                // D is the only field written through the instance AddField rather than the static
                // SyncBase.AddField.
                this.AddField(buf, "D", LDA_Value);
                SyncBase.AddField(buf, "E", LDA_Time);
            }
            SyncBase.EndObject(buf);
            return buf.ToString();
        }

        public bool Deserialize(SyncBase.ObjectData o, SerializeMethod method)
        {
            // Every call counts toward _totalDeserializeItemCount, but only calls carrying data
            // count toward _deserializeItemCount.
            _totalDeserializeItemCount++;
            DeserializeId(o, method);
            if (this.ContainsData)
            {
                _deserializeItemCount++;
                // Fields are reset first, so any code missing from o.Fields ends up at its default
                // rather than keeping the previous value. For example, an object with only A and E
                // leaves the vehicle, logger and value at 0.
                this._LDA_RES_Id = 0;
                this._LDA_VHC_Id = 0;
                this._LDA_Logger = 0;
                this._LDA_Value = 0;
                this._LDA_Time = new DateTime();
                // Values go straight into the backing fields and bypass the setters, so this path
                // records no changes and does not mark the object changed. Unknown codes are
                // ignored.
                foreach (SyncBase.FieldData f in o.Fields)
                {
                    switch (f.Code)
                    {
                        case "A":
                            _LDA_RES_Id = GetInt(f.Value);
                            break;
                        case "B":
                            _LDA_VHC_Id = GetInt(f.Value);
                            break;
                        case "C":
                            _LDA_Logger = GetInt(f.Value);
                            break;
                        case "D":
                            _LDA_Value = GetDecimal(f.Value);
                            break;
                        case "E":
                            _LDA_Time = GetDateTime(f.Value);
                            break;
                    }
                }
            }
            // A response clears SyncRequired, and the method always returns true.
            if (this.Response)
            {
                this.SyncRequired = false;
            }
            return true;
        }

        public void SerializeV2(BinarySerializer bs, SerializeMethod method, bool includeAll, DeviceInformation os)
        {
            // Same layout as the other SerializeV2 methods: nothing is written unless HasChanges
            // is true, and an entry that adds no data items is rolled back to pos.
            if (HasChanges(method, includeAll))
            {
                long pos = bs.Position;
                long di = bs.DataItemsSerialized;
                SerializeV2StartTable(bs);
                SerializeV2BasicTableData(bs, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.LDA_RES_Id, LDA_RES_Id, 0, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.LDA_VHC_Id, LDA_VHC_Id, 0, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.LDA_Logger, LDA_Logger, 0, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.LDA_Value, LDA_Value, 0, includeAll);
                // The time uses the overload that takes includeAll and device information rather
                // than a default value.
                SerializeV2Data(bs, (int)PropertyNumbers.LDA_Time, LDA_Time, includeAll, os);
                SerializeChanges(bs, method, os);
                SerializeV2EndTable(bs);
                if (bs.DataItemsSerialized == di)
                {
                    bs.Position = pos;
                }
                if (method == SerializeMethod.FileDiff)
                {
                    SerializedToFile = true;
                }
            }
        }

        protected override void DeserializeV2(int propertyNumber, object data, DeviceInformation os)
        {
            // Assigns through the setters, so received values are recorded like local edits;
            // numbers without a case are ignored.
            switch ((PropertyNumbers)propertyNumber)
            {
                case PropertyNumbers.LDA_RES_Id:
                    LDA_RES_Id = (int)data;
                    break;
                case PropertyNumbers.LDA_VHC_Id:
                    LDA_VHC_Id = (int)data;
                    break;
                case PropertyNumbers.LDA_Logger:
                    LDA_Logger = (int)data;
                    break;
                case PropertyNumbers.LDA_Value:
                    LDA_Value = (decimal)data;
                    break;
                case PropertyNumbers.LDA_Time:
                    LDA_Time = NewDateIfNull(data);
                    break;
            }
        }

        public override void AdjustTimes(long ticks)
        {
            // AdjustedTimes ensures the offset is applied at most once, so a second call with the
            // same ticks leaves LDA_Time where the first call left it.
            if (!AdjustedTimes)
            {
                this.LDA_Time = this.LDA_Time.AddTicks(ticks);
                AdjustedTimes = true;
            }
        }
    }
}
