/*
 * Holds one scan event for a shipment, with status, hub, resource and vehicle ids, a log time, a
 * position and a comment, and carries it over two sync formats. The letter-coded V1 text format
 * writes and reads only part of the fields, assigning backing fields directly on read and raising
 * a single SetDataChanged at the end. The numbered V2 binary format covers all fifteen numbered
 * properties and reads them through their change-tracking setters. The two ACD ids and
 * ExternalShipmentId appear in neither format, and AdjustTimes shifts the log time once.
 */
using System;
using System.Text;
using Cyritia.Main.Mobile;

namespace Cyritia.Main.Mobile.SyncData
{
    public class ShipmentScan : SyncBase, IShipmentPodParent
    {
        /// <summary>
        /// Each setter passes the same number as a literal, so these values and the setters must
        /// stay in step.
        /// </summary>
        public enum PropertyNumbers
        {
            SHL_SHI_Id=1,
            SHL_SHP_Id=2,
            SHL_SHS_Id=3,
            SHL_HUB_Id=4,
            SHL_RES_OFF_Id=5,
            SHL_RES_Id=6,
            SHL_VHC_OFF_Id=7,
            SHL_VHC_Id=8,
            SHL_Departure=9,
            SHL_Undo=10,
            SHL_ExternalId=11,
            SHL_LogTime=12,
            SHL_Latitude=13,
            SHL_Longitude=14,
            SHL_Comment=15
        }

        /// <summary>
        /// These two fields have no property number and are written by neither serializer below.
        /// </summary>
        protected int _SHL_ACD_OFF_Id;
        protected int _SHL_ACD_Id;
        protected int _SHL_SHI_Id;
        protected int _SHL_SHP_Id;
		protected int _SHL_SHS_Id;
		protected int _SHL_HUB_Id;
		protected int _SHL_RES_OFF_Id;
        protected int _SHL_RES_Id;
        protected int _SHL_VHC_OFF_Id;
        protected int _SHL_VHC_Id;
		protected bool _SHL_Departure;
		protected bool _SHL_Undo;
        protected string _SHL_ExternalId = "";
		protected DateTime _SHL_LogTime;
        protected decimal _SHL_Latitude;
        protected decimal _SHL_Longitude;
        protected string _SHL_Comment = "";

        public override Tables Table { get { return Tables.ShipmentScan; } }

        public Shipment Shipment { get; set; }
        public ShipmentPod ShipmentPod { get; set; }

        public int SHL_Id { get { return XXX_Id; } set { XXX_Id = value; } }
        public int SHL_SHI_Id { get { return _SHL_SHI_Id; }
            // Setters skip equal values; for a change, RegisterChange sees the old field, then the
            // field is set and SetDataChanged raised.
            set { if (_SHL_SHI_Id != value) { RegisterChange(1, value, "SHL_SHI_Id"); _SHL_SHI_Id = value; SetDataChanged(true, "SHL_SHI_Id"); } } }
        public int SHL_SHP_Id { get { return _SHL_SHP_Id; }
            set { if (_SHL_SHP_Id != value) { RegisterChange(2, value, "SHL_SHP_Id"); _SHL_SHP_Id = value; SetDataChanged(true, "SHL_SHP_Id"); } } }
		public int SHL_SHS_Id { get { return _SHL_SHS_Id; }
			set { if (_SHL_SHS_Id != value) { RegisterChange(3, value, "SHL_SHS_Id"); _SHL_SHS_Id = value; SetDataChanged(true, "SHL_SHS_Id"); } } }
		public int SHL_HUB_Id { get { return _SHL_HUB_Id; }
			set { if (_SHL_HUB_Id != value) { RegisterChange(4, value, "SHL_HUB_Id"); _SHL_HUB_Id = value; SetDataChanged(true, "SHL_HUB_Id"); } } }
		public int SHL_RES_OFF_Id { get { return _SHL_RES_OFF_Id; }
			set { if (_SHL_RES_OFF_Id != value) { RegisterChange(5, value, "SHL_RES_OFF_Id"); _SHL_RES_OFF_Id = value; SetDataChanged(true, "SHL_RES_OFF_Id"); } } }
        public int SHL_RES_Id { get { return _SHL_RES_Id; }
            set { if (_SHL_RES_Id != value) { RegisterChange(6, value, "SHL_RES_Id"); _SHL_RES_Id = value; SetDataChanged(true, "SHL_RES_Id"); } } }
        public int SHL_VHC_OFF_Id { get { return _SHL_VHC_OFF_Id; }
            set { if (_SHL_VHC_OFF_Id != value) { RegisterChange(7, value, "SHL_VHC_OFF_Id"); _SHL_VHC_OFF_Id = value; SetDataChanged(true, "SHL_VHC_OFF_Id"); } } }
        public int SHL_VHC_Id { get { return _SHL_VHC_Id; }
            set { if (_SHL_VHC_Id != value) { RegisterChange(8, value, "SHL_VHC_Id"); _SHL_VHC_Id = value; SetDataChanged(true, "SHL_VHC_Id"); } } }
		public bool SHL_Departure { get { return _SHL_Departure; }
			set { if (_SHL_Departure != value) { RegisterChange(9, value, "SHL_Departure"); _SHL_Departure = value; SetDataChanged(true, "SHL_Departure"); } } }
		public bool SHL_Undo { get { return _SHL_Undo; }
			set { if (_SHL_Undo != value) { RegisterChange(10, value, "SHL_Undo"); _SHL_Undo = value; SetDataChanged(true, "SHL_Undo"); } } }
        public string SHL_ExternalId { get { return _SHL_ExternalId; }
            set { if (_SHL_ExternalId != value) { RegisterChange(11, value, "SHL_ExternalId"); _SHL_ExternalId = value; SetDataChanged(true, "SHL_ExternalId"); } } }
		public DateTime SHL_LogTime { get { return _SHL_LogTime; }
			set { if (_SHL_LogTime != value) { RegisterChange(12, value, "SHL_LogTime"); _SHL_LogTime = value; SetDataChanged(true, "SHL_LogTime"); } } }
        public decimal SHL_Latitude { get { return _SHL_Latitude; }
            set { if (_SHL_Latitude != value) { RegisterChange(13, value, "SHL_Latitude"); _SHL_Latitude = value; SetDataChanged(true, "SHL_Latitude"); } } }
        public decimal SHL_Longitude { get { return _SHL_Longitude; }
            set { if (_SHL_Longitude != value) { RegisterChange(14, value, "SHL_Longitude"); _SHL_Longitude = value; SetDataChanged(true, "SHL_Longitude"); } } }
        public string SHL_Comment { get { return _SHL_Comment; }
            set { if (_SHL_Comment != value) { RegisterChange(15, value, "SHL_Comment"); _SHL_Comment = value; SetDataChanged(true, "SHL_Comment"); } } }

        public int SHL_ACD_OFF_Id {
            get { return _SHL_ACD_OFF_Id; }
            // Only the data-changed flag is raised here, so a change to either ACD id is never
            // passed to RegisterChange.
            set { if (_SHL_ACD_OFF_Id != value) { _SHL_ACD_OFF_Id = value; SetDataChanged(true, "SHL_ACD_OFF_Id"); } }
        }
        public int SHL_ACD_Id {
            get { return _SHL_ACD_Id; }
            set { if (_SHL_ACD_Id != value) { _SHL_ACD_Id = value; SetDataChanged(true, "SHL_ACD_Id"); } }
        }
      
        /// <summary>
        /// Plain value with no change tracking.
        /// </summary>
        public string ExternalShipmentId { get; set; }

        #region V1

        public string Serialize(SerializeMethod method)
        {
            // Nothing is written unless the object is a response or needs sync, with File output
            // exempt; an empty string is returned instead.
            if (!Response && !SyncRequired && method != SerializeMethod.File) return "";

            // The time check is reached only for ToServer output that passed the first test, and a
            // false result also gives an empty string.
            if (method == SerializeMethod.ToServer && !CheckForLastSerilizeTimeAndSetTime()) return "";

            var b = new StringBuilder();

            StartObject(b, "SHL");

            // The id is written even when no data fields follow, so a bare object still names its
            // record.
            SerializeId(b);

            // Codes run A to M without F, and latitude, longitude and comment have none, so V1
            // carries twelve properties; Deserialize must use the same letters.
            if (ContainsData || method == SerializeMethod.File)
            {
                AddField(b, "A", SHL_SHI_Id);
                AddField(b, "B", SHL_SHP_Id);

                AddField(b, "C", SHL_RES_OFF_Id);
                AddField(b, "D", SHL_RES_Id);

                AddField(b, "E", SHL_LogTime);

                AddField(b, "G", SHL_SHS_Id);
                AddField(b, "H", SHL_HUB_Id);

                AddField(b, "I", SHL_VHC_OFF_Id);
                AddField(b, "J", SHL_VHC_Id);

                AddField(b, "K", SHL_Departure);
                AddField(b, "L", SHL_ExternalId);
                AddField(b, "M", SHL_Undo);
            }

            EndObject(b);

            return b.ToString();
        }

        public void Deserialize(ObjectData o, SerializeMethod method)
        {
           // This counts every object read, while _deserializeItemCount below counts only those
           // whose fields are applied.
           _totalDeserializeItemCount++;

            DeserializeId(o, method);

            if (ContainsData || method == SerializeMethod.File)
            {
                _deserializeItemCount++;


                // SHS and HUB are reset here too, so when their codes are missing they end as zero.
                _SHL_SHI_Id = 0;
                // Values are reset and then set through the backing fields, bypassing the setters,
                // so RegisterChange never runs; with only A=5 present, SHI ends as 5 and every
                // other id as 0.
                _SHL_SHP_Id = 0;

                _SHL_SHS_Id = 0;
                _SHL_HUB_Id = 0;

                _SHL_RES_OFF_Id = 0;
                _SHL_RES_Id = 0;

                _SHL_VHC_OFF_Id = 0;
                _SHL_VHC_Id = 0;

                _SHL_Departure = false;
                _SHL_Undo = false;

                _SHL_ExternalId = "";

                // Latitude, longitude and comment are neither reset nor read here, so they keep
                // whatever values they held before.
                _SHL_LogTime = new DateTime();


                // A repeated code overwrites the earlier value, and codes with no case are
                // skipped.
                foreach (var field in o.Fields)
                {

                    switch (field.Code)
                    { 
                        case "A": _SHL_SHI_Id = GetInt(field.Value); break;
                        case "B": _SHL_SHP_Id = GetInt(field.Value); break;
                         
                        case "C": _SHL_RES_OFF_Id = GetInt(field.Value); break;
                        case "D": _SHL_RES_Id = GetInt(field.Value); break;
                          
                        case "E": _SHL_LogTime = GetDateTime(field.Value); break;
                         
                        case "G": _SHL_SHS_Id = GetInt(field.Value); break;
                        case "H": _SHL_HUB_Id = GetInt(field.Value); break;
                            
                        case "I": _SHL_VHC_OFF_Id = GetInt(field.Value); break;
                        case "J": _SHL_VHC_Id = GetInt(field.Value); break;
                          
                        case "K": _SHL_Departure = GetBool(field.Value); break;
                        // L takes the raw text without conversion.
                        case "L": _SHL_ExternalId = field.Value; break;
                            
                        case "M": _SHL_Undo = GetBool(field.Value); break;

                    }

                }
                 
            }
             
            // Only a response clears SyncRequired; other deserialized objects keep their flag.
            if (Response) SyncRequired = false;

            // One notice named Deserialize stands for all the fields read above, and it is raised
            // even when no fields were applied.
            SetDataChanged(true, "Deserialize");
        }

        #endregion

        #region V2

        public void SerializeV2(BinarySerializer bs, SerializeMethod method, bool includeAll, DeviceInformation os)
        {
            // Without changes the table is not even opened, and there are no child tables to
            // write.
            if(HasChanges(method, includeAll))
            {
                // The position and count are saved so that, if the count is unchanged after all
                // the writes, the table is rewound away.
                long pos = bs.Position, data = bs.DataItemsSerialized;
                SerializeV2StartTable(bs);
                SerializeV2BasicTableData(bs, includeAll);
                // Each property goes with its default for comparison, except the log time, which
                // uses the overload taking the device information.
                SerializeV2Data(bs, (int)PropertyNumbers.SHL_SHI_Id, SHL_SHI_Id, 0, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.SHL_SHP_Id, SHL_SHP_Id, 0, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.SHL_SHS_Id, SHL_SHS_Id, 0, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.SHL_HUB_Id, SHL_HUB_Id, 0, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.SHL_RES_OFF_Id, SHL_RES_OFF_Id, 0, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.SHL_RES_Id, SHL_RES_Id, 0, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.SHL_VHC_OFF_Id, SHL_VHC_OFF_Id, 0, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.SHL_VHC_Id, SHL_VHC_Id, 0, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.SHL_Departure, SHL_Departure, false, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.SHL_Undo, SHL_Undo, false, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.SHL_ExternalId, SHL_ExternalId, "", includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.SHL_LogTime, SHL_LogTime, includeAll, os);
                SerializeV2Data(bs, (int)PropertyNumbers.SHL_Latitude, SHL_Latitude, 0, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.SHL_Longitude, SHL_Longitude, 0, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.SHL_Comment, SHL_Comment, "", includeAll);

                SerializeChanges(bs, method, os);
                SerializeV2EndTable(bs);
                
                if (bs.DataItemsSerialized == data) bs.Position = pos;
                // SerializedToFile is set only when there were changes, so for FileDiff with no
                // changes the flag keeps its previous value.
                if (method == SerializeMethod.FileDiff) SerializedToFile = true;
            }
        }
    
        protected override void DeserializeV2(int propertyNumber, object data, DeviceInformation os)
        {
            // Boxed values are unboxed to the exact property type, so a boxed int sent for
            // latitude would throw, since unboxing needs a decimal; the setters then record each
            // value as a change.
            switch ((PropertyNumbers)propertyNumber)
            {
                case PropertyNumbers.SHL_SHI_Id: SHL_SHI_Id = (int)data; break;
                case PropertyNumbers.SHL_SHP_Id: SHL_SHP_Id = (int)data; break;
                case PropertyNumbers.SHL_SHS_Id: SHL_SHS_Id = (int)data; break;
                case PropertyNumbers.SHL_HUB_Id: SHL_HUB_Id = (int)data; break;
                case PropertyNumbers.SHL_RES_OFF_Id: SHL_RES_OFF_Id = (int)data; break;
                case PropertyNumbers.SHL_RES_Id: SHL_RES_Id = (int)data; break;
                case PropertyNumbers.SHL_VHC_OFF_Id: SHL_VHC_OFF_Id = (int)data; break;
                case PropertyNumbers.SHL_VHC_Id: SHL_VHC_Id = (int)data; break;
                case PropertyNumbers.SHL_Departure: SHL_Departure = (bool)data; break;
                case PropertyNumbers.SHL_Undo: SHL_Undo = (bool)data; break;
                case PropertyNumbers.SHL_ExternalId: SHL_ExternalId = (string)data; break;
                case PropertyNumbers.SHL_LogTime: SHL_LogTime = NewDateIfNull(data); break;
                case PropertyNumbers.SHL_Latitude: SHL_Latitude = (decimal)data; break;
                case PropertyNumbers.SHL_Longitude: SHL_Longitude = (decimal)data; break;
                case PropertyNumbers.SHL_Comment: SHL_Comment = (string)data; break;
                default: break;
            }
        }

        public override void AdjustTimes(long ticks)
        {
            // The shift runs once per object: with ticks of -18,000,000,000 (minus 30 minutes), a
            // log time of 12:00 becomes 11:30 and later calls leave it. The setter registers the
            // new time as a change.
            if (AdjustedTimes) return;
            
            SHL_LogTime = SHL_LogTime.AddTicks(ticks);
            
            AdjustedTimes = true;
        }

        #endregion

    }
}
