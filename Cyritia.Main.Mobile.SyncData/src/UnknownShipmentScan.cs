/*
 * Holds one synced scan record: ids, departure and undo flags, freight bill, external id, log
 * time, coordinates and a comment. Each public setter acts only when the value really changes; it
 * first records the change under the property's number and then marks the object changed, so edits
 * can later be sent as changes. Two wire formats are supported. Serialize and Deserialize use a
 * text format keyed by single-letter field codes. SerializeV2 and DeserializeV2 use a binary
 * format keyed by PropertyNumbers. Base-class flags such as Response, SyncRequired, ContainsData
 * and AdjustedTimes decide what gets written and whether times are shifted.
 */
namespace Cyritia.Main.Mobile.SyncData
{
    using System;
    using System.Text;

    /// <summary>
    /// Implements IShipmentPodParent so the scan can point at a ShipmentPod; that link lives only
    /// in memory and neither serializer writes it.
    /// </summary>
    public class UnknownShipmentScan : SyncBase, IShipmentPodParent
    {
        #region Property numbers

        /// <summary>
        /// These numbers identify properties both in RegisterChange and in the V2 binary stream.
        /// Values run on from 1, so USS_Comment is 15. Inserting or reordering members would
        /// renumber later ones, and existing serialized data would then map to the wrong
        /// properties.
        /// </summary>
        public enum PropertyNumbers
        {
            USS_SHP_Id = 1,
            USS_DST_Id,
            USS_HUB_Id,
            USS_RES_OFF_Id,
            USS_RES_Id,
            USS_VHC_OFF_Id,
            USS_VHC_Id,
            USS_Departure,
            USS_Undo,
            USS_FreightBill,
            USS_ExternalId,
            USS_LogTime,
            USS_Latitude,
            USS_Longitude,
            USS_Comment
        }

        #endregion Property numbers

        #region Data

        /// <summary>
        /// These are the backing fields for the public properties. The text Deserialize writes them
        /// directly, which skips change registration.
        /// </summary>
        protected int _USS_SHP_Id;
        protected int _USS_DST_Id;
        protected int _USS_HUB_Id;
        protected int _USS_RES_OFF_Id;
        protected int _USS_RES_Id;
        protected int _USS_VHC_OFF_Id;
        protected int _USS_VHC_Id;
        protected int _USS_ACD_OFF_Id;
        protected int _USS_ACD_Id;
        protected bool _USS_Departure;
        protected bool _USS_Undo;
        /// <summary>
        /// Strings start as empty rather than null, so the setters' comparisons and the serializers
        /// see "" until something is assigned.
        /// </summary>
        protected string _USS_FreightBill = "";
        protected string _USS_ExternalId = "";
        protected System.DateTime _USS_LogTime;
        protected decimal _USS_Latitude;
        protected decimal _USS_Longitude;
        protected string _USS_Comment = "";

        #endregion Data

        #region Table implementation

        /// <summary>
        /// Reports which table this record belongs to, so the shared base logic can tell record
        /// types apart.
        /// </summary>
        public override Tables Table
        {
            get { return Tables.UnknownShipmentScan; }
        }

        #endregion Table implementation

        #region IShipmentPodParent implementation

        public ShipmentPod ShipmentPod { get; set; }

        #endregion IShipmentPodParent implementation

        #region Serialize / Deserialize

        /// <summary>
        /// Produces the text form of the record, or "" when there is nothing to send. Unless the
        /// method is File, the record is skipped if it is neither a response nor awaiting sync. For
        /// ToServer it is also skipped when CheckForLastSerilizeTimeAndSetTime returns false.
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

            StringBuilder sb = new StringBuilder();
            // Frames the record under the tag "USS"; EndObject below closes the same frame.
            StartObject(sb, "USS");

            // The id is written even when no field block follows, so the receiver can still
            // identify the record.
            SerializeId(sb);

            // Field values are written only when ContainsData is set or when writing to a file;
            // otherwise the output carries just the id.
            if (ContainsData || method == SerializeMethod.File)
            {
                // These letter codes must match the cases in Deserialize, or a value written under
                // one code would be read into a different field.
                AddField(sb, "A", USS_SHP_Id);
                AddField(sb, "B", USS_DST_Id);
                AddField(sb, "C", USS_HUB_Id);
                AddField(sb, "D", USS_RES_OFF_Id);
                AddField(sb, "E", USS_RES_Id);
                AddField(sb, "F", USS_VHC_OFF_Id);
                AddField(sb, "G", USS_VHC_Id);
                AddField(sb, "H", USS_Departure);
                AddField(sb, "I", USS_FreightBill);
                AddField(sb, "J", USS_ExternalId);
                AddField(sb, "K", USS_LogTime);
                AddField(sb, "M", USS_Undo);
            }


            EndObject(sb);

            return sb.ToString();
        }

        /// <summary>
        /// Reads a text-format record. The id is read first. When data is present, the fields are
        /// reset and then filled from whichever codes appear; codes that are not listed are
        /// ignored.
        /// </summary>
        public void Deserialize(ObjectData o, SerializeMethod method)
        {
            // The total counter rises on every call, while _deserializeItemCount rises only for
            // records that carry data.
            _totalDeserializeItemCount++;
            DeserializeId(o, method);

            if (ContainsData || method == SerializeMethod.File)
            {
                _deserializeItemCount++;
                // The reset makes a field missing from the input end up as 0, false or "", instead
                // of keeping its earlier value.
                _USS_SHP_Id = 0;
                _USS_DST_Id = 0;
                _USS_HUB_Id = 0;
                _USS_RES_OFF_Id = 0;
                _USS_RES_Id = 0;
                _USS_VHC_OFF_Id = 0;
                _USS_VHC_Id = 0;
                _USS_Departure = false;
                _USS_Undo = false;
                _USS_FreightBill = "";
                _USS_ExternalId = "";
                _USS_LogTime = default(DateTime);
                // Values go straight into the fields rather than through the setters, so reading a
                // record registers no changes.
                foreach (FieldData fd in o.Fields)
                {
                    switch (fd.Code)
                    {
                        case "A": _USS_SHP_Id = GetInt(fd.Value); break;
                        case "B": _USS_DST_Id = GetInt(fd.Value); break;
                        case "C": _USS_HUB_Id = GetInt(fd.Value); break;
                        case "D": _USS_RES_OFF_Id = GetInt(fd.Value); break;
                        case "E": _USS_RES_Id = GetInt(fd.Value); break;
                        case "F": _USS_VHC_OFF_Id = GetInt(fd.Value); break;
                        case "G": _USS_VHC_Id = GetInt(fd.Value); break;
                        case "H": _USS_Departure = GetBool(fd.Value); break;
                        case "I": _USS_FreightBill = fd.Value; break;
                        case "J": _USS_ExternalId = fd.Value; break;
                        case "K": _USS_LogTime = GetDateTime(fd.Value); break;
                        case "M": _USS_Undo = GetBool(fd.Value); break;
                    }
                }
            }

            // When this record is a response, SyncRequired is cleared.
            if (Response)
            {
                SyncRequired = false;
            }

            // The object is marked changed after every deserialization, even when only the id was
            // read.
            SetDataChanged(true, "Deserialize");
        }

        #endregion Serialize / Deserialize

        #region Properties

        /// <summary>
        /// USS_Id simply aliases the base XXX_Id, so both names read and write the same value.
        /// </summary>
        public int USS_Id
        {
            get { return base.XXX_Id; }
            set { base.XXX_Id = value; }
        }

        /// <summary>
        /// Every setter below follows this pattern. For example, setting 5 when the field already
        /// holds 5 does nothing. Setting 7 registers change number 1 with value 7 while the old
        /// value is still in place, then stores 7 and marks the object changed.
        /// </summary>
        public int USS_SHP_Id
        {
            get { return _USS_SHP_Id; }
            set
            {
                if (_USS_SHP_Id != value)
                {
                    RegisterChange((int)PropertyNumbers.USS_SHP_Id, value, "USS_SHP_Id");
                    _USS_SHP_Id = value;
                    SetDataChanged(true, "USS_SHP_Id");
                }
            }
        }

        public int USS_DST_Id
        {
            get { return _USS_DST_Id; }
            set
            {
                if (_USS_DST_Id != value)
                {
                    RegisterChange((int)PropertyNumbers.USS_DST_Id, value, "USS_DST_Id");
                    _USS_DST_Id = value;
                    SetDataChanged(true, "USS_DST_Id");
                }
            }
        }

        public int USS_HUB_Id
        {
            get { return _USS_HUB_Id; }
            set
            {
                if (_USS_HUB_Id != value)
                {
                    RegisterChange((int)PropertyNumbers.USS_HUB_Id, value, "USS_HUB_Id");
                    _USS_HUB_Id = value;
                    SetDataChanged(true, "USS_HUB_Id");
                }
            }
        }

        public int USS_RES_OFF_Id
        {
            get { return _USS_RES_OFF_Id; }
            set
            {
                if (_USS_RES_OFF_Id != value)
                {
                    RegisterChange((int)PropertyNumbers.USS_RES_OFF_Id, value, "USS_RES_OFF_Id");
                    _USS_RES_OFF_Id = value;
                    SetDataChanged(true, "USS_RES_OFF_Id");
                }
            }
        }

        public int USS_RES_Id
        {
            get { return _USS_RES_Id; }
            set
            {
                if (_USS_RES_Id != value)
                {
                    RegisterChange((int)PropertyNumbers.USS_RES_Id, value, "USS_RES_Id");
                    _USS_RES_Id = value;
                    SetDataChanged(true, "USS_RES_Id");
                }
            }
        }

        public int USS_VHC_OFF_Id
        {
            get { return _USS_VHC_OFF_Id; }
            set
            {
                if (_USS_VHC_OFF_Id != value)
                {
                    RegisterChange((int)PropertyNumbers.USS_VHC_OFF_Id, value, "USS_VHC_OFF_Id");
                    _USS_VHC_OFF_Id = value;
                    SetDataChanged(true, "USS_VHC_OFF_Id");
                }
            }
        }

        public int USS_VHC_Id
        {
            get { return _USS_VHC_Id; }
            set
            {
                if (_USS_VHC_Id != value)
                {
                    RegisterChange((int)PropertyNumbers.USS_VHC_Id, value, "USS_VHC_Id");
                    _USS_VHC_Id = value;
                    SetDataChanged(true, "USS_VHC_Id");
                }
            }
        }

        public int USS_ACD_OFF_Id
        {
            get
            {
                return _USS_ACD_OFF_Id;
            }
            set
            {
                if (_USS_ACD_OFF_Id != value)
                {
                    _USS_ACD_OFF_Id = value;
                    SetDataChanged(true, "USS_ACD_OFF_Id");
                }
            }
        }
        public int USS_ACD_Id
        {
            get
            {
                return _USS_ACD_Id;
            }
            set
            {
                if (_USS_ACD_Id != value)
                {
                    _USS_ACD_Id = value;
                    SetDataChanged(true, "USS_ACD_Id");
                }
            }
        }

        public bool USS_Departure
        {
            get { return _USS_Departure; }
            set
            {
                if (_USS_Departure != value)
                {
                    RegisterChange((int)PropertyNumbers.USS_Departure, value, "USS_Departure");
                    _USS_Departure = value;
                    SetDataChanged(true, "USS_Departure");
                }
            }
        }

        public bool USS_Undo
        {
            get
            {
                return _USS_Undo;
            }
            set
            {
                if (_USS_Undo != value)
                {
                    RegisterChange((int)PropertyNumbers.USS_Undo, value, "USS_Undo");
                    _USS_Undo = value;
                    SetDataChanged(true, "USS_Undo");
                }
            }
        }

        /// <summary>
        /// The string != here compares by value, but null and "" count as different, so assigning
        /// null to an empty field registers a change.
        /// </summary>
        public string USS_FreightBill
        {
            get { return _USS_FreightBill; }
            set
            {
                if (_USS_FreightBill != value)
                {
                    RegisterChange((int)PropertyNumbers.USS_FreightBill, value, "USS_FreightBill");
                    _USS_FreightBill = value;
                    SetDataChanged(true, "USS_FreightBill");
                }
            }
        }

        public string USS_Comment
        {
            get
            {
                return _USS_Comment;
            }
            set
            {
                if (_USS_Comment != value)
                {
                    RegisterChange((int)PropertyNumbers.USS_Comment, value, "USS_Comment");
                    _USS_Comment = value;
                    SetDataChanged(true, "USS_Comment");
                }
            }
        }

        public string USS_ExternalId
        {
            get { return _USS_ExternalId; }
            set
            {
                if (_USS_ExternalId != value)
                {
                    RegisterChange((int)PropertyNumbers.USS_ExternalId, value, "USS_ExternalId");
                    _USS_ExternalId = value;
                    SetDataChanged(true, "USS_ExternalId");
                }
            }
        }

        /// <summary>
        /// DateTime equality compares ticks only and ignores Kind, so a value that differs only in
        /// Kind registers no change.
        /// </summary>
        public System.DateTime USS_LogTime
        {
            get { return _USS_LogTime; }
            set
            {
                if (_USS_LogTime != value)
                {
                    RegisterChange((int)PropertyNumbers.USS_LogTime, value, "USS_LogTime");
                    _USS_LogTime = value;
                    SetDataChanged(true, "USS_LogTime");
                }
            }
        }

        /// <summary>
        /// Decimal equality ignores scale: 52.5m equals 52.50m, so changing only the precision
        /// registers no change.
        /// </summary>
        public decimal USS_Latitude
        {
            get { return _USS_Latitude; }
            set
            {
                if (_USS_Latitude != value)
                {
                    RegisterChange((int)PropertyNumbers.USS_Latitude, value, "USS_Latitude");
                    _USS_Latitude = value;
                    SetDataChanged(true, "USS_Latitude");
                }
            }
        }

        public decimal USS_Longitude
        {
            get { return _USS_Longitude; }
            set
            {
                if (_USS_Longitude != value)
                {
                    RegisterChange((int)PropertyNumbers.USS_Longitude, value, "USS_Longitude");
                    _USS_Longitude = value;
                    SetDataChanged(true, "USS_Longitude");
                }
            }
        }

        #endregion Properties

        #region SerializeV2

        /// <summary>
        /// Writes the record in binary form only when HasChanges allows it for this method and
        /// includeAll. The table header comes first, then the basic table data, then each property,
        /// then the recorded changes, and finally the table end. If none of these steps writes a
        /// data item, the stream is rewound to where it started.
        /// </summary>
        public void SerializeV2(BinarySerializer bs, SerializeMethod method, bool includeAll, DeviceInformation os)
        {
            if (HasChanges(method, includeAll))
            {
                // The position and item count are captured before anything is written, so an empty
                // table can be undone afterwards.
                long beforePosition = bs.Position;
                long beforeSerializedItemCount = bs.DataItemsSerialized;
                SerializeV2StartTable(bs);
                SerializeV2BasicTableData(bs, includeAll);

                // Each call passes the property number, its current value, the same empty value
                // the backing field starts with, and includeAll. The USS_LogTime call instead
                // takes the device information and no empty value.
                SerializeV2Data(bs, (int)PropertyNumbers.USS_SHP_Id, USS_SHP_Id, 0, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.USS_DST_Id, USS_DST_Id, 0, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.USS_HUB_Id, USS_HUB_Id, 0, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.USS_RES_OFF_Id, USS_RES_OFF_Id, 0, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.USS_RES_Id, USS_RES_Id, 0, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.USS_VHC_OFF_Id, USS_VHC_OFF_Id, 0, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.USS_VHC_Id, USS_VHC_Id, 0, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.USS_Departure, USS_Departure, false, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.USS_Undo, USS_Undo, false, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.USS_FreightBill, USS_FreightBill, "", includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.USS_ExternalId, USS_ExternalId, "", includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.USS_LogTime, USS_LogTime, includeAll, os);
                SerializeV2Data(bs, (int)PropertyNumbers.USS_Latitude, USS_Latitude, 0, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.USS_Longitude, USS_Longitude, 0, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.USS_Comment, USS_Comment, "", includeAll);

                // The change records are written after the property values, still inside the same
                // table.
                SerializeChanges(bs, method, os);

                SerializeV2EndTable(bs);

                // For example, if the count was 12 before and is still 12 after, nothing was
                // added. The position then goes back, and the header and end markers just written
                // are overwritten by the next write.
                if (bs.DataItemsSerialized == beforeSerializedItemCount)
                {
                    bs.Position = beforePosition;
                }

                // For FileDiff writes, SerializedToFile is set afterwards.
                if (method == SerializeMethod.FileDiff)
                {
                    SerializedToFile = true;
                }
            }
        }

        /// <summary>
        /// Applies one binary value by its property number. It goes through the setters, so unlike
        /// the text Deserialize, every value that differs registers a change and marks the object
        /// changed. Unboxing casts throw InvalidCastException if the boxed type does not match
        /// exactly, for example a long given for an int property. Unknown numbers are ignored.
        /// </summary>
        protected override void DeserializeV2(int propertyNumber, object data, DeviceInformation os)
        {
            switch ((PropertyNumbers)propertyNumber)
            {
                case PropertyNumbers.USS_SHP_Id: USS_SHP_Id = (int)data; break;
                case PropertyNumbers.USS_DST_Id: USS_DST_Id = (int)data; break;
                case PropertyNumbers.USS_HUB_Id: USS_HUB_Id = (int)data; break;
                case PropertyNumbers.USS_RES_OFF_Id: USS_RES_OFF_Id = (int)data; break;
                case PropertyNumbers.USS_RES_Id: USS_RES_Id = (int)data; break;
                case PropertyNumbers.USS_VHC_OFF_Id: USS_VHC_OFF_Id = (int)data; break;
                case PropertyNumbers.USS_VHC_Id: USS_VHC_Id = (int)data; break;
                case PropertyNumbers.USS_Departure: USS_Departure = (bool)data; break;
                case PropertyNumbers.USS_Undo: USS_Undo = (bool)data; break;
                case PropertyNumbers.USS_FreightBill: USS_FreightBill = (string)data; break;
                case PropertyNumbers.USS_ExternalId: USS_ExternalId = (string)data; break;
                // The log time goes through NewDateIfNull rather than a direct cast.
                case PropertyNumbers.USS_LogTime: USS_LogTime = NewDateIfNull(data); break;
                case PropertyNumbers.USS_Latitude: USS_Latitude = (decimal)data; break;
                case PropertyNumbers.USS_Longitude: USS_Longitude = (decimal)data; break;
                case PropertyNumbers.USS_Comment: USS_Comment = (string)data; break;
            }
        }

        #endregion SerializeV2

        #region Adjust time

        /// <summary>
        /// Shifts the log time by the given ticks, at most once per object. For example,
        /// 36,000,000,000 ticks (one hour) moves 10:00 to 11:00, and a second call does nothing.
        /// With 0 ticks the setter sees no change, but the flag is still set.
        /// </summary>
        public override void AdjustTimes(long ticks)
        {
            if (!AdjustedTimes)
            {
                USS_LogTime = USS_LogTime.AddTicks(ticks);
                AdjustedTimes = true;
            }
        }

        #endregion Adjust time
    }
}
