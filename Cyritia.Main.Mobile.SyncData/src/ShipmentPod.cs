/*
 * Holds one proof-of-delivery record with a shipment, route and document ids, a date and time,
 * name, description, comment, signature, package count, coordinates and an image, and owns six
 * keyed lists of child scan, package-POD and damage records. Property setters skip unchanged
 * values; otherwise they register a numbered change and flag the data as changed. Two wire formats
 * are handled: a text format (Serialize / Deserialize / LocalDeserialize) using letter codes, and
 * a binary format (SerializeV2 / DeserializeV2 and the child hooks) using the PropertyNumbers ids.
 * Both writers serialize the children before deciding whether this record itself must be written.
 * ClearChanges, GetChanges and GetSyncRequiredCount apply the same per-record operation to this
 * object and then to each child list.
 */
using System;
using System.Collections.Generic;
using System.Text;
namespace Cyritia.Main.Mobile.SyncData
{
    /// <summary>
    /// Every method below walks the child lists in one fixed order: ShipmentScans,
    /// ShipmentPackageScans, UnknownPackageScans, UnknownShipmentScans, ShipmentPackagePods,
    /// Damages.
    /// </summary>
    public class ShipmentPod : SyncBase, IShipmentParent
    {
        // Child-objects
        public ObjectListWithParent<UnknownPackageScan, ShipmentPod> UnknownPackageScans;
        /// <summary>
        /// The lists are keyed by each child's Key. Contains and the indexer take that key, which
        /// lets Deserialize and DeserializeV2GetOrCreateChildObject find an existing child and
        /// reuse it instead of adding a duplicate.
        /// </summary>
        public ObjectListWithParent<UnknownShipmentScan, ShipmentPod> UnknownShipmentScans;
        public ObjectListWithParent<ShipmentPackageScan, ShipmentPod> ShipmentPackageScans;
        public ObjectListWithParent<ShipmentScan, ShipmentPod> ShipmentScans;
        public ObjectListWithParent<ShipmentPackagePod, ShipmentPod> ShipmentPackagePods;
        public ObjectListWithParent<ShipmentDamage, ShipmentPod> Damages;

        // Fields
        protected int _SHP_SHI_Id;
        /// <summary>
        /// LocalDeserialize writes these backing fields directly, so loading from the text format
        /// registers no change. Every other write in this class goes through the property setters.
        /// </summary>
        protected int _SHP_SPT_Id;
        protected int _SHP_SPT_Id_Sub;
        protected int _SHP_DPT_Id;
        protected int _SHP_DPT_Id_Sub;
        /// <summary>
        /// The two ACD ids are set only through their setters, have no PropertyNumbers entry, and
        /// are written by neither serializer here.
        /// </summary>
        protected int _SHP_ACD_OFF_Id;
        protected int _SHP_ACD_Id;
        protected DateTime _SHP_Date;
        protected DateTime _SHP_Time;
        protected string _SHP_Name = "";
        protected string _SHP_Descr = "";
        protected string _SHP_Comment = "";
        protected string _SHP_Signature = "";
        /// <summary>
        /// Unlike the string fields, which start as "", the package count and the image start as
        /// null, and both serializers treat null as "no value".
        /// </summary>
        protected int? _SHP_PackageCount;
        protected decimal _SHP_Longitude;
        protected decimal _SHP_Latitude;
        protected byte[] _SHP_Image;

        /// <summary>
        /// Identifies the table this record belongs to; the binary table markers written in
        /// SerializeV2 are presumably based on it.
        /// </summary>
        public override Tables Table => Tables.ShipmentPod;

        /// <summary>
        /// Each list gets this instance as its parent when it is created, so children added to a
        /// list are tied to this record.
        /// </summary>
        public ShipmentPod()
        {
            // Child-objects
            UnknownPackageScans = new ObjectListWithParent<UnknownPackageScan, ShipmentPod>(this);
            UnknownShipmentScans = new ObjectListWithParent<UnknownShipmentScan, ShipmentPod>(this);
            ShipmentPackageScans = new ObjectListWithParent<ShipmentPackageScan, ShipmentPod>(this);
            ShipmentScans = new ObjectListWithParent<ShipmentScan, ShipmentPod>(this);
            ShipmentPackagePods = new ObjectListWithParent<ShipmentPackagePod, ShipmentPod>(this);
            Damages = new ObjectListWithParent<ShipmentDamage, ShipmentPod>(this);
        }

        /// <summary>
        /// A plain reference with no change tracking. No method in this class reads it or sets it,
        /// and neither serializer writes it.
        /// </summary>
        public Shipment Shipment { get; set; }

        /// <summary>
        /// Maps onto the inherited XXX_Id without registering a change, so assigning an id is not
        /// treated as an edit.
        /// </summary>
        public int SHP_Id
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

        /// <summary>
        /// The setter pattern used below: an equal value does nothing. A new value is passed to
        /// RegisterChange with its property number while the field still holds the old value; the
        /// field is then updated and flagged with SetDataChanged. The number must match
        /// PropertyNumbers, because DeserializeV2 maps numbers back to properties through that
        /// enum.
        /// </summary>
        public int SHP_SHI_Id
        {
            get
            {
                return _SHP_SHI_Id;
            }
            set
            {
                if (_SHP_SHI_Id != value)
                {
                    RegisterChange(1, value, "SHP_SHI_Id");
                    _SHP_SHI_Id = value;
                    SetDataChanged(true, "SHP_SHI_Id");
                }
            }
        }

        public int SHP_SPT_Id
        {
            get
            {
                return _SHP_SPT_Id;
            }
            set
            {
                if (_SHP_SPT_Id != value)
                {
                    RegisterChange(2, value, "SHP_SPT_Id");
                    _SHP_SPT_Id = value;
                    SetDataChanged(true, "SHP_SPT_Id");
                }
            }
        }

        /// <summary>
        /// Change ids follow PropertyNumbers, not declaration order: this property is 10 and
        /// SHP_DPT_Id_Sub is 11, although SHP_DPT_Id (3) sits between them.
        /// </summary>
        public int SHP_SPT_Id_Sub
        {
            get
            {
                return _SHP_SPT_Id_Sub;
            }
            set
            {
                if (_SHP_SPT_Id_Sub != value)
                {
                    RegisterChange(10, value, "SHP_SPT_Id_Sub");
                    _SHP_SPT_Id_Sub = value;
                    SetDataChanged(true, "SHP_SPT_Id_Sub");
                }
            }
        }

        public int SHP_DPT_Id
        {
            get
            {
                return _SHP_DPT_Id;
            }
            set
            {
                if (_SHP_DPT_Id != value)
                {
                    RegisterChange(3, value, "SHP_DPT_Id");
                    _SHP_DPT_Id = value;
                    SetDataChanged(true, "SHP_DPT_Id");
                }
            }
        }
        public int SHP_DPT_Id_Sub
        {
            get
            {
                return _SHP_DPT_Id_Sub;
            }
            set
            {
                if (_SHP_DPT_Id_Sub != value)
                {
                    RegisterChange(11, value, "SHP_DPT_Id_Sub");
                    _SHP_DPT_Id_Sub = value;
                    SetDataChanged(true, "SHP_DPT_Id_Sub");
                }
            }
        }

        /// <summary>
        /// This setter and the one for SHP_ACD_Id only flag the data as changed. No numbered change
        /// is registered, so no entry for these ids reaches the change list that SerializeChanges
        /// writes.
        /// </summary>
        public int SHP_ACD_OFF_Id
        {
            get
            {
                return _SHP_ACD_OFF_Id;
            }
            set
            {
                if (_SHP_ACD_OFF_Id != value)
                {
                    _SHP_ACD_OFF_Id = value;
                    SetDataChanged(true, "SHP_ACD_OFF_Id");
                }
            }
        }

        public int SHP_ACD_Id
        {
            get
            {
                return _SHP_ACD_Id;
            }
            set
            {
                if (_SHP_ACD_Id != value)
                {
                    _SHP_ACD_Id = value;
                    SetDataChanged(true, "SHP_ACD_Id");
                }
            }
        }

        /// <summary>
        /// DateTime inequality compares ticks only, so a value that differs from the current one
        /// only in Kind counts as unchanged and is not registered.
        /// </summary>
        public DateTime SHP_Date
        {
            get
            {
                return _SHP_Date;
            }
            set
            {
                if (_SHP_Date != value)
                {
                    RegisterChange(4, value, "SHP_Date");
                    _SHP_Date = value;
                    SetDataChanged(true, "SHP_Date");
                }
            }
        }

        public DateTime SHP_Time
        {
            get
            {
                return _SHP_Time;
            }
            set
            {
                if (_SHP_Time != value)
                {
                    RegisterChange(5, value, "SHP_Time");
                    _SHP_Time = value;
                    SetDataChanged(true, "SHP_Time");
                }
            }
        }

        /// <summary>
        /// String != is an ordinal comparison, so a change in letter case counts as a change.
        /// Assigning null over the initial "" also counts, because null and "" are not equal.
        /// </summary>
        public string SHP_Name
        {
            get
            {
                return _SHP_Name;
            }
            set
            {
                if (_SHP_Name != value)
                {
                    RegisterChange(6, value, "SHP_Name");
                    _SHP_Name = value;
                    SetDataChanged(true, "SHP_Name");
                }
            }
        }

        public string SHP_Descr
        {
            get
            {
                return _SHP_Descr;
            }
            set
            {
                if (_SHP_Descr != value)
                {
                    RegisterChange(7, value, "SHP_Descr");
                    _SHP_Descr = value;
                    SetDataChanged(true, "SHP_Descr");
                }
            }
        }

        public string SHP_Comment
        {
            get
            {
                return _SHP_Comment;
            }
            set
            {
                if (_SHP_Comment != value)
                {
                    RegisterChange(14, value, "SHP_Comment");
                    _SHP_Comment = value;
                    SetDataChanged(true, "SHP_Comment");
                }
            }
        }

        public string SHP_Signature
        {
            get
            {
                return _SHP_Signature;
            }
            set
            {
                if (_SHP_Signature != value)
                {
                    RegisterChange(8, value, "SHP_Signature");
                    _SHP_Signature = value;
                    SetDataChanged(true, "SHP_Signature");
                }
            }
        }

        /// <summary>
        /// Comparing nullable ints treats null and 0 as different, so moving from "no count" to 0
        /// registers change 9.
        /// </summary>
        public int? SHP_PackageCount
        {
            get
            {
                return _SHP_PackageCount;
            }
            set
            {
                if (_SHP_PackageCount != value)
                {
                    RegisterChange(9, value, "SHP_PackageCount");
                    _SHP_PackageCount = value;
                    SetDataChanged(true, "SHP_PackageCount");
                }
            }
        }

        /// <summary>
        /// Decimal equality ignores scale: setting 1.00m over 1.0m is not a change, and the stored
        /// scale stays the old one.
        /// </summary>
        public decimal SHP_Latitude
        {
            get
            {
                return _SHP_Latitude;
            }
            set
            {
                if (_SHP_Latitude != value)
                {
                    RegisterChange(12, value, "SHP_Latitude");
                    _SHP_Latitude = value;
                    SetDataChanged(true, "SHP_Latitude");
                }
            }
        }

        public decimal SHP_Longitude
        {
            get
            {
                return _SHP_Longitude;
            }
            set
            {
                if (_SHP_Longitude != value)
                {
                    RegisterChange(13, value, "SHP_Longitude");
                    _SHP_Longitude = value;
                    SetDataChanged(true, "SHP_Longitude");
                }
            }
        }

        /// <summary>
        /// For arrays, != compares references. A new array with identical bytes registers change
        /// 15, while editing the current array in place registers nothing.
        /// </summary>
        public byte[] SHP_Image
        {
            get
            {
                return _SHP_Image;
            }
            set
            {
                if (_SHP_Image != value)
                {
                    RegisterChange(15, value, "SHP_Image");
                    _SHP_Image = value;
                    SetDataChanged(true, "SHP_Image");
                }
            }
        }

        /// <summary>
        /// Counts this record and its direct children whose SyncRequired is set, one level deep;
        /// grandchildren are not visited. For example, if the record itself, two ShipmentScans and
        /// one ShipmentDamage need sync, the result is 1 + 2 + 1 = 4. Empty lists and nothing
        /// pending give 0.
        /// </summary>
        public int GetSyncRequiredCount()
        {
            int count = 0;
            if (SyncRequired)
            {
                count += 1;
            }
            foreach (ShipmentScan o in ShipmentScans)
            {
                if (o.SyncRequired)
                {
                    count += 1;
                }
            }
            foreach (ShipmentPackageScan o in ShipmentPackageScans)
            {
                if (o.SyncRequired)
                {
                    count += 1;
                }
            }
            foreach (UnknownPackageScan o in UnknownPackageScans)
            {
                if (o.SyncRequired)
                {
                    count += 1;
                }
            }
            foreach (UnknownShipmentScan o in UnknownShipmentScans)
            {
                if (o.SyncRequired)
                {
                    count += 1;
                }
            }
            foreach (ShipmentPackagePod o in ShipmentPackagePods)
            {
                if (o.SyncRequired)
                {
                    count += 1;
                }
            }
            foreach (ShipmentDamage o in Damages)
            {
                if (o.SyncRequired)
                {
                    count += 1;
                }
            }
            return count;
        }
        // Serialize
        public string Serialize(SerializeMethod method)
        {
            // Children are serialized into their own buffer first, because whether any child
            // produced output decides whether this record is written at all.
            StringBuilder sbChildren = new StringBuilder();
            StringBuilder s = new StringBuilder();
            foreach (ShipmentScan o in ShipmentScans)
            {
                sbChildren.Append(o.Serialize(method));
            }
            foreach (ShipmentPackageScan o in ShipmentPackageScans)
            {
                sbChildren.Append(o.Serialize(method));
            }
            foreach (UnknownPackageScan o in UnknownPackageScans)
            {
                sbChildren.Append(o.Serialize(method));
            }
            foreach (UnknownShipmentScan o in UnknownShipmentScans)
            {
                sbChildren.Append(o.Serialize(method));
            }
            foreach (ShipmentPackagePod o in ShipmentPackagePods)
            {
                sbChildren.Append(o.Serialize(method));
            }
            foreach (ShipmentDamage o in Damages)
            {
                sbChildren.Append(o.Serialize(method));
            }
            // Returns an empty string only when all four hold: this is not a response, no sync is
            // required, no child wrote anything, and the target is not a file. File output is
            // never skipped here.
            if (!Response && !SyncRequired && sbChildren.Length == 0 && method != SerializeMethod.File)
            {
                return "";
            }
            // For ToServer, a false result from CheckForLastSerilizeTimeAndSetTime also yields an
            // empty string, even though the child output has already been built.
            if (method == SerializeMethod.ToServer && !CheckForLastSerilizeTimeAndSetTime())
            {
                return "";
            }
            s = new StringBuilder();
            // The record is wrapped in an "SHP" object that carries the id. Field codes A–L, with
            // no F, are written only when ContainsData is set or the target is a file; otherwise
            // only the id and the children are sent.
            StartObject(s, "SHP");
            SerializeId(s);
            if (ContainsData || method == SerializeMethod.File)
            {
                // Only eleven properties use this format. Comment, latitude, longitude, image and
                // the two ACD ids are carried only by SerializeV2.
                AddField(s, "A", SHP_SHI_Id);
                AddField(s, "B", SHP_SPT_Id);
                AddField(s, "C", SHP_Date);
                AddField(s, "D", SHP_Time);
                AddField(s, "E", SHP_Signature);
                AddField(s, "G", SHP_Name);
                AddField(s, "H", SHP_DPT_Id);
                if (SHP_PackageCount.HasValue)
                {
                    AddField(s, "I", SHP_PackageCount.Value);
                }
                AddField(s, "J", SHP_Descr);
                AddField(s, "K", SHP_SPT_Id_Sub);
                AddField(s, "L", SHP_DPT_Id_Sub);
            }
            // Children are nested inside this object after its own fields, which lets Deserialize
            // find them in obj.Objects.
            s.Append(sbChildren);
            EndObject(s);
            return s.ToString();
        }
        // Deserialize
        public void Deserialize(ObjectData obj, SerializeMethod method)
        {
            // Loads this record's own fields first, then merges each nested child object by its
            // tag. Tags not matched below are ignored.
            LocalDeserialize(obj, method);
            Key k;
            foreach (ObjectData o in obj.Objects)
            {
                switch (o.Name)
                {
                    case "SHL":
                        // A fresh child is created only to read its id and build its Key. If a
                        // child with that key already exists, the existing one receives the data
                        // and the fresh object is dropped. If the same key appears twice in the
                        // input, the second copy is merged into the first.
                        ShipmentScan xSHL = ObjectCreator.InjectedObjectOrDefault.CreateShipmentScanObject();
                        xSHL.DeserializeId(o, method);
                        k = xSHL.Key;
                        if (ShipmentScans.Contains(k))
                        {
                            xSHL = (ShipmentScan)ShipmentScans[k];
                        }
                        else
                        {
                            ShipmentScans.Add(xSHL);
                        }
                        xSHL.Deserialize(o, method);
                        // The back-reference is set after deserializing, on new and reused
                        // children alike, so it always points at this record.
                        xSHL.ShipmentPod = this;
                        break;
                    case "SPL":
                        ShipmentPackageScan xSPL = ObjectCreator.InjectedObjectOrDefault.CreateShipmentPackageScanObject();
                        xSPL.DeserializeId(o, method);
                        k = xSPL.Key;
                        if (ShipmentPackageScans.Contains(k))
                        {
                            xSPL = (ShipmentPackageScan)ShipmentPackageScans[k];
                        }
                        else
                        {
                            ShipmentPackageScans.Add(xSPL);
                        }
                        xSPL.Deserialize(o, method);
                        xSPL.ShipmentPod = this;
                        break;
                    case "UPS":
                        UnknownPackageScan xUPS = ObjectCreator.InjectedObjectOrDefault.CreateUnknownPackageScanObject();
                        xUPS.DeserializeId(o, method);
                        k = xUPS.Key;
                        if (UnknownPackageScans.Contains(k))
                        {
                            xUPS = (UnknownPackageScan)UnknownPackageScans[k];
                        }
                        else
                        {
                            UnknownPackageScans.Add(xUPS);
                        }
                        xUPS.Deserialize(o, method);
                        xUPS.ShipmentPod = this;
                        break;
                    case "USS":
                        UnknownShipmentScan xUSS = ObjectCreator.InjectedObjectOrDefault.CreateUnknownShipmentScanObject();
                        xUSS.DeserializeId(o, method);
                        k = xUSS.Key;
                        if (UnknownShipmentScans.Contains(k))
                        {
                            xUSS = (UnknownShipmentScan)UnknownShipmentScans[k];
                        }
                        else
                        {
                            UnknownShipmentScans.Add(xUSS);
                        }
                        xUSS.Deserialize(o, method);
                        xUSS.ShipmentPod = this;
                        break;
                    case "SPP":
                        ShipmentPackagePod xSPP = ObjectCreator.InjectedObjectOrDefault.CreateShipmentPackagePodObject();
                        xSPP.DeserializeId(o, method);
                        k = xSPP.Key;
                        if (ShipmentPackagePods.Contains(k))
                        {
                            xSPP = (ShipmentPackagePod)ShipmentPackagePods[k];
                        }
                        else
                        {
                            ShipmentPackagePods.Add(xSPP);
                        }
                        xSPP.Deserialize(o, method);
                        xSPP.ShipmentPod = this;
                        break;
                    case "SDA":
                        ShipmentDamage xDam = ObjectCreator.InjectedObjectOrDefault.CreateShipmentDamageObject();
                        xDam.DeserializeId(o, method);
                        k = xDam.Key;
                        if (Damages.Contains(k))
                        {
                            xDam = (ShipmentDamage)Damages[k];
                        }
                        else
                        {
                            Damages.Add(xDam);
                        }
                        xDam.Deserialize(o, method);
                        xDam.ShipmentPod = this;
                        break;
                }
            }
        }
        public void LocalDeserialize(ObjectData o, SerializeMethod method)
        {
            // Counts every record seen; _deserializeItemCount counts only those whose field values
            // were actually read.
            _totalDeserializeItemCount += 1;
            DeserializeId(o, method);
            if (ContainsData || method == SerializeMethod.File)
            {
                _deserializeItemCount += 1;
                // These fields are reset before reading, so a code missing from the input leaves
                // its default value rather than an old one. Comment, coordinates, image and the
                // ACD ids are not reset and keep their current values.
                _SHP_SHI_Id = 0;
                _SHP_SPT_Id = 0;
                _SHP_DPT_Id = 0;
                _SHP_Date = new DateTime();
                _SHP_Time = new DateTime();
                _SHP_Signature = "";
                _SHP_PackageCount = null; // Nullable
                _SHP_Name = "";
                _SHP_Descr = "";
                _SHP_SPT_Id_Sub = 0;
                _SHP_DPT_Id_Sub = 0;
                // Codes match those in Serialize, and unknown codes are ignored. GetInt and
                // GetDateTime convert the text values, and strings are stored as given.
                foreach (FieldData o2 in o.Fields)
                {
                    switch (o2.Code)
                    {
                        case "A":
                            _SHP_SHI_Id = GetInt(o2.Value);
                            break;
                        case "B":
                            _SHP_SPT_Id = GetInt(o2.Value);
                            break;
                        case "C":
                            _SHP_Date = GetDateTime(o2.Value);
                            break;
                        case "D":
                            _SHP_Time = GetDateTime(o2.Value);
                            break;
                        case "E":
                            _SHP_Signature = o2.Value;
                            break;
                        case "G":
                            _SHP_Name = o2.Value;
                            break;
                        case "H":
                            _SHP_DPT_Id = GetInt(o2.Value);
                            break;
                        case "I":
                            _SHP_PackageCount = GetInt(o2.Value);
                            break;
                        case "J":
                            _SHP_Descr = o2.Value;
                            break;
                        case "K":
                            _SHP_SPT_Id_Sub = GetInt(o2.Value);
                            break;
                        case "L":
                            _SHP_DPT_Id_Sub = GetInt(o2.Value);
                            break;
                    }
                }
            }
            // A server response clears SyncRequired, so the record is not counted by
            // GetSyncRequiredCount or sent again until it changes.
            if (Response)
            {
                SyncRequired = false;
            }
        }
        /// <summary>
        /// The binary format's property ids. They must match the numbers in the setters'
        /// RegisterChange calls and in SerializeV2, because DeserializeV2 routes incoming values
        /// through this enum; a mismatch would put data into the wrong property.
        /// </summary>
        public enum PropertyNumbers
        {
            SHP_SHI_Id = 1,
            SHP_SPT_Id = 2,
            SHP_DPT_Id = 3,
            SHP_Date = 4,
            SHP_Time = 5,
            SHP_Name = 6,
            SHP_Descr = 7,
            SHP_Signature = 8,
            SHP_PackageCount = 9,
            SHP_SPT_Id_Sub = 10,
            SHP_DPT_Id_Sub = 11,
            SHP_Latitude = 12,
            SHP_Longitude = 13,
            SHP_Comment = 14,
            SHP_Image = 15,
        }

        public void SerializeV2(BinarySerializer bs, SerializeMethod method, bool includeAll, DeviceInformation os)
        {
            // In FileDiff mode, a record whose own data and children were both already written to
            // the file is skipped entirely.
            if (method == SerializeMethod.FileDiff && ChildrenSerializedToFile && SerializedToFile)
            {
                return;
            }
            // The stream position and item counter are captured so that a table with nothing in it
            // can be rewound and removed at the end.
            var tableStartPosition = bs.Position;
            var tableStartSerialized = bs.DataItemsSerialized;
            SerializeV2StartTable(bs);
            SerializeV2BasicTableData(bs, includeAll);
            // Children are written inside this table before its own fields, so their item count
            // can decide whether the fields below are needed.
            foreach (ShipmentScan o in ShipmentScans)
            {
                o.SerializeV2(bs, method, includeAll, os);
            }
            foreach (ShipmentPackageScan o in ShipmentPackageScans)
            {
                o.SerializeV2(bs, method, includeAll, os);
            }
            foreach (UnknownPackageScan o in UnknownPackageScans)
            {
                o.SerializeV2(bs, method, includeAll, os);
            }
            foreach (UnknownShipmentScan o in UnknownShipmentScans)
            {
                o.SerializeV2(bs, method, includeAll, os);
            }
            foreach (ShipmentPackagePod o in ShipmentPackagePods)
            {
                o.SerializeV2(bs, method, includeAll, os);
            }
            foreach (ShipmentDamage o in Damages)
            {
                o.SerializeV2(bs, method, includeAll, os);
            }
            // The fields are written if any child wrote an item or this record has changes. For
            // example, an unchanged record with one changed ShipmentScan still writes all of its
            // own fields, because that scan raised DataItemsSerialized.
            if (bs.DataItemsSerialized > tableStartSerialized || HasChanges(method, includeAll))
            {
                // Each call passes the property number, the value, a comparison value of 0, "" or
                // null, and includeAll. Comment (14) is written between 7 and 8, so the reader
                // must go by number, not by position.
                SerializeV2Data(bs, 1, SHP_SHI_Id, 0, includeAll);
                SerializeV2Data(bs, 2, SHP_SPT_Id, 0, includeAll);
                SerializeV2Data(bs, 3, SHP_DPT_Id, 0, includeAll);
                SerializeV2Data(bs, 4, SHP_Date, includeAll, os);
                SerializeV2Data(bs, 5, SHP_Time, includeAll, os);
                SerializeV2Data(bs, 6, SHP_Name, "", includeAll);
                SerializeV2Data(bs, 7, SHP_Descr, "", includeAll);
                SerializeV2Data(bs, 14, SHP_Comment, "", includeAll);
                SerializeV2Data(bs, 8, SHP_Signature, "", includeAll);
                SerializeV2Data(bs, 9, SHP_PackageCount, null, includeAll);
                SerializeV2Data(bs, 10, SHP_SPT_Id_Sub, 0, includeAll);
                SerializeV2Data(bs, 11, SHP_DPT_Id_Sub, 0, includeAll);
                SerializeV2Data(bs, 12, SHP_Latitude, 0, includeAll);
                SerializeV2Data(bs, 13, SHP_Longitude, 0, includeAll);
                SerializeV2Data(bs, 15, SHP_Image, null, includeAll);
                // SerializedToFile is set only when the fields were actually written in FileDiff
                // mode.
                if (method == SerializeMethod.FileDiff)
                {
                    SerializedToFile = true;
                }
            }
            // Pending numbered changes are appended after the field values and before the table is
            // closed.
            SerializeChanges(bs, method, os);
            SerializeV2EndTable(bs);
            // If nothing at all was counted since the table started, the position is moved back,
            // so the start and end markers of an empty table are dropped from the stream.
            if (bs.DataItemsSerialized == tableStartSerialized)
            {
                bs.Position = tableStartPosition;
            }
            // Set whether or not the fields were written. Together with SerializedToFile, this
            // makes the next FileDiff pass return at the top.
            if (method == SerializeMethod.FileDiff)
            {
                ChildrenSerializedToFile = true;
            }
        }

        // Deserialize

        protected override void DeserializeV2(int propertyNumber, object data, DeviceInformation os)
        {
            // Values are applied through the property setters, so each one that differs from the
            // current value registers its numbered change. The casts expect exact boxed types: a
            // null for an int, decimal or other value type throws, and only the package count
            // accepts null. Unknown numbers are ignored.
            switch ((PropertyNumbers)propertyNumber)
            {
                case PropertyNumbers.SHP_SHI_Id:
                    SHP_SHI_Id = (int)data;
                    break;
                case PropertyNumbers.SHP_SPT_Id:
                    SHP_SPT_Id = (int)data;
                    break;
                case PropertyNumbers.SHP_DPT_Id:
                    SHP_DPT_Id = (int)data;
                    break;
                case PropertyNumbers.SHP_Date:
                    // Date and time go through NewDateIfNull, so a null value does not hit a cast.
                    SHP_Date = NewDateIfNull(data);
                    break;
                case PropertyNumbers.SHP_Time:
                    SHP_Time = NewDateIfNull(data);
                    break;
                case PropertyNumbers.SHP_Name:
                    SHP_Name = (string)data;
                    break;
                case PropertyNumbers.SHP_Descr:
                    SHP_Descr = (string)data;
                    break;
                case PropertyNumbers.SHP_Comment:
                    SHP_Comment = (string)data;
                    break;
                case PropertyNumbers.SHP_Signature:
                    SHP_Signature = (string)data;
                    break;
                case PropertyNumbers.SHP_PackageCount:
                    SHP_PackageCount = (int?)data;
                    break;
                case PropertyNumbers.SHP_SPT_Id_Sub:
                    SHP_SPT_Id_Sub = (int)data;
                    break;
                case PropertyNumbers.SHP_DPT_Id_Sub:
                    SHP_DPT_Id_Sub = (int)data;
                    break;
                case PropertyNumbers.SHP_Latitude:
                    SHP_Latitude = (decimal)data;
                    break;
                case PropertyNumbers.SHP_Longitude:
                    SHP_Longitude = (decimal)data;
                    break;
                case PropertyNumbers.SHP_Image:
                    SHP_Image = (byte[])data;
                    break;
            }
        }

        public override void ClearChanges(TypeOfClearChanges type, bool recursive)
        {
            // The base clears this record's own changes; with recursive set, the same type of
            // clear is applied to each child, which passes the flag on to its own children.
            base.ClearChanges(type, recursive);
            if (recursive)
            {
                foreach (ShipmentScan o in ShipmentScans)
                {
                    o.ClearChanges(type, recursive);
                }
                foreach (ShipmentPackageScan o in ShipmentPackageScans)
                {
                    o.ClearChanges(type, recursive);
                }
                foreach (UnknownPackageScan o in UnknownPackageScans)
                {
                    o.ClearChanges(type, recursive);
                }
                foreach (UnknownShipmentScan o in UnknownShipmentScans)
                {
                    o.ClearChanges(type, recursive);
                }
                foreach (ShipmentPackagePod o in ShipmentPackagePods)
                {
                    o.ClearChanges(type, recursive);
                }
                foreach (ShipmentDamage o in Damages)
                {
                    o.ClearChanges(type, recursive);
                }
            }
        }

        public override List<DataChange> GetChanges(TypeOfChanges type, bool recursive)
        {
            // The base result is copied into a new list so that child changes can be appended
            // without touching it. Changes appear in the fixed list order, this record's own
            // first.
            List<DataChange> dataChanges = new List<DataChange>(base.GetChanges(type, recursive));
            if (recursive)
            {
                foreach (ShipmentScan o in ShipmentScans)
                {
                    dataChanges.AddRange(o.GetChanges(type, recursive));
                }
                foreach (ShipmentPackageScan o in ShipmentPackageScans)
                {
                    dataChanges.AddRange(o.GetChanges(type, recursive));
                }
                foreach (UnknownPackageScan o in UnknownPackageScans)
                {
                    dataChanges.AddRange(o.GetChanges(type, recursive));
                }
                foreach (UnknownShipmentScan o in UnknownShipmentScans)
                {
                    dataChanges.AddRange(o.GetChanges(type, recursive));
                }
                foreach (ShipmentPackagePod o in ShipmentPackagePods)
                {
                    dataChanges.AddRange(o.GetChanges(type, recursive));
                }
                foreach (ShipmentDamage o in Damages)
                {
                    dataChanges.AddRange(o.GetChanges(type, recursive));
                }
            }
            return dataChanges;
        }

        protected override bool DeserializeV2AddChildObject(TableData tableData, SyncBase syncObject, SerializeMethod method, List<SyncBase> changes)
        {
            // Called after DeserializeV2GetOrCreateChildObject. A child that already exists is
            // reported with true and not added again. Otherwise it goes into the list matching its
            // runtime type and Exists is set.
            if (tableData.Exists)
            {
                return true;
            }
            if (syncObject is ShipmentScan)
            {
                ShipmentScan o = syncObject as ShipmentScan;
                ShipmentScans.Add(o);
                tableData.Exists = true;
            }
            if (syncObject is ShipmentPackageScan)
            {
                ShipmentPackageScan o = syncObject as ShipmentPackageScan;
                ShipmentPackageScans.Add(o);
                tableData.Exists = true;
            }
            if (syncObject is UnknownPackageScan)
            {
                UnknownPackageScan o = syncObject as UnknownPackageScan;
                UnknownPackageScans.Add(o);
                tableData.Exists = true;
            }
            if (syncObject is UnknownShipmentScan)
            {
                UnknownShipmentScan o = syncObject as UnknownShipmentScan;
                UnknownShipmentScans.Add(o);
                tableData.Exists = true;
            }
            if (syncObject is ShipmentPackagePod)
            {
                ShipmentPackagePod o = syncObject as ShipmentPackagePod;
                ShipmentPackagePods.Add(o);
                tableData.Exists = true;
            }
            if (syncObject is ShipmentDamage)
            {
                ShipmentDamage o = syncObject as ShipmentDamage;
                Damages.Add(o);
                tableData.Exists = true;
            }
            // Returns false for every newly added child, and also when the type matched no list,
            // in which case Exists stays false.
            return false;
        }

        protected override SyncBase DeserializeV2GetOrCreateChildObject(TableData tableData, int ACD_OFF_Id, int ACD_Id)
        {
            // Looks up the child by key in the list for its table. An existing child is returned
            // with Exists true. A missing one is created with its identity taken from the key and
            // the two given ACD ids, and is returned with Exists false, but it is not added to any
            // list here; DeserializeV2AddChildObject does that.
            switch (tableData.Table)
            {
                case Tables.ShipmentScan:
                    if (ShipmentScans.Contains(tableData.Key))
                    {
                        tableData.Exists = true;
                        return ShipmentScans[tableData.Key];
                    }
                    else
                    {
                        tableData.Exists = false;
                        ShipmentScan o = ObjectCreator.InjectedObjectOrDefault.CreateShipmentScanObject();
                        o.SetIdentityFromKey(tableData.Key);
                        o.SHL_ACD_OFF_Id = ACD_OFF_Id;
                        o.SHL_ACD_Id = ACD_Id;
                        return o;
                    }
                case Tables.ShipmentPackageScan:
                    if (ShipmentPackageScans.Contains(tableData.Key))
                    {
                        tableData.Exists = true;
                        return ShipmentPackageScans[tableData.Key];
                    }
                    else
                    {
                        tableData.Exists = false;
                        ShipmentPackageScan o = ObjectCreator.InjectedObjectOrDefault.CreateShipmentPackageScanObject();
                        o.SetIdentityFromKey(tableData.Key);
                        o.SPL_ACD_OFF_Id = ACD_OFF_Id;
                        o.SPL_ACD_Id = ACD_Id;
                        return o;
                    }
                case Tables.UnknownPackageScan:
                    if (UnknownPackageScans.Contains(tableData.Key))
                    {
                        tableData.Exists = true;
                        return UnknownPackageScans[tableData.Key];
                    }
                    else
                    {
                        tableData.Exists = false;
                        UnknownPackageScan o = ObjectCreator.InjectedObjectOrDefault.CreateUnknownPackageScanObject();
                        o.SetIdentityFromKey(tableData.Key);
                        o.UPS_ACD_OFF_Id = ACD_OFF_Id;
                        o.UPS_ACD_Id = ACD_Id;
                        return o;
                    }
                case Tables.UnknownShipmentScan:
                    if (UnknownShipmentScans.Contains(tableData.Key))
                    {
                        tableData.Exists = true;
                        return UnknownShipmentScans[tableData.Key];
                    }
                    else
                    {
                        tableData.Exists = false;
                        UnknownShipmentScan o = ObjectCreator.InjectedObjectOrDefault.CreateUnknownShipmentScanObject();
                        o.SetIdentityFromKey(tableData.Key);
                        o.USS_ACD_OFF_Id = ACD_OFF_Id;
                        o.USS_ACD_Id = ACD_Id;
                        return o;
                    }
                case Tables.ShipmentPackagePod:
                    if (ShipmentPackagePods.Contains(tableData.Key))
                    {
                        tableData.Exists = true;
                        return ShipmentPackagePods[tableData.Key];
                    }
                    else
                    {
                        tableData.Exists = false;
                        ShipmentPackagePod o = ObjectCreator.InjectedObjectOrDefault.CreateShipmentPackagePodObject();
                        o.SetIdentityFromKey(tableData.Key);
                        o.SPP_ACD_OFF_Id = ACD_OFF_Id;
                        o.SPP_ACD_Id = ACD_Id;
                        return o;
                    }
                case Tables.ShipmentDamage:
                    if (Damages.Contains(tableData.Key))
                    {
                        tableData.Exists = true;
                        return Damages[tableData.Key];
                    }
                    else
                    {
                        tableData.Exists = false;
                        ShipmentDamage o = ObjectCreator.InjectedObjectOrDefault.CreateShipmentDamageObject();
                        o.SetIdentityFromKey(tableData.Key);
                        o.DAM_ACD_OFF_Id = ACD_OFF_Id;
                        o.DAM_ACD_Id = ACD_Id;
                        return o;
                    }
                // Tables this record does not own give null.
                default:
                    return null;
            }
        }

        public override void AdjustTimes(long ticks)
        {
            // AdjustedTimes limits the shift to one call per instance; later calls do nothing. For
            // example, ticks equal to two hours moves both values forward by two hours, through
            // the setters, so changes 4 and 5 are registered. AddTicks throws if the result would
            // fall outside the DateTime range, as it would for a default date with negative ticks.
            if (!AdjustedTimes)
            {
                SHP_Date = SHP_Date.AddTicks(ticks);
                SHP_Time = SHP_Time.AddTicks(ticks);
                AdjustedTimes = true;
            }
        }
    }
}
