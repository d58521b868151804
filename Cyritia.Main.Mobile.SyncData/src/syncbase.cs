/*
 * Gives synchronised data objects an identity, per-property change tracking, and two wire formats:
 * a delimited text format and a tagged binary format. Property setters in subclasses call
 * RegisterChange, which fills `_changes` and `_detailedChanges`, keyed by property number. The
 * SerializeV2Data overloads read those sets to decide which values to write. Binary input is first
 * read by the static DeserializeV2 into a tree of TableData and ColumnData.
 * DeserializeV2CreateObjects then pushes each column into the subclass DeserializeV2, builds child
 * objects through two virtual hooks, and resets or restores their change sets. Identity numbers
 * and the serialize counters are static, so every instance of every subclass shares them.
 */
using Cyritia.Main.AdjustedTime;
using Cyritia.Main.Mobile.Server;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

namespace Cyritia.Main.Mobile.SyncData
{
    /// <summary>
    /// Each instance carries its key parts (`_OFF_Id`, `_XXX_Id`, `__identityId`), sync flags, and
    /// four change sets. Subclasses supply `Table`, their own property decoding, and optional child
    /// handling.
    /// </summary>
    public abstract class SyncBase : INotifyPropertyChanged
    {
        #region EnumDecl
        /// <summary>
        /// Chooses the time encoding on the wire. Unknown and WindowsMobile carry local wall-clock
        /// values unchanged. Android and iOS values are converted to universal time when written
        /// and back to local time when read.
        /// </summary>
        public enum DeviceOperatingSystem
        {
            Unknown = 0,
            WindowsMobile = 1,
            Android = 2,
            iOS = 3
        }
        /// <summary>
        /// Property number 0 is a marker change that means the whole object is new. While it sits
        /// in `_changes`, no other property enters that set, and serialization writes every
        /// non-default value. DeserializeV2CreateObjects sends numbers below 250 to the subclass
        /// DeserializeV2 and the rest to DeserializeV2BasicTableData, so subclass property numbers
        /// must stay below 250. Every property number is written as one byte, so it must fit in
        /// 0–255.
        /// </summary>
        public enum PropertyNumbers
        {
            NewObjectClearAndIgnoreChanges = 0,
            OFF_Id = 250,
            XXX_Id = 251,
            IdentityId = 252
        }
        /// <summary>
        /// Each value is written as one byte in StartTable and EndTable records, so values must
        /// stay within 0–255. `DataChange` marks the nested tables that hold saved changes in file
        /// serialization. DeserializeV2CreateObjects never treats those tables as children.
        /// </summary>
        public enum Tables
        {
            None = 0,
            Address = 1,
            Customer = 2,
            DefaultDamageType = 3,
            DefaultPodType = 4,
            DefaultStatusType = 5,
            FreeTextMessage = 6,
            Hub = 7,
            LogData = 8,
            Position = 9,
            Resource = 10,
            ResourceStatusLog = 11,
            Shipment = 12,
            ShipmentAddService = 13,
            ShipmentAddServiceType = 14,
            ShipmentArticle = 15,
            ShipmentChange = 16,
            ShipmentChangeValue = 17,
            ShipmentDamage = 18,
            ShipmentPackage = 19,
            ShipmentPackagePod = 20,
            ShipmentPackageScan = 21,
            ShipmentPod = 22,
            ShipmentPodSuggestion = 23,
            ShipmentPodType = 24,
            ShipmentPriceItem = 25,
            ShipmentScan = 26,
            ShipmentStatus = 27,
            ShipmentStatusLog = 28,
            UnknownPackageScan = 29,
            UnknownShipmentScan = 30,
            Vehicle = 31,
            DataChange = 32,
            Setting = 33,
            ShipmentProject = 34,
            ShipmentQuery = 35,
            ShipmentAnswer = 36,
            MaterialSite = 37,
            Attachment = 38,
            MaterialSitePriceCollectionCalculation = 39,
            DamageEvent = 40,
            DamageReason = 41,
            DamageTypeEvent = 42,
            DamageEventReason = 43,
            ContainerItem = 44,
            LooseItem = 45,
            LooseItemType = 46,
            TimeFailureReason = 47,
            TimeFailureExplanation = 48,
            ScanDamage = 49,
            Lock = 50,
            DamageAttachment = 51,
            ShipmentDamagePackage = 52,
            ShipmentCustomer = 53,
            Query = 54,
            ScanQueryAnswer = 55,
            Office = 56,
            DesignShipmentSetting = 57,
            ShipmentConsignmentAddress = 58,
        }
        /// <summary>
        /// The first byte of every binary record. Tags 1–3 frame tables and the end of the data.
        /// Every other tag is followed by a property-number byte and a payload whose size depends
        /// on the tag; the `*Null` tags have no payload.
        /// </summary>
        public enum BinaryDataTypes
        {
            StartTable = 1,
            EndTable = 2,
            EndData = 3,
            String = 4,
            Int32 = 5,
            DateTime = 6,
            Bool = 7,
            DecimalNull = 8,
            Int32Null = 9,
            BoolNull = 10,
            DateTimeNull = 11,
            DecimalInt16Decimals = 12,
            DecimalInt16NoDecimals = 13,
            DecimalInt32Decimals = 14,
            DecimalInt32NoDecimals = 15,
            DecimalInt64Decimals = 16,
            DecimalInt64NoDecimals = 17,
            StringNull = 18,
            ByteArray = 19,
        }
        /// <summary>
        /// Chooses which change set GetChanges copies out.
        /// </summary>
        public enum TypeOfChanges
        {
            Default,
            DuringLastDeserialization,
            SerializeAttemptMade,
            Detailed,
            DetailedDuringLastDeserialization,
        }
        /// <summary>
        /// Chooses which change sets ClearChanges empties, and whether the current sets are first
        /// copied into the last-deserialization snapshots.
        /// </summary>
        public enum TypeOfClearChanges
        {
            Default,
            DefaultAndMoveExistingToChangesDuringLastDeserilize,
            DuringLastDeserialization,
            Detailed,
        }
        /// <summary>
        /// Changes how DeserializeId reads flags and how DeserializeV2CreateObjects handles child
        /// change sets. `FileDiff` also makes HasChanges depend only on `SerializedToFile`.
        /// </summary>
        public enum SerializeMethod
        {
            FromServer = 1,
            ToServer = 2,
            File = 3,
            FileDiff = 4,
        }
        /// <summary>
        /// Column numbers inside a nested DataChange table: 1 holds the changed property's number
        /// and 2 holds its value. SerializeChanges writes them and DeserializeChange reads them.
        /// </summary>
        private enum DataChangePropertyNumbers
        {
            PropertyNumber = 1,
            Value = 2
        }
        #endregion EnumDecl
        #region SubClasses
        /// <summary>
        /// Describes the peer device. `Os` chooses the date encoding in every binary time read and
        /// write.
        /// </summary>
        public class DeviceInformation
        {
            public DeviceOperatingSystem Os { get; set; }
            public string? OsVersion { get; set; }
            public string? Version { get; set; }
            public int Major { get; set; }
            public int Minor { get; set; }
            public int Build { get; set; }
            public DeviceInformation() { }
            public DeviceInformation(DeviceOperatingSystem os)
            {
                Os = os;
            }
            /// <summary>
            /// Compares Major, then Minor, then Build, and the first difference decides. For
            /// example, 2.3.1 against 2.3.0 gives true, while equal versions give false. The
            /// `Version` and `OsVersion` strings are not compared.
            /// </summary>
            public bool IsVersionNewerThan(DeviceInformation other)
            {
                if (Major > other.Major)
                    return true;
                if (Major < other.Major)
                    return false;
                if (Minor > other.Minor)
                    return true;
                if (Minor < other.Minor)
                    return false;
                return Build > other.Build;
            }
            public static DeviceInformation Unknown()
            {
                return new DeviceInformation(DeviceOperatingSystem.Unknown);
            }
            public static DeviceInformation WindowsMobile()
            {
                return new DeviceInformation(DeviceOperatingSystem.WindowsMobile);
            }
            public static DeviceInformation Android()
            {
                return new DeviceInformation(DeviceOperatingSystem.Android);
            }
            public static DeviceInformation iOS()
            {
                return new DeviceInformation(DeviceOperatingSystem.iOS);
            }
        }
        /// <summary>
        /// One text-format field, written by AddField as start char, code, separator char, value,
        /// end char.
        /// </summary>
        public class FieldData
        {
            public string? Code;
            public string? Value;
            /// <summary>
            /// On entry, `index` points at the field's opening character, and scanning starts after
            /// it. Because the start and separator characters are the same, the next such character
            /// is taken as the separator. For example, "¿3¿42¢" at index 0 gives Code "3" at index
            /// 2, then Value "42" at index 5, and leaves index at 6. If the text ends before the
            /// end character, the method returns false with index at the array length.
            /// </summary>
            public bool Parse(string strData, char[] cData, ref int index)
            {
                int start = index + 1;
                int wordEnd = index + 1;
                while (++index < cData.Length)
                    switch (cData[index])
                    {
                        case separateField:
                            Code = strData.Substring(start, (index - start));
                            wordEnd = index + 1;
                            continue;
                        case endField:
                            Value = strData.Substring(wordEnd, (index - wordEnd));
                            index++;
                            return true;
                    }
                return false;
            }
        }
        /// <summary>
        /// One text-format object: start char, name, header end char, then any mix of fields and
        /// nested objects, closed by the end-object char.
        /// </summary>
        public class ObjectData
        {
            public string? Name;
            public List<FieldData> Fields = new List<FieldData>();
            public List<ObjectData> Objects = new List<ObjectData>();
            /// <summary>
            /// Skips the character at `index`, which it assumes is the opener. It returns
            /// everything up to the header end character and leaves `index` just past that
            /// character. If there is no header end, it returns the rest of the text and `index`
            /// ends one past the array length.
            /// </summary>
            private static string ParseHeader(string strData, char[] cData, ref int index)
            {
                int start = index + 1, length = 0;
                while (++index < cData.Length)
                {
                    if (cData[index] == endHeader)
                        break;
                    length++;
                }
                index++;
                return strData.Substring(start, length);
            }
            /// <summary>
            /// Returns true only when the end-object character is reached. Characters that start
            /// nothing are skipped one at a time. A nested object that fails to close is not added,
            /// and because it leaves `index` at the end of the text, this object also returns
            /// false.
            /// </summary>
            public bool Parse(string strData, char[] cData, ref int index)
            {
                if (index >= cData.Length)
                    return false;
                Name = ParseHeader(strData, cData, ref index);
                while (index < cData.Length)
                {
                    switch (cData[index])
                    {
                        case startObject:
                            ObjectData od = new ObjectData();
                            if (od.Parse(strData, cData, ref index))
                                Objects.Add(od);
                            break;
                        case endObject:
                            index++;
                            return true;
                        case startField:
                            FieldData fd = new FieldData();
                            if (fd.Parse(strData, cData, ref index))
                                Fields.Add(fd);
                            break;
                        default:
                            index++;
                            break;
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// One node of the tree built by the static DeserializeV2. Header values come from
        /// DeserializeV2Table. `Columns` holds value records and `Tables` holds nested tables,
        /// including DataChange tables. `Exists` is not set by the binary reader.
        /// </summary>
        public class TableData
        {
            public Tables Table { get; set; }
            public Key? Key { get; set; }
            public bool Confirmed { get; set; }
            public bool Exists { get; set; }
            public int ExtraData { get; set; }
            public List<TableData> Tables = new List<TableData>();
            public List<ColumnData> Columns = new List<ColumnData>();
        }
        /// <summary>
        /// One decoded value record. `Value` is boxed as int, bool, decimal, string, DateTime or
        /// byte[] according to its tag, or null for the `*Null` tags.
        /// </summary>
        public class ColumnData
        {
            public int PropertyNumber { get; set; }
            public object Value { get; set; }

            public ColumnData(int propertyNumber, object value)
            {
                PropertyNumber = propertyNumber;
                Value = value;
            }
        }
        /// <summary>
        /// The two times carried by the EndData record; a stored tick count of 0 reads back as
        /// null.
        /// </summary>
        public class SyncTimes
        {
            public DateTime? DynamicSyncTime { get; set; }
            public DateTime? FixedSyncTime { get; set; }
        }
        #endregion SubClasses
        /// <summary>
        /// Sent as text code "0". DeserializeId ignores it for data from the server.
        /// </summary>
        public bool Response;
        /// <summary>
        /// Set from the static counter in the constructor. It can later be overwritten by the
        /// `IdentityId` setter, SetIdentityFromKey, DeserializeId, or property 252, and none of
        /// these registers a change.
        /// </summary>
        private int __identityId;
        /// <summary>
        /// Shared by all instances of all subclasses. It is incremented before being copied, so the
        /// first object created gets 1.
        /// </summary>
        private static int __maxIdentityId = 0;
        public abstract Tables Table { get; }
        /// <summary>
        /// Both `_dataChanged` and `_syncRequired` start true, so a new object counts as changed
        /// and in need of sync.
        /// </summary>
        private bool _dataChanged = true, _syncRequired = true, _confirmed = false;
        /// <summary>
        /// Sent as text code "1". Only objects with this set increase `_serializeItemCount`.
        /// </summary>
        public bool ContainsData = true;
        /// <summary>
        /// While true, RegisterChange returns null and AddChange does nothing. ForceAddChange
        /// ignores this flag.
        /// </summary>
        public bool DontRegisterChanges
        {
            get
            {
                return _dontRegisterChanges;
            }
            set
            {
                _dontRegisterChanges = value;
            }
        }
        protected bool _dontRegisterChanges = false;
        protected bool _adjustedTimes = true;
        protected bool _serializedToFile = false;
        protected bool _childrenSerializedToFile = false;
        private bool _notInDatabase = false;
        /// <summary>
        /// `_extraData` is written as a single byte in the binary table header.
        /// </summary>
        protected int _OFF_Id = 0, _XXX_Id = 0, _extraData = 0;
        /// <summary>
        /// Used to write and parse decimals in the text format, so the decimal separator is always
        /// '.'.
        /// </summary>
        protected CultureInfo invariant = CultureInfo.InvariantCulture;
        /// <summary>
        /// Pending changes, one per property number, where a later change replaces an earlier one.
        /// Entry 0 marks a new object and keeps all other entries out. The SerializeV2Data
        /// overloads check this set to decide what to write.
        /// </summary>
        private readonly ConcurrentDictionary<int, DataChange> _changes = new ConcurrentDictionary<int, DataChange>();
        /// <summary>
        /// Records every change of a non-zero property, even while the new-object marker in
        /// `_changes` keeps those changes out of that set. The bool overload of SerializeV2Data
        /// also consults it.
        /// </summary>
        private readonly ConcurrentDictionary<int, DataChange> _detailedChanges = new ConcurrentDictionary<int, DataChange>();
        /// <summary>
        /// Snapshots that ClearChanges fills from the current sets with
        /// DefaultAndMoveExistingToChangesDuringLastDeserilize. These are plain dictionaries,
        /// unlike the current sets.
        /// </summary>
        private readonly Dictionary<int, DataChange> _changesDuringLastDeserialization = new Dictionary<int, DataChange>();
        private readonly Dictionary<int, DataChange> _detailedChangesDuringLastDeserialization = new Dictionary<int, DataChange>();

        /// <summary>
        /// Seeds the new-object marker, so a fresh object serializes all non-default values.
        /// `Table` is read here, before any subclass constructor body runs, so its getter must not
        /// depend on state set in a subclass constructor. For example, the third object created
        /// receives identity 3.
        /// </summary>
        public SyncBase()
        {
            _changes[(int)PropertyNumbers.NewObjectClearAndIgnoreChanges] = ObjectCreator.InjectedObjectOrDefault.CreateDataChangeObject(this, Table, (int)PropertyNumbers.NewObjectClearAndIgnoreChanges, null);
            __maxIdentityId++;
            __identityId = __maxIdentityId;
        }
        public bool NotInDatabase
        {
            get
            {
                return _notInDatabase;
            }
            set
            {
                _notInDatabase = value;
            }
        }
        public bool SyncRequired
        {
            get
            {
                return _syncRequired;
            }
            set
            {
                _syncRequired = value;
            }
        }
        public bool Confirmed
        {
            get
            {
                return _confirmed;
            }
            set
            {
                _confirmed = value;
            }
        }
        /// <summary>
        /// Raised by SetDataChanged(true) with the name of the calling member.
        /// </summary>
        public event EventHandler<SyncBaseDataChangedEventArgs>? DataUpdated;
        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// RegisterChange calls this with the name of the property whose setter registered the
        /// change.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public int IdentityId
        {
            get
            {
                return __identityId;
            }
            set
            {
                __identityId = value;
            }
        }
        /// <summary>
        /// Only a different value is registered, under number 250, and raises DataUpdated.
        /// RegisterChange runs before the field is assigned, so PropertyChanged handlers still read
        /// the old value.
        /// </summary>
        public int OFF_Id
        {
            get
            {
                return _OFF_Id;
            }
            set
            {
                if (_OFF_Id != value)
                {
                    RegisterChange((int)PropertyNumbers.OFF_Id, value);
                    _OFF_Id = value;
                    SetDataChanged(true);
                }
            }
        }
        /// <summary>
        /// Same sequence as `OFF_Id`, registered under property number 251.
        /// </summary>
        public int XXX_Id
        {
            get
            {
                return _XXX_Id;
            }
            set
            {
                if (_XXX_Id != value)
                {
                    RegisterChange((int)PropertyNumbers.XXX_Id, value);
                    _XXX_Id = value;
                    SetDataChanged(true);
                }
            }
        }
        /// <summary>
        /// Not change-tracked. The binary header writes it with Convert.ToByte, so a value outside
        /// 0–255 makes that write throw OverflowException.
        /// </summary>
        public int ExtraData
        {
            get
            {
                return _extraData;
            }
            set
            {
                _extraData = value;
            }
        }
        public bool AdjustedTimes
        {
            get
            {
                return _adjustedTimes;
            }
            set
            {
                _adjustedTimes = value;
            }
        }
        /// <summary>
        /// A new Key is built from this object on every read. Equals, GetHashCode and ToString all
        /// go through it.
        /// </summary>
        public Key Key
        {
            get
            {
                return new Key(this);
            }
        }
        /// <summary>
        /// Clearing the flag also clears `ChildrenSerializedToFile` on the owning shipment, when
        /// this object implements IShipmentParent and has one. Setting the flag to true does not
        /// propagate.
        /// </summary>
        public bool SerializedToFile
        {
            get
            {
                return _serializedToFile;
            }
            set
            {
                _serializedToFile = value;
                if (!_serializedToFile && this is IShipmentParent && ((IShipmentParent)this).Shipment is not null)
                    ((IShipmentParent)this).Shipment!.ChildrenSerializedToFile = false;
            }
        }
        public bool ChildrenSerializedToFile
        {
            get
            {
                return _childrenSerializedToFile;
            }
            set
            {
                _childrenSerializedToFile = value;
            }
        }
        private void OnDataChanged(string propertyName)
        {
            if (DataUpdated != null)
            {
                DataUpdated(this, new SyncBaseDataChangedEventArgs(propertyName));
            }
        }
        public bool DataChanged
        {
            get
            {
                return _dataChanged;
            }
            set
            {
                _dataChanged = value;
            }
        }
        /// <summary>
        /// Only a true value raises DataUpdated; setting false just stores the flag. The caller's
        /// member name becomes the event's property name.
        /// </summary>
        public void SetDataChanged(bool value, [CallerMemberName] string propertyName = "")
        {
            DataChanged = value;
            if (value)
            {
                OnDataChanged(propertyName);
            }
        }
        public static int SerializeItemCount
        {
            get
            {
                return _serializeItemCount;
            }
        }
        public static int TotalSerializeItemCount
        {
            get
            {
                return _totalSerializeItemCount;
            }
        }
        public static int DeserializeItemCount
        {
            get
            {
                return _deserializeItemCount;
            }
        }
        public static int TotalDeserializeItemCount
        {
            get
            {
                return _totalDeserializeItemCount;
            }
        }
        public abstract void AdjustTimes(long ticks);
        /// <summary>
        /// Receives every column whose property number is below 250, from
        /// DeserializeV2CreateObjects. `data` is null for `*Null` tags and otherwise boxed
        /// according to its tag.
        /// </summary>
        protected abstract void DeserializeV2(int propertyNumber, object? data, DeviceInformation os);
        /// <summary>
        /// Zero key parts are ignored, so they leave the current values as they are. The OFF and
        /// XXX values go straight to their fields, so no change is registered and no event is
        /// raised.
        /// </summary>
        public void SetIdentityFromKey(Key key)
        {
            if (key.OFF_Id != 0)
                _OFF_Id = key.OFF_Id;
            if (key.XXX_Id != 0)
                _XXX_Id = key.XXX_Id;
            if (key.IdentityId != 0)
                IdentityId = key.IdentityId;
        }
        #region ParseData
        /// <summary>
        /// Splits text into its top-level objects. An empty string gives an empty array. Reading
        /// stops at the first object that does not close, and that object is dropped.
        /// </summary>
        protected static ObjectData[] Parse(string strData)
        {
            int index = 0;
            ObjectData od;
            List<ObjectData> response = new List<ObjectData>();
            if (strData != "")
            {
                char[] charData = strData.ToCharArray();
                od = new ObjectData();
                while (od.Parse(strData, charData, ref index))
                {
                    response.Add(od);
                    od = new ObjectData();
                }
            }
            return response.ToArray();
        }
        #endregion ParseData
        #region SerializeDeserialize
        /// <summary>
        /// The four flags are reset first because AddField omits false values, so an absent field
        /// must read as false. From the server, code "0" and code "2" are forced false. From a
        /// file, code "1" is forced true. Code "2" is read only from a file. Codes "3" to "5" are
        /// omitted when zero, so in that case the current ids are kept.
        /// </summary>
        public void DeserializeId(ObjectData o, SerializeMethod method)
        {
            Response = false;
            ContainsData = false;
            SyncRequired = false;
            Confirmed = false;
            foreach (FieldData f in o.Fields)
            {
                switch (f.Code)
                {
                    case "0":
                        if (method == SerializeMethod.FromServer)
                            Response = false;
                        else
                            Response = GetBool(f.Value!);
                        break;
                    case "1":
                        if (method == SerializeMethod.File)
                            ContainsData = true;
                        else
                            ContainsData = GetBool(f.Value!);
                        break;
                    case "2":
                        if (method == SerializeMethod.File)
                            SyncRequired = GetBool(f.Value!);
                        else if (method == SerializeMethod.FromServer)
                            SyncRequired = false;
                        break;
                    case "3":
                        IdentityId = GetInt(f.Value!);
                        break;
                    case "4":
                        _OFF_Id = GetInt(f.Value!);
                        break;
                    case "5":
                        _XXX_Id = GetInt(f.Value!);
                        break;
                    case "6":
                        Confirmed = GetBool(f.Value!);
                        break;
                }
            }
        }
        /// <summary>
        /// Writes codes "0" to "6"; false and zero values are left out by AddField. Both counters
        /// are static: the first counts only objects with data, the second counts every call.
        /// </summary>
        protected void SerializeId(StringBuilder sb)
        {
            AddField(sb, "0", Response);
            AddField(sb, "1", ContainsData);
            AddField(sb, "2", SyncRequired);
            AddField(sb, "3", IdentityId);
            AddField(sb, "4", _OFF_Id);
            AddField(sb, "5", _XXX_Id);
            AddField(sb, "6", Confirmed);
            if (ContainsData)
                _serializeItemCount++;
            _totalSerializeItemCount++;
        }
        /// <summary>
        /// Must be matched by a later EndObject, since ObjectData.Parse accepts an object only when
        /// it reaches the end-object character.
        /// </summary>
        protected static void StartObject(StringBuilder sb, string name)
        {
            sb.Append(startObject);
            sb.Append(name);
            sb.Append(endHeader);
        }
        protected static void EndObject(StringBuilder sb)
        {
            sb.Append(endObject);
        }
        /// <summary>
        /// A null or empty string writes nothing, so the reader sees an absent field, not an empty
        /// one.
        /// </summary>
        protected static void AddField(StringBuilder sb, string code, string val)
        {
            if (val != null && val != "")
            {
                sb.Append(startField);
                sb.Append(code);
                sb.Append(separateField);
                sb.Append(val);
                sb.Append(endField);
            }
        }
        /// <summary>
        /// Writes the tick count as text, which GetDateTime turns back into a DateTime. A default
        /// date writes nothing.
        /// </summary>
        protected static void AddField(StringBuilder sb, string code, DateTime val)
        {
            if (!DateTime.Equals(val, default))
            {
                sb.Append(startField);
                sb.Append(code);
                sb.Append(separateField);
                sb.Append(val.Ticks);
                sb.Append(endField);
            }
        }
        /// <summary>
        /// An instance method because it uses the `invariant` culture, matching GetDecimal. A zero
        /// value writes nothing.
        /// </summary>
        protected void AddField(StringBuilder sb, string code, decimal val)
        {
            if (val != 0m)
            {
                sb.Append(startField);
                sb.Append(code);
                sb.Append(separateField);
                sb.Append(val.ToString(invariant));
                sb.Append(endField);
            }
        }
        /// <summary>
        /// Only true is written, as "1". GetBool returns true only for exactly "1", so absence
        /// reads as false.
        /// </summary>
        protected static void AddField(StringBuilder sb, string code, bool val)
        {
            if (val)
            {
                sb.Append(startField);
                sb.Append(code);
                sb.Append(separateField);
                sb.Append('1');
                sb.Append(endField);
            }
        }
        /// <summary>
        /// A zero value writes nothing, so readers must treat an absent int field as 0.
        /// </summary>
        protected static void AddField(StringBuilder sb, string code, int val)
        {
            if (val != 0)
            {
                sb.Append(startField);
                sb.Append(code);
                sb.Append(separateField);
                sb.Append(val);
                sb.Append(endField);
            }
        }
        protected decimal GetDecimal(string data)
        {
            return decimal.Parse(data, invariant);
        }
        protected static bool GetBool(string data)
        {
            if (data == "1")
                return true;
            else
                return false;
        }
        protected static int GetInt(string data)
        {
            return int.Parse(data);
        }
        /// <summary>
        /// The result carries no time-zone kind, because only ticks are stored.
        /// </summary>
        protected static DateTime GetDateTime(string data)
        {
            DateTime response = new DateTime(long.Parse(data));
            DebugInfo.WriteLine(DebugInfo.Sources.SyncBase, "SyncBase.GetDateTime " + response.ToString());
            return response;
        }
        /// <summary>
        /// Gives 0 when Equals is true and -1 otherwise; it never returns a positive value.
        /// </summary>
        public virtual int CompareTo(object obj)
        {
            if (!this.Equals(obj))
            {
                return -1;
            }
            return 0;
        }
        #endregion SerializeDeserialize
        #region SerializeData
        /// <summary>
        /// Single-character delimiters of the text format. The start-field and separator characters
        /// are the same, so FieldData.Parse tells them apart only by position.
        /// </summary>
        const char startObject = '¡';
        const char endObject = '»';
        const char endHeader = '«';
        const char startField = '¿';
        const char separateField = '¿';
        const char endField = '¢';
        /// <summary>
        /// Static counters shared by all instances.
        /// </summary>
        protected static int _serializeItemCount = 0;
        protected static int _totalSerializeItemCount = 0;
        protected static int _deserializeItemCount = 0;
        protected static int _totalDeserializeItemCount = 0;
        private DateTime _lastSerializeTime = default;

        /// <summary>
        /// Returns true on the first call, and afterwards only once at least 60 seconds have passed
        /// since the last true result. The stored time is updated only on a true result. For
        /// example, true at 10:00:00, false at 10:00:30, true at 10:01:00, after which the next
        /// window runs from 10:01:00.
        /// </summary>
        protected bool CheckForLastSerilizeTimeAndSetTime()
        {
            if (_lastSerializeTime == default(DateTime))
            {
                _lastSerializeTime = Time.Now;
                return true;
            }
            var now = Time.Now;
            if ((now - _lastSerializeTime).TotalSeconds < 60)
                return false;
            _lastSerializeTime = Time.Now;
            return true;
        }
        #endregion SerializeData
        #region Compare
        /// <summary>
        /// Equality and hashing both go through Key, so two objects with the same key count as the
        /// same entry in hash-based collections. An object that is not a SyncBase is compared as a
        /// null key.
        /// </summary>
        public override bool Equals(object? obj)
        {
            return Key.Equals((obj as SyncBase)?.Key);
        }
        public override int GetHashCode()
        {
            return Key.GetHashCode();
        }
        public override string ToString()
        {
            return Key.ToString();
        }
        #endregion Compare
        /// <summary>
        /// For FileDiff, the answer depends only on whether the object has not yet been written to
        /// a file, and `includeAll` is ignored. For every other method, the answer is true when any
        /// change is pending or when `includeAll` is set.
        /// </summary>
        public bool HasChanges(SerializeMethod method, bool includeAll)
        {
            if (method == SerializeMethod.FileDiff)
                return !_serializedToFile;
            return !_changes.IsEmpty | includeAll;
        }
        /// <summary>
        /// Returns null when registration is switched off. Registering property 0 empties
        /// `_changes` but not `_detailedChanges`, then stores the marker. Any other property goes
        /// into `_changes` only when no marker is present, and always into `_detailedChanges`. For
        /// example, on a new object, setting `OFF_Id` to 7 adds entry 250 to the detailed set only.
        /// </summary>
        public DataChange RegisterChange(int propertyNumber, object value, [CallerMemberName] string propertyName = "")
        {
            if (DontRegisterChanges)
                return null;
            DataChange dataChange = ObjectCreator.InjectedObjectOrDefault.CreateDataChangeObject(this, Table, propertyNumber, value);
            if (propertyNumber == (int)PropertyNumbers.NewObjectClearAndIgnoreChanges)
            {
                ClearChanges();
                Changes[propertyNumber] = dataChange;
            }
            else
            {
                if (!_changes.ContainsKey((int)PropertyNumbers.NewObjectClearAndIgnoreChanges))
                    Changes[propertyNumber] = dataChange;
                _detailedChanges[propertyNumber] = dataChange;
            }
            OnPropertyChanged(propertyName);
            return dataChange;
        }
        private ConcurrentDictionary<int, DataChange> Changes => _changes;
        /// <summary>
        /// Empties only `_changes`; the detailed set and the snapshots are kept.
        /// </summary>
        private void ClearChanges()
        {
            _changes.Clear();
        }
        /// <summary>
        /// Returns a new list each time, so callers can change it freely. SerializeAttemptMade
        /// keeps only the pending changes whose DataChange flag is set.
        /// </summary>
        public virtual List<DataChange> GetChanges(TypeOfChanges type, bool recursive)
        {
            if (type == TypeOfChanges.DuringLastDeserialization)
                return new List<DataChange>(_changesDuringLastDeserialization.Values);
            if (type == TypeOfChanges.SerializeAttemptMade)
                return new List<DataChange>(_changes.Values.Where(dc => dc.SerializeAttemptMade));
            if (type == TypeOfChanges.Detailed)
                return new List<DataChange>(_detailedChanges.Values);
            if (type == TypeOfChanges.DetailedDuringLastDeserialization)
                return new List<DataChange>(_detailedChangesDuringLastDeserialization.Values);
            return new List<DataChange>(_changes.Values);
        }
        /// <summary>
        /// DuringLastDeserialization empties only the two snapshots. DefaultAndMove first replaces
        /// the snapshots with copies of the current sets and then empties the current sets.
        /// Detailed empties only the detailed set. Default empties both current sets and leaves the
        /// snapshots alone. For example, after DefaultAndMove,
        /// GetChanges(DuringLastDeserialization) returns what was pending just before.
        /// </summary>
        public virtual void ClearChanges(TypeOfClearChanges type, bool recursive)
        {
            if (type == TypeOfClearChanges.DuringLastDeserialization)
            {
                _changesDuringLastDeserialization.Clear();
                _detailedChangesDuringLastDeserialization.Clear();
            }
            else if (type == TypeOfClearChanges.DefaultAndMoveExistingToChangesDuringLastDeserilize)
            {
                _changesDuringLastDeserialization.Clear();
                _detailedChangesDuringLastDeserialization.Clear();
                foreach (var change in _changes.Keys)
                    _changesDuringLastDeserialization[change] = _changes[change];
                foreach (var change in _detailedChanges.Keys)
                    _detailedChangesDuringLastDeserialization[change] = _detailedChanges[change];
                ClearChanges();
                _detailedChanges.Clear();
            }
            else if (type == TypeOfClearChanges.Detailed)
                _detailedChanges.Clear();
            else
            {
                ClearChanges();
                _detailedChanges.Clear();
            }
        }
        /// <summary>Drops this change, unless a later change of the same property has replaced it.</summary>
        public void RemoveChange(DataChange dc)
        {
            // The pair overload removes the entry only when its stored value equals `dc`.
            _changes.TryRemove(new KeyValuePair<int, DataChange>(dc.PropertyNumber, dc));
            _detailedChanges.TryRemove(new KeyValuePair<int, DataChange>(dc.PropertyNumber, dc));
        }
        /// <summary>
        /// Follows the same marker rules as RegisterChange for a change object that already exists,
        /// but raises no PropertyChanged. DeserializeChange uses it to restore changes saved in a
        /// file.
        /// </summary>
        public void AddChange(DataChange dc)
        {
            if (DontRegisterChanges)
                return;
            if (dc.PropertyNumber == (int)PropertyNumbers.NewObjectClearAndIgnoreChanges)
            {
                ClearChanges();
                Changes[dc.PropertyNumber] = dc;
            }
            else
            {
                if (!_changes.ContainsKey((int)PropertyNumbers.NewObjectClearAndIgnoreChanges))
                    Changes[dc.PropertyNumber] = dc;
                _detailedChanges[dc.PropertyNumber] = dc;
            }
        }
        /// <summary>
        /// Identical to AddChange, except that the change is stored even while DontRegisterChanges
        /// is set.
        /// </summary>
        public void ForceAddChange(DataChange dc)
        {
            if (dc.PropertyNumber == (int)PropertyNumbers.NewObjectClearAndIgnoreChanges)
            {
                ClearChanges();
                Changes[dc.PropertyNumber] = dc;
            }
            else
            {
                if (!_changes.ContainsKey((int)PropertyNumbers.NewObjectClearAndIgnoreChanges))
                    Changes[dc.PropertyNumber] = dc;
                _detailedChanges[dc.PropertyNumber] = dc;
            }
        }
        protected void SerializeV2StartTable(BinarySerializer bs)
        {
            SerializeV2StartTable(Table, bs);
        }
        /// <summary>
        /// Header layout: tag, table byte, a length byte of 14, then identity (4 bytes), OFF id
        /// (4), XXX id (4), ExtraData (1) and confirmed (1), giving 17 bytes in all.
        /// DeserializeV2Table reads these fields at the same offsets. BitConverter uses the
        /// machine's byte order on both sides.
        /// </summary>
        private void SerializeV2StartTable(Tables table, BinarySerializer bs)
        {
            bs.WriteData(Convert.ToByte(BinaryDataTypes.StartTable));
            bs.WriteData(Convert.ToByte(table));
            bs.WriteData(Convert.ToByte(2 * 4 + 6));
            bs.WriteData(BitConverter.GetBytes(IdentityId)); // 4
            bs.WriteData(BitConverter.GetBytes(OFF_Id)); // 4
            bs.WriteData(BitConverter.GetBytes(XXX_Id)); // 4
            bs.WriteData(Convert.ToByte(ExtraData)); // 1
            bs.WriteData(Convert.ToByte(_confirmed)); // 1
        }
        /// <summary>
        /// The table byte after the tag is skipped by DeserializeV2EndTable without being checked.
        /// </summary>
        protected void SerializeV2EndTable(BinarySerializer bs)
        {
            bs.WriteData(Convert.ToByte(BinaryDataTypes.EndTable));
            bs.WriteData(Convert.ToByte(Table));
        }
        /// <summary>
        /// Tag, then two 8-byte tick counts. A null time is written as 0, which
        /// DeserializeV2EndData turns back into null. For Android and iOS, times are converted to
        /// universal time before their ticks are written.
        /// </summary>
        protected static void SerializeV2EndData(BinarySerializer bs, DateTime? dynamicSyncTime, DateTime? fixedSyncTime, DeviceInformation os)
        {
            bs.WriteData(Convert.ToByte(BinaryDataTypes.EndData));
            if (!dynamicSyncTime.HasValue)
                bs.WriteData(BitConverter.GetBytes((long)0)); // 8
            else switch (os.Os)
                {
                    case DeviceOperatingSystem.Unknown:
                    case DeviceOperatingSystem.WindowsMobile:
                        bs.WriteData(BitConverter.GetBytes((long)dynamicSyncTime.Value.Ticks));
                        break;
                    case DeviceOperatingSystem.Android:
                    case DeviceOperatingSystem.iOS:
                        bs.WriteData(BitConverter.GetBytes((long)Time.CyritiaToUniversalTime(dynamicSyncTime.Value).Ticks));
                        break;
                }
            if (!fixedSyncTime.HasValue)
                bs.WriteData(BitConverter.GetBytes((long)0)); // 8
            else switch (os.Os)
                {
                    case DeviceOperatingSystem.Unknown:
                    case DeviceOperatingSystem.WindowsMobile:
                        bs.WriteData(BitConverter.GetBytes((long)fixedSyncTime.Value.Ticks));
                        break;
                    case DeviceOperatingSystem.Android:
                    case DeviceOperatingSystem.iOS:
                        bs.WriteData(BitConverter.GetBytes((long)Time.CyritiaToUniversalTime(fixedSyncTime.Value).Ticks));
                        break;
                }
        }
        /// <summary>
        /// With `includeAll` or the new-object marker, the value is written unless it equals the
        /// default. Otherwise it is written only if the property has a pending change, even when it
        /// equals the default. Null is treated as "". Layout: tag, property byte, 2-byte length,
        /// then the UTF-8 bytes.
        /// </summary>
        protected void SerializeV2Data(BinarySerializer bs, int propertyNumber, string data, string defaultValue, bool includeAll)
        {
            if (data == null)
                data = "";
            if ((includeAll || _changes.ContainsKey((int)PropertyNumbers.NewObjectClearAndIgnoreChanges)))
            {
                if (data == defaultValue)
                    return;
            }
            else if (!_changes.ContainsKey(propertyNumber))
                return;
            byte[] tmp = Encoding.UTF8.GetBytes(data);
            short len = (short)tmp.Length;
            bs.WriteData(Convert.ToByte(BinaryDataTypes.String)); // 1
            bs.WriteData(Convert.ToByte(propertyNumber)); // 1
            bs.WriteData(BitConverter.GetBytes(len)); //2
            bs.WriteData(tmp); // length
            bs.DataItemsSerialized += 1;
        }
        /// <summary>
        /// `==` on arrays compares references, so only the same instance or two nulls are skipped.
        /// A different array with equal contents is still written. A null array is written as an
        /// empty one, so the reader gets an empty array back. The length takes 4 bytes.
        /// </summary>
        protected void SerializeV2Data(BinarySerializer bs, int propertyNumber, byte[]? data, byte[]? defaultValue, bool includeAll)
        {
            if (includeAll || _changes.ContainsKey((int)PropertyNumbers.NewObjectClearAndIgnoreChanges))
            {
                if (data == defaultValue)
                    return;
            }
            else if (!_changes.ContainsKey(propertyNumber))
                return;
            byte[] tmp = data ?? new byte[0];
            int len = tmp.Length;
            bs.WriteData(Convert.ToByte(BinaryDataTypes.ByteArray)); // 1
            bs.WriteData(Convert.ToByte(propertyNumber)); // 1
            bs.WriteData(BitConverter.GetBytes(len)); // 4
            bs.WriteData(tmp); // length
            bs.DataItemsSerialized += 1;
        }
        /// <summary>
        /// A null value writes the Int32Null tag and property byte with no payload. For example,
        /// SerializeV2BasicTableData passes a default of 1 for `OFF_Id`, so in full mode an
        /// `OFF_Id` of 1 is not written.
        /// </summary>
        protected void SerializeV2Data(BinarySerializer bs, int propertyNumber, int? data, int? defaultValue, bool includeAll)
        {
            if (includeAll || _changes.ContainsKey((int)PropertyNumbers.NewObjectClearAndIgnoreChanges))
            {
                if (data == defaultValue)
                    return;
            }
            else if (!_changes.ContainsKey(propertyNumber))
                return;
            if (data == null)
            {
                bs.WriteData(Convert.ToByte(BinaryDataTypes.Int32Null)); // 1
                bs.WriteData(Convert.ToByte(propertyNumber)); // 1
            }
            else
            {
                bs.WriteData(Convert.ToByte(BinaryDataTypes.Int32)); // 1
                bs.WriteData(Convert.ToByte(propertyNumber)); // 1
                bs.WriteData(BitConverter.GetBytes((int)data)); // 4
            }
            bs.DataItemsSerialized += 1;
        }
        /// <summary>
        /// Unlike the other overloads, this one also checks the detailed set. In full mode, a
        /// property with a detailed change is written even when it equals the default. In change
        /// mode, a detailed change alone is enough to write it. For example, on a new object a bool
        /// set to true and back to false is still sent as false.
        /// </summary>
        protected void SerializeV2Data(BinarySerializer bs, int propertyNumber, bool? data, bool? defaultValue, bool includeAll)
        {
            if ((includeAll || (_changes.ContainsKey((int)PropertyNumbers.NewObjectClearAndIgnoreChanges) && !_detailedChanges.ContainsKey(propertyNumber))))
            {
                if (data == defaultValue)
                    return;
            }
            else if (!_changes.ContainsKey(propertyNumber) && !_detailedChanges.ContainsKey(propertyNumber))
                return;
            if (data == null)
            {
                bs.WriteData(Convert.ToByte(BinaryDataTypes.BoolNull)); // 1
                bs.WriteData(Convert.ToByte(propertyNumber)); // 1
            }
            else
            {
                bs.WriteData(Convert.ToByte(BinaryDataTypes.Bool)); // 1
                bs.WriteData(Convert.ToByte(propertyNumber)); // 1
                bs.WriteData(Convert.ToByte(data)); // 1
            }
            bs.DataItemsSerialized += 1;
        }
        /// <summary>
        /// The inclusion rules match the int overload. The encoding scales the value to an integer
        /// plus a count of decimal places, then picks the narrowest of Int16, Int32 or Int64 that
        /// holds it.
        /// </summary>
        protected void SerializeV2Data(BinarySerializer bs, int propertyNumber, decimal? data, decimal? defaultValue, bool includeAll)
        {
            if (includeAll || _changes.ContainsKey((int)PropertyNumbers.NewObjectClearAndIgnoreChanges))
            {
                if (data == defaultValue)
                    return;
            }
            else if (!_changes.ContainsKey(propertyNumber))
                return;
            if (data == null)
            {
                bs.WriteData(Convert.ToByte(BinaryDataTypes.DecimalNull)); // 1
                bs.WriteData(Convert.ToByte(propertyNumber)); // 1
            }
            else
            {
                // After rounding to 6 places, the loop below runs at most 7 times, so `decimals`
                // stays between 0 and 7.
                data = Math.Round((decimal)data, 6);
                decimal value = Math.Abs((decimal)data);
                int decimals = 0;
                // Multiplies by 10 until the value is a multiple of 10. For example, 12.5 becomes
                // 125 and then 1250, with `decimals` 2. The value 3 becomes 30 with `decimals` 1.
                // Only 0 and multiples of 10 are written without decimals.
                while (value % 10 != decimal.Zero)
                {
                    decimals++;
                    value *= 10;
                }
                // Restores the sign removed by Math.Abs, so -12.5 is written as -1250 with 2
                // decimals.
                value *= Math.Sign((decimal)data);
                // For example, 40000 is already a multiple of 10, so `decimals` stays 0. It
                // exceeds 32767, so it is written as DecimalInt32NoDecimals.
                if (value >= -32768 && value <= 32767)
                {
                    if (decimals > 0)
                    {
                        bs.WriteData(Convert.ToByte(BinaryDataTypes.DecimalInt16Decimals)); // 1
                        bs.WriteData(Convert.ToByte(propertyNumber)); // 1
                        bs.WriteData(Convert.ToByte(decimals)); // 1
                        bs.WriteData(BitConverter.GetBytes((Int16)value)); // 2
                    }
                    else
                    {
                        bs.WriteData(Convert.ToByte(BinaryDataTypes.DecimalInt16NoDecimals)); // 1
                        bs.WriteData(Convert.ToByte(propertyNumber)); // 1
                        bs.WriteData(BitConverter.GetBytes((Int16)value)); // 2
                    }
                }
                else if (value >= int.MinValue && value <= int.MaxValue)
                {
                    if (decimals > 0)
                    {
                        bs.WriteData(Convert.ToByte(BinaryDataTypes.DecimalInt32Decimals)); // 1
                        bs.WriteData(Convert.ToByte(propertyNumber)); // 1
                        bs.WriteData(Convert.ToByte(decimals)); // 1
                        bs.WriteData(BitConverter.GetBytes((Int32)value)); // 4
                    }
                    else
                    {
                        bs.WriteData(Convert.ToByte(BinaryDataTypes.DecimalInt32NoDecimals)); // 1
                        bs.WriteData(Convert.ToByte(propertyNumber)); // 1
                        bs.WriteData(BitConverter.GetBytes((Int32)value)); // 4
                    }
                }
                else
                {
                    if (decimals > 0)
                    {
                        bs.WriteData(Convert.ToByte(BinaryDataTypes.DecimalInt64Decimals)); // 1
                        bs.WriteData(Convert.ToByte(propertyNumber)); // 1
                        bs.WriteData(Convert.ToByte(decimals)); // 1
                        bs.WriteData(BitConverter.GetBytes((Int64)value)); // 8
                    }
                    else
                    {
                        bs.WriteData(Convert.ToByte(BinaryDataTypes.DecimalInt64NoDecimals)); // 1
                        bs.WriteData(Convert.ToByte(propertyNumber)); // 1
                        bs.WriteData(BitConverter.GetBytes((Int64)value)); // 8
                    }
                }
            }
            bs.DataItemsSerialized += 1;
        }
        /// <summary>
        /// In full mode, a null value is skipped; in change mode, it is written as DateTimeNull. A
        /// value is stored as a 4-byte count of whole seconds since 2000-01-01. For example,
        /// 2000-01-02 00:01:30 is stored as 86490, and any fraction of a second is dropped.
        /// </summary>
        protected void SerializeV2Data(BinarySerializer bs, int propertyNumber, DateTime? data, bool includeAll, DeviceInformation os)
        {
            if ((includeAll || _changes.ContainsKey((int)PropertyNumbers.NewObjectClearAndIgnoreChanges)))
            {
                if (data == null)
                    return;
            }
            else if (!_changes.ContainsKey(propertyNumber))
                return;
            if (data == null)
            {
                bs.WriteData(Convert.ToByte(BinaryDataTypes.DateTimeNull)); // 1
                bs.WriteData(Convert.ToByte(propertyNumber)); // 1
            }
            else
            {
                Int32 time = Int32.MinValue;
                switch (os.Os)
                {
                    case DeviceOperatingSystem.Unknown:
                    case DeviceOperatingSystem.WindowsMobile:
                        // Dates before 2000 keep only their time of day on 2000-01-01.
                        // NewDateIfNull later turns any date on that day back into the default
                        // date.
                        if ((DateTime)data < new DateTime(2000, 1, 1))
                            data = new DateTime(2000, 1, 1) + ((DateTime)data).TimeOfDay;
                        time = (int)(((DateTime)data) - new DateTime(2000, 1, 1)).TotalSeconds;
                        break;
                    case DeviceOperatingSystem.Android:
                    case DeviceOperatingSystem.iOS:
                        // For Android and iOS, the value is converted to universal time and
                        // measured from a 2000-01-01 base that is itself in universal time.
                        var date = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                        if ((DateTime)data < date)
                            data = date + ((DateTime)data).TimeOfDay;
                        time = (int)(ConvertToUTCIfNeeded((DateTime)data) - date).TotalSeconds;
                        break;
                }
                bs.WriteData(Convert.ToByte(BinaryDataTypes.DateTime)); // 1
                bs.WriteData(Convert.ToByte(propertyNumber)); // 1
                bs.WriteData(BitConverter.GetBytes(time)); // 4
            }
            bs.DataItemsSerialized += 1;
            // Without an internal time zone, the Time helper's universal conversion is used.
            // Otherwise the value is treated as an unspecified wall-clock time in
            // `Time.TimeZoneInfo` and converted to UTC.
            DateTime ConvertToUTCIfNeeded(DateTime value)
            {
                if (Time.InternalTimeZoneInfo is null)
                    return Time.CyritiaToUniversalTime(value);
                return Time.ConvertTimeToUtc(DateTime.SpecifyKind(value, DateTimeKind.Unspecified), Time.TimeZoneInfo);
            }
        }
        /// <summary>
        /// The defaults passed are 1 for `OFF_Id` and 0 for `XXX_Id`, so in full mode those values
        /// are omitted and the reader keeps what the object already has. `IdentityId` is not
        /// written here because it travels in the table header.
        /// </summary>
        protected void SerializeV2BasicTableData(BinarySerializer bs, bool includeAll)
        {
            SerializeV2Data(bs, (int)PropertyNumbers.OFF_Id, OFF_Id, 1, includeAll);
            SerializeV2Data(bs, (int)PropertyNumbers.XXX_Id, XXX_Id, 0, includeAll);
        }
        /// <summary>
        /// Runs only for File and FileDiff. Each pending change becomes its own nested DataChange
        /// table that carries this object's ids. Column 1 is the property number, left out when 0,
        /// so the new-object marker reads back as property 0. Column 2 is the value, chosen by its
        /// runtime type; it is left out when it equals the default and then reads back as null. A
        /// value of any other type writes no column.
        /// </summary>
        protected void SerializeChanges(BinarySerializer bs, SerializeMethod method, DeviceInformation os)
        {
            if (method == SerializeMethod.File || method == SerializeMethod.FileDiff)
            {
                foreach (DataChange dc in _changes.Values)
                {
                    BinarySerializer bs2 = new BinarySerializer();
                    SerializeV2StartTable(Tables.DataChange, bs2);
                    SerializeV2Data(bs2, (int)DataChangePropertyNumbers.PropertyNumber, dc.PropertyNumber, 0, true);
                    if (dc.Value is bool?)
                        SerializeV2Data(bs2, (int)DataChangePropertyNumbers.Value, (bool?)dc.Value, false, true);
                    else if (dc.Value is decimal?)
                        SerializeV2Data(bs2, (int)DataChangePropertyNumbers.Value, (decimal?)dc.Value, 0m, true);
                    else if (dc.Value is int?)
                        SerializeV2Data(bs2, (int)DataChangePropertyNumbers.Value, (int?)dc.Value, 0, true);
                    else if (dc.Value is string)
                        SerializeV2Data(bs2, (int)DataChangePropertyNumbers.Value, (string)dc.Value, "", true);
                    else if (dc.Value is DateTime?)
                        SerializeV2Data(bs2, (int)DataChangePropertyNumbers.Value, (DateTime?)dc.Value, true, os);
                    SerializeV2EndTable(bs2);
                    bs.Add(bs2);
                }
            }
        }
        /// <summary>
        /// Acts only for SerializeMethod.File. Absent columns leave the property number at 0 and
        /// the value null, which restores the new-object marker. The change goes through AddChange,
        /// so it is dropped while the target has DontRegisterChanges set.
        /// </summary>
        protected static void DeserializeChange(SyncBase bs, TableData td, SerializeMethod method)
        {
            if (method == SerializeMethod.File)
            {
                int propertyNumber = 0;
                object? value = null;
                foreach (ColumnData dc in td.Columns)
                    switch ((DataChangePropertyNumbers)dc.PropertyNumber)
                    {
                        case DataChangePropertyNumbers.PropertyNumber:
                            propertyNumber = (int)dc.Value;
                            break;
                        case DataChangePropertyNumbers.Value:
                            value = dc.Value;
                            break;
                    }
                var dataChange = ObjectCreator.InjectedObjectOrDefault.CreateDataChangeObject(bs, bs.Table, propertyNumber, value);
                bs.AddChange(dataChange);
            }
        }
        /// <summary>
        /// On entry, `offset` points at the table byte, because the tag has already been read. The
        /// table is at +0, the length of 14 at +1, the ids at +2, +6 and +10, ExtraData at +14 and
        /// confirmed at +15. Adding the length plus 2, that is 16, moves to the next record.
        /// </summary>
        private static TableData DeserializeV2Table(byte[] data, ref int offset)
        {
            int length = (int)data[offset + 1];
            int identityId = BitConverter.ToInt32(data, offset + 2);
            int OFF_id = BitConverter.ToInt32(data, offset + 6);
            int XXX_id = BitConverter.ToInt32(data, offset + 10);
            var td = new TableData();
            td.Table = (Tables)data[offset];
            td.Key = new Key(OFF_id, XXX_id, identityId);
            td.Confirmed = (data[offset + 15] == 1);
            td.ExtraData = (data[offset + 14]);
            offset += (length + 2);
            return td;
        }
        /// <summary>
        /// `offset` starts just after the EndData tag and ends 16 bytes later. A tick count of 0
        /// gives null. For the dynamic time, any OS other than Unknown or WindowsMobile goes
        /// through the local-time conversion.
        /// </summary>
        private static SyncTimes? DeserializeV2EndData(byte[] data, ref int offset, DeviceInformation os)
        {
            var response = new SyncTimes();
            var dynamicSyncTimeTicks = BitConverter.ToInt64(data, offset);
            offset += 8;
            var fixedSyncTimeTicks = BitConverter.ToInt64(data, offset);
            offset += 8;
            if (dynamicSyncTimeTicks == 0)
                response.DynamicSyncTime = null;
            else
            {
                switch (os.Os)
                {
                    case DeviceOperatingSystem.Unknown:
                    case DeviceOperatingSystem.WindowsMobile:
                        response.DynamicSyncTime = new DateTime(dynamicSyncTimeTicks);
                        break;
                    case DeviceOperatingSystem.Android:
                    case DeviceOperatingSystem.iOS:
                    default:
                        response.DynamicSyncTime = Time.CyritiaToLocalTime(new DateTime(dynamicSyncTimeTicks), false);
                        break;
                }
                DebugInfo.WriteLine(DebugInfo.Sources.DataDeserialization, "DeserializeV2EndData dynamic " + response.DynamicSyncTime.Value.ToString());
            }
            if (fixedSyncTimeTicks == 0)
                response.FixedSyncTime = null;
            else
            {
                switch (os.Os)
                {
                    case DeviceOperatingSystem.Unknown:
                    case DeviceOperatingSystem.WindowsMobile:
                        response.FixedSyncTime = new DateTime(fixedSyncTimeTicks);
                        break;
                    case DeviceOperatingSystem.Android:
                    case DeviceOperatingSystem.iOS:
                        response.FixedSyncTime = Time.CyritiaToLocalTime(new DateTime(fixedSyncTimeTicks), false);
                        break;
                }
                DebugInfo.WriteLine(DebugInfo.Sources.DataDeserialization, "DeserializeV2EndData fixed " + response.FixedSyncTime.Value.ToString());
            }
            return response;
        }
        /// <summary>
        /// Skips the table byte written after the EndTable tag.
        /// </summary>
        private static void DeserializeV2EndTable(byte[] data, ref int offset)
        {
            offset += 1;
        }
        /// <summary>
        /// `offset` starts just after the tag. It then moves past the property byte and that tag's
        /// payload. An unrecognised tag consumes only the property byte and returns null.
        /// </summary>
        protected static object? DeserializeV2Data(BinaryDataTypes type, byte[] data, ref int offset, ref int? propertyNumber, DeviceInformation os)
        {
            propertyNumber = data[offset];
            offset += 1;
            switch (type)
            {
                case BinaryDataTypes.DecimalNull:
                case BinaryDataTypes.Int32Null:
                case BinaryDataTypes.BoolNull:
                case BinaryDataTypes.DateTimeNull:
                case BinaryDataTypes.StringNull:
                    return null;
                case BinaryDataTypes.ByteArray:
                    {
                        int length = BitConverter.ToInt32(data, offset);
                        offset += 4;
                        // Rejects a negative length, or one that runs past the end of the buffer,
                        // before any copy is made.
                        if (length < 0 || length > data.Length - offset)
                            throw new ArgumentOutOfRangeException(nameof(data));
                        byte[] value = new byte[length];
                        Array.Copy(data, offset, value, 0, length);
                        offset += length;
                        return value;
                    }
                case BinaryDataTypes.String:
                    {
                        Int16 length = BitConverter.ToInt16(data, offset);
                        offset += 2;
                        string value = Encoding.UTF8.GetString(data, offset, (int)length);
                        offset += length;
                        return value;
                    }
                case BinaryDataTypes.Bool:
                    {
                        var response = data[offset] == 1 ? true : false;
                        offset += 1;
                        return response;
                    }
                case BinaryDataTypes.Int32:
                    {
                        int value = BitConverter.ToInt32(data, offset);
                        offset += 4;
                        return value;
                    }
                case BinaryDataTypes.DecimalInt16Decimals:
                    {
                        int decimals = data[offset];
                        offset += 1;
                        decimal value = (decimal)BitConverter.ToInt16(data, offset);
                        // Divides once per stored decimal place, which reverses the writer's
                        // scaling. For example, 1250 with 2 decimals gives 12.5.
                        for (int i = 0; i < decimals; i++)
                            value /= 10;
                        offset += 2;
                        return value;
                    }
                case BinaryDataTypes.DecimalInt16NoDecimals:
                    {
                        decimal value = (decimal)BitConverter.ToInt16(data, offset);
                        offset += 2;
                        return value;
                    }
                case BinaryDataTypes.DecimalInt32Decimals:
                    {
                        int decimals = data[offset];
                        offset += 1;
                        decimal value = (decimal)BitConverter.ToInt32(data, offset);
                        for (int i = 0; i < decimals; i++)
                            value /= 10;
                        offset += 4;
                        return value;
                    }
                case BinaryDataTypes.DecimalInt32NoDecimals:
                    {
                        decimal value = (decimal)BitConverter.ToInt32(data, offset);
                        offset += 4;
                        return value;
                    }
                case BinaryDataTypes.DecimalInt64Decimals:
                    {
                        int decimals = data[offset];
                        offset += 1;
                        decimal value = (decimal)BitConverter.ToInt64(data, offset);
                        for (int i = 0; i < decimals; i++)
                            value /= 10;
                        offset += 8;
                        return value;
                    }
                case BinaryDataTypes.DecimalInt64NoDecimals:
                    {
                        decimal value = (decimal)BitConverter.ToInt64(data, offset);
                        offset += 8;
                        return value;
                    }
                case BinaryDataTypes.DateTime:
                    {
                        int time = BitConverter.ToInt32(data, offset);
                        offset += 4;
                        // Int32.MinValue is read as a null date.
                        if (time == Int32.MinValue)
                            return null;
                        DateTime response = Time.Now;
                        switch (os.Os)
                        {
                            case DeviceOperatingSystem.Unknown:
                            case DeviceOperatingSystem.WindowsMobile:
                                response = new DateTime(2000, 1, 1).AddSeconds(time);
                                break;
                            case DeviceOperatingSystem.Android:
                            case DeviceOperatingSystem.iOS:
                                response = Time.CyritiaToLocalTime(new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(time), false);
                                break;
                        }
                        return response;
                    }
            }
            return null;
        }
        /// <summary>
        /// Turns both null and any time on 2000-01-01 into the default DateTime. That undoes the
        /// writer's clamp of earlier dates, so real values on that day are also lost.
        /// </summary>
        protected static DateTime NewDateIfNull(object? o)
        {
            if (o == null)
                return default;
            else
            {
                DateTime response = (DateTime)o;
                if (response.Date == new DateTime(2000, 1, 1).Date)
                    return default;
                else
                    return (DateTime)o;
            }
        }
        /// <summary>
        /// `OFF_Id` and `XXX_Id` go through their setters, so a changed value registers a change
        /// and raises events. `IdentityId` is set without any change tracking.
        /// </summary>
        protected void DeserializeV2BasicTableData(int propertyNumber, object? data)
        {
            switch (propertyNumber)
            {
                case (int)PropertyNumbers.OFF_Id:
                    OFF_Id = (int)data;
                    break;
                case (int)PropertyNumbers.XXX_Id:
                    XXX_Id = (int)data;
                    break;
                case (int)PropertyNumbers.IdentityId:
                    IdentityId = (int)data;
                    break;
            }
        }
        /// <summary>
        /// A subclass returns the existing or new child object for a nested table, or null to skip
        /// it; the base returns null.
        /// </summary>
        protected virtual SyncBase? DeserializeV2GetOrCreateChildObject(TableData tableData, int ACD_OFF_Id, int ACD_Id)
        {
            return null;
        }
        /// <summary>
        /// A subclass attaches the child to this object. The caller ignores the returned value.
        /// </summary>
        protected virtual bool DeserializeV2AddChildObject(TableData tableData, SyncBase syncObject, SerializeMethod method, List<SyncBase> changes)
        {
            return false;
        }
        /// <summary>
        /// First applies this table's own columns. Each nested non-DataChange table is then
        /// resolved to a child through the hooks, filled recursively, and its change sets are
        /// reset. Because the recursive call always returns true, every non-null child goes through
        /// this processing.
        /// </summary>
        public bool DeserializeV2CreateObjects(TableData tableData, SerializeMethod method, List<SyncBase> changes, int ACD_OFF_Id, int ACD_Id, DeviceInformation os)
        {
            foreach (var cd in tableData.Columns)
            {
                if (cd.PropertyNumber < (int)PropertyNumbers.OFF_Id)
                    DeserializeV2(cd.PropertyNumber, cd.Value, os);
                else
                    DeserializeV2BasicTableData(cd.PropertyNumber, cd.Value);
            }
            foreach (var td in tableData.Tables.Where(t => t.Table != Tables.DataChange))
            {
                SyncBase? childObject = DeserializeV2GetOrCreateChildObject(td, ACD_OFF_Id, ACD_Id);
                // The child is added to `changes` whenever its table carried columns, and this
                // happens before the null check below.
                if (td.Columns.Any())
                    changes.Add(childObject!);
                if (childObject != null)
                {
                    if (childObject.DeserializeV2CreateObjects(td, method, changes, ACD_OFF_Id, ACD_Id, os))
                    {
                        childObject.SerializedToFile = (method == SerializeMethod.File);
                        bool process = false;
                        // From the server, a child is attached only when its table has at least
                        // one subclass column below 250. For every other method, `process` stays
                        // false and the child is always attached.
                        if (method == SerializeMethod.FromServer)
                        {
                            process = true;
                            foreach (var cd in td.Columns)
                                if (cd.PropertyNumber < (int)PropertyNumbers.OFF_Id)
                                {
                                    process = false;
                                    break;
                                }
                        }
                        if (!process)
                            DeserializeV2AddChildObject(td, childObject, method, changes);
                        // For a file, the child's pending changes are replaced by the DataChange
                        // tables saved with it. For any other method, the changes made by the
                        // setters during reading are moved into the last-deserialization snapshot.
                        if (method == SerializeMethod.File)
                        {
                            childObject.ClearChanges(TypeOfClearChanges.Default, false);
                            foreach (var changeTd in td.Tables.Where(x => x.Table == Tables.DataChange))
                                DeserializeChange(childObject, changeTd, method);
                        }
                        else
                            childObject.ClearChanges(TypeOfClearChanges.DefaultAndMoveExistingToChangesDuringLastDeserilize, false);
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Reads the whole buffer into a root TableData, then applies it to this object. Top-level
        /// tables become entries of the root's `Tables`, so this object receives them through its
        /// child hooks. Returns the sync times only when an EndData record was reached; otherwise
        /// it returns null and builds no objects.
        /// </summary>
        public SyncTimes? DeserializeV2(byte[] data, ref int offset, SerializeMethod method, List<SyncBase> changes, int ACD_OFF_Id, int ACD_Id, DeviceInformation os)
        {
            var td = new TableData();
            var response = DeserializeV2(td, data, ref offset, method, os);
            if (response != null && DeserializeV2CreateObjects(td, method, changes, ACD_OFF_Id, ACD_Id, os))
                return response;
            else
                return null;
        }
        /// <summary>
        /// Reads records until EndTable, EndData or the end of the buffer, and recurses into each
        /// StartTable. The StartTable branch discards the nested call's result, so EndData is
        /// honoured only outside every table. Null data, or running out of bytes, returns null.
        /// </summary>
        internal static SyncTimes? DeserializeV2(TableData td, byte[] data, ref int offset, SerializeMethod method, DeviceInformation os)
        {
            if (data is not null)
            {
                while (offset < data.Length)
                {
                    var type = (BinaryDataTypes)data[offset];
                    offset += 1;
                    switch (type)
                    {
                        case BinaryDataTypes.StartTable:
                            // Continues with the records inside the nested table; that call
                            // returns on its EndTable, and this loop then resumes after it.
                            var secondTd = DeserializeV2Table(data, ref offset);
                            td.Tables.Add(secondTd);
                            DeserializeV2(secondTd, data, ref offset, method, os);
                            break;
                        case BinaryDataTypes.EndTable:
                            DeserializeV2EndTable(data, ref offset);
                            return null;
                        case BinaryDataTypes.EndData:
                            return DeserializeV2EndData(data, ref offset, os);
                        default:
                            int? propertyNumber = null;
                            object? value = DeserializeV2Data(type, data, ref offset, ref propertyNumber, os);
                            if (propertyNumber != null)
                                td.Columns.Add(new ColumnData((int)propertyNumber, value));
                            break;
                    }
                }
            }
            return null;
        }
    }
}
