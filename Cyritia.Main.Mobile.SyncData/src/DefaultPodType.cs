/*
 * Defines one synchronised data record and moves it between memory and two wire formats: a
 * letter-coded text format (Serialize and Deserialize) and a numbered binary format (SerializeV2
 * and DeserializeV2). Every public property setter runs the same guarded sequence: compare with
 * the stored value, call RegisterChange with the enum number, store the value, then call
 * SetDataChanged. DeserializeV2 assigns through those setters, so incoming binary values are
 * recorded as changes. Deserialize writes the backing fields directly and skips that sequence. The
 * PropertyNumbers enum is the shared key for change registration and for both halves of the binary
 * format.
 */
using System.Text;

namespace Cyritia.Main.Mobile.SyncData
{
    /// <summary>
    /// Builds on SyncBase for the id, the sync flags, the change tracking and the low-level
    /// writers. Only the property and serialization members specific to this record live here.
    /// </summary>
    public class DefaultPodType : SyncBase
    {
        /// <summary>
        /// Members get implicit consecutive numbers starting at 1: DPT_Name is 4, DPT_Active is 8,
        /// POT_DAT_Id is 19 and POT_SetPickup is 27. These integers go to RegisterChange and
        /// SerializeV2Data, and DeserializeV2 maps them back. Inserting or reordering an entry
        /// renumbers everything after it, so existing data would then be read into the wrong
        /// properties. Add new entries at the end.
        /// </summary>
        public enum PropertyNumbers
        {
            DPT_NameMandatory = 1,
            DPT_SignatureMandatory,
            DPT_RemarkMandatory,
            DPT_Name,
            DPT_Descr,
            DPT_ExternalId,
            DPT_Default,
            DPT_Active,
            DPT_DPT_Id_Main,
            DPT_ShowSubPodTypes,
            DPT_RequireSubPodTypes,
            DPT_ExternalIdMain,
            DPT_CommentMandatory,
            DPT_ScanComment,
            DPT_PictureMandatory,
            DPT_AllowBeforePickup,
            DPT_AllowAfterPickup,
            POT_DeviationMandatory,
            POT_DAT_Id,
            POT_DAE_Id,
            POT_DAR_Id,
            POT_PriceItemMandatory,
            POT_SetsCustomStatus,
            POT_STS_Id_Custom,
            POT_MobileMenuOption,
            POT_SetDelivery,
            POT_SetPickup
        }


        #region Members (Protected)

        /// <summary>
        /// Backing fields without an initializer start at 0 or false. These starting values match
        /// the fourth argument that SerializeV2 passes for each of them.
        /// </summary>
        protected int _DPT_DPT_Id_Main;
        protected bool _DPT_NameMandatory;
        protected bool _DPT_SignatureMandatory;
        protected bool _DPT_RemarkMandatory;
        protected bool _DPT_CommentMandatory;
        protected bool _DPT_PictureMandatory;
        protected bool _DPT_ScanComment;
        protected bool _DPT_ShowSubPodTypes;
        protected bool _DPT_RequireSubPodTypes;
        protected bool _POT_MobileMenuOption;
        protected bool _DPT_Default;
        protected bool _POT_DeviationMandatory;
        protected bool _POT_PriceItemMandatory;
        protected bool _POT_SetsCustomStatus;
        /// <summary>
        /// This field backs the public POT_SetDelivery property and the POT_SetDelivery enum entry,
        /// even though its own name differs.
        /// </summary>
        protected bool _POT_SetsDelivery;
        protected bool _POT_SetPickup;

        protected int _POT_DAT_Id;
        protected int _POT_DAE_Id;
        protected int _POT_DAR_Id;
        protected int _POT_STS_Id_Custom;

        /// <summary>
        /// Both fields start as true, and SerializeV2 passes true as their fourth argument. Keep
        /// the two in step if either one changes.
        /// </summary>
        protected bool _DPT_AllowBeforePickup = true;
        protected bool _DPT_AllowAfterPickup = true;

        /// <summary>
        /// The strings start empty rather than null, and SerializeV2 passes "" for each of them.
        /// The setters compare with C# string equality, so assigning null to an empty field counts
        /// as a change.
        /// </summary>
        protected string _DPT_Name = "";
        protected string _DPT_Descr = "";
        protected string _DPT_ExternalId = "";
        protected string _DPT_ExternalIdMain = "";
        /// <summary>
        /// A new instance starts active. A text-format record that carries data but no "G" field
        /// leaves this false instead, because Deserialize resets it before reading fields.
        /// </summary>
        protected bool _DPT_Active = true;
        #endregion

        #region Ovverides
        /// <summary>
        /// Identifies this record's table to the shared sync logic in SyncBase.
        /// </summary>
        public override Tables Table { get { return Tables.DefaultPodType; } } 

        /// <summary>
        /// The id has no field of its own here. It reads and writes the inherited XXX_Id, so any
        /// change tracking for the id follows SyncBase rules, not the setter pattern below.
        /// </summary>
        public int DPT_Id
        {
            get { return XXX_Id; }
            set { XXX_Id = value; }
        }

        /// <summary>
        /// Every property below uses the same setter pattern. Only the enum number, the field and
        /// the name string vary, so a new property should copy all three calls in this order.
        /// </summary>
        public int DPT_DPT_Id_Main
        {
            get { return _DPT_DPT_Id_Main; }
            set
            {
                // Assigning the current value does nothing: no change is registered and the
                // data-changed flag is not touched. For example, setting the id to 5 twice
                // produces one registration.
                if (_DPT_DPT_Id_Main != value)
                {
                    // RegisterChange runs while the field still holds the old value.
                    // SetDataChanged runs only after the new value is stored.
                    RegisterChange((int)PropertyNumbers.DPT_DPT_Id_Main, value, "DPT_DPT_Id_Main");
                    _DPT_DPT_Id_Main = value;
                    SetDataChanged(true, "DPT_DPT_Id_Main");
                }
            }
        }

        /// <summary>
        /// The integer properties use 0 as their starting value, and SerializeV2 passes 0 as the
        /// fourth argument for each of them.
        /// </summary>
        public int POT_DAT_Id
        {
            get { return _POT_DAT_Id; }
            set
            {
                if (_POT_DAT_Id != value)
                {
                    RegisterChange((int)PropertyNumbers.POT_DAT_Id, value, "POT_DAT_Id");
                    _POT_DAT_Id = value;
                    SetDataChanged(true, "POT_DAT_Id");
                }
            }
        }

        public int POT_DAE_Id
        {
            get { return _POT_DAE_Id; }
            set
            {
                if (_POT_DAE_Id != value)
                {
                    RegisterChange((int)PropertyNumbers.POT_DAE_Id, value, "POT_DAE_Id");
                    _POT_DAE_Id = value;
                    SetDataChanged(true, "POT_DAE_Id");
                }
            }
        }

        public int POT_DAR_Id
        {
            get { return _POT_DAR_Id; }
            set
            {
                if (_POT_DAR_Id != value)
                {
                    RegisterChange((int)PropertyNumbers.POT_DAR_Id, value, "POT_DAR_Id");
                    _POT_DAR_Id = value;
                    SetDataChanged(true, "POT_DAR_Id");
                }
            }
        }

        public int POT_STS_Id_Custom
        {
            get { return _POT_STS_Id_Custom; }
            set
            {
                if (_POT_STS_Id_Custom != value)
                {
                    RegisterChange((int)PropertyNumbers.POT_STS_Id_Custom, value, "POT_STS_Id_Custom");
                    _POT_STS_Id_Custom = value;
                    SetDataChanged(true, "POT_STS_Id_Custom");
                }
            }
        }

        public bool POT_MobileMenuOption
        {
            get { return _POT_MobileMenuOption; }
            set 
            { 
                if (_POT_MobileMenuOption != value)
                {
                    RegisterChange((int)PropertyNumbers.POT_MobileMenuOption, value, "POT_MobileMenuOption");
                    _POT_MobileMenuOption = value;
                    SetDataChanged(true, "POT_MobileMenuOption");
                }
            }
        }


        public bool DPT_NameMandatory
        {
            get { return _DPT_NameMandatory; }
            set
            {
                if (_DPT_NameMandatory != value)
                {
                    RegisterChange((int)PropertyNumbers.DPT_NameMandatory, value, "DPT_NameMandatory");
                    _DPT_NameMandatory = value;
                    SetDataChanged(true, "DPT_NameMandatory");
                }
            }
        }

        public bool DPT_SignatureMandatory
        {
            get { return _DPT_SignatureMandatory; }
            set
            {
                if (_DPT_SignatureMandatory != value)
                {
                    RegisterChange((int)PropertyNumbers.DPT_SignatureMandatory, value, "DPT_SignatureMandatory");
                    _DPT_SignatureMandatory = value;
                    SetDataChanged(true, "DPT_SignatureMandatory");
                }
            }
        }

        public bool DPT_RemarkMandatory
        {
            get { return _DPT_RemarkMandatory; }
            set
            {
                if (_DPT_RemarkMandatory != value)
                {
                    RegisterChange((int)PropertyNumbers.DPT_RemarkMandatory, value, "DPT_RemarkMandatory");
                    _DPT_RemarkMandatory = value;
                    SetDataChanged(true, "DPT_RemarkMandatory");
                }
            }
        }

        public bool DPT_CommentMandatory
        {
            get { return _DPT_CommentMandatory; }
            set
            {
                if (_DPT_CommentMandatory != value)
                {
                    RegisterChange((int)PropertyNumbers.DPT_CommentMandatory, value, "DPT_CommentMandatory");
                    _DPT_CommentMandatory = value;
                    SetDataChanged(true, "DPT_CommentMandatory");
                }
            }
        }

        public bool DPT_PictureMandatory
        {
            get { return _DPT_PictureMandatory; }
            set
            {
                if (_DPT_PictureMandatory != value)
                {
                    RegisterChange((int)PropertyNumbers.DPT_PictureMandatory, value, "DPT_PictureMandatory");
                    _DPT_PictureMandatory = value;
                    SetDataChanged(true, "DPT_PictureMandatory");
                }
            }
        }

        public bool POT_DeviationMandatory
        {
            get { return _POT_DeviationMandatory; }
            set
            {
                if (_POT_DeviationMandatory != value)
                {
                    RegisterChange((int)PropertyNumbers.POT_DeviationMandatory, value, "POT_DeviationMandatory");
                    _POT_DeviationMandatory = value;
                    SetDataChanged(true, "POT_DeviationMandatory");
                }
            }
        }

        public bool POT_PriceItemMandatory
        {
            get { return _POT_PriceItemMandatory; }
            set
            {
                if (_POT_PriceItemMandatory != value)
                {
                    RegisterChange((int)PropertyNumbers.POT_PriceItemMandatory, value, "POT_PriceItemMandatory");
                    _POT_PriceItemMandatory = value;
                    SetDataChanged(true, "POT_PriceItemMandatory");
                }
            }
        }

        public bool POT_SetsCustomStatus
        {
            get { return _POT_SetsCustomStatus; }
            set
            {
                if (_POT_SetsCustomStatus != value)
                {
                    RegisterChange((int)PropertyNumbers.POT_SetsCustomStatus, value, "POT_SetsCustomStatus");
                    _POT_SetsCustomStatus = value;
                    SetDataChanged(true, "POT_SetsCustomStatus");
                }
            }
        }

        /// <summary>
        /// The property name, the enum entry and the name string all say SetDelivery, while the
        /// backing field is _POT_SetsDelivery.
        /// </summary>
        public bool POT_SetDelivery
        {
            get { return _POT_SetsDelivery; }
            set
            {
                if (_POT_SetsDelivery != value)
                {
                    RegisterChange((int)PropertyNumbers.POT_SetDelivery, value, "POT_SetDelivery");
                    _POT_SetsDelivery = value;
                    SetDataChanged(true, "POT_SetDelivery");
                }
            }
        }

        public bool POT_SetPickup
        {
            get { return _POT_SetPickup; }
            set
            {
                if (_POT_SetPickup != value)
                {
                    RegisterChange((int)PropertyNumbers.POT_SetPickup, value, "POT_SetPickup");
                    _POT_SetPickup = value;
                    SetDataChanged(true, "POT_SetPickup");
                }
            }
        }

        public bool DPT_ScanComment
        {
            get { return _DPT_ScanComment; }
            set
            {
                if (_DPT_ScanComment != value)
                {
                    RegisterChange((int)PropertyNumbers.DPT_ScanComment, value, "DPT_ScanComment");
                    _DPT_ScanComment = value;
                    SetDataChanged(true, "DPT_ScanComment");
                }
            }
        }

        public bool DPT_ShowSubPodTypes
        {
            get { return _DPT_ShowSubPodTypes; }
            set
            {
                if (_DPT_ShowSubPodTypes != value)
                {
                    RegisterChange((int)PropertyNumbers.DPT_ShowSubPodTypes, value, "DPT_ShowSubPodTypes");
                    _DPT_ShowSubPodTypes = value;
                    SetDataChanged(true, "DPT_ShowSubPodTypes");
                }
            }
        }

        public bool DPT_RequireSubPodTypes
        {
            get { return _DPT_RequireSubPodTypes; }
            set
            {
                if (_DPT_RequireSubPodTypes != value)
                {
                    RegisterChange((int)PropertyNumbers.DPT_RequireSubPodTypes, value, "DPT_RequireSubPodTypes");
                    _DPT_RequireSubPodTypes = value;
                    SetDataChanged(true, "DPT_RequireSubPodTypes");
                }
            }
        }

        /// <summary>
        /// Unlike the other flags, this one and DPT_AllowAfterPickup start true, so the first real
        /// change is setting them to false.
        /// </summary>
        public bool DPT_AllowBeforePickup
        {
            get { return _DPT_AllowBeforePickup; }
            set
            {
                if (_DPT_AllowBeforePickup != value)
                {
                    RegisterChange((int)PropertyNumbers.DPT_AllowBeforePickup, value, "DPT_AllowBeforePickup");
                    _DPT_AllowBeforePickup = value;
                    SetDataChanged(true, "DPT_AllowBeforePickup");
                }
            }
        }

        public bool DPT_AllowAfterPickup
        {
            get { return _DPT_AllowAfterPickup; }
            set
            {
                if (_DPT_AllowAfterPickup != value)
                {
                    RegisterChange((int)PropertyNumbers.DPT_AllowAfterPickup, value, "DPT_AllowAfterPickup");
                    _DPT_AllowAfterPickup = value;
                    SetDataChanged(true, "DPT_AllowAfterPickup");
                }
            }
        }

        /// <summary>
        /// String properties use the same guard. Both the text format (code "A") and the binary
        /// format (number 4) carry this value.
        /// </summary>
        public string DPT_Name
        {
            get { return _DPT_Name; }
            set
            {
                if (_DPT_Name != value)
                {
                    RegisterChange((int)PropertyNumbers.DPT_Name, value, "DPT_Name");
                    _DPT_Name = value;
                    SetDataChanged(true, "DPT_Name");
                }
            }
        }

        public string DPT_Descr
        {
            get { return _DPT_Descr; }
            set
            {
                if (_DPT_Descr != value)
                {
                    RegisterChange((int)PropertyNumbers.DPT_Descr, value, "DPT_Descr");
                    _DPT_Descr = value;
                    SetDataChanged(true, "DPT_Descr");
                }
            }
        }

        public string DPT_ExternalId
        {
            get { return _DPT_ExternalId; }
            set
            {
                if (_DPT_ExternalId != value)
                {
                    RegisterChange((int)PropertyNumbers.DPT_ExternalId, value, "DPT_ExternalId");
                    _DPT_ExternalId = value;
                    SetDataChanged(true, "DPT_ExternalId");
                }
            }
        }

        public string DPT_ExternalIdMain
        {
            get { return _DPT_ExternalIdMain; }
            set
            {
                if (_DPT_ExternalIdMain != value)
                {
                    RegisterChange((int)PropertyNumbers.DPT_ExternalIdMain, value, "DPT_ExternalIdMain");
                    _DPT_ExternalIdMain = value;
                    SetDataChanged(true, "DPT_ExternalIdMain");
                }
            }
        }

        public bool DPT_Default
        {
            get { return _DPT_Default; }
            set
            {
                if (_DPT_Default != value)
                {
                    RegisterChange((int)PropertyNumbers.DPT_Default, value, "DPT_Default");
                    _DPT_Default = value;
                    SetDataChanged(true, "DPT_Default");
                }
            }
        }

        /// <summary>
        /// DPT_Active is number 8 in PropertyNumbers and code "G" in the text format. The two
        /// formats use unrelated keys for the same property.
        /// </summary>
        public bool DPT_Active
        {
            get { return _DPT_Active; }
            set
            {
                if (_DPT_Active != value)
                {
                    RegisterChange((int)PropertyNumbers.DPT_Active, value, "DPT_Active");
                    _DPT_Active = value;
                    SetDataChanged(true, "DPT_Active");
                }
            }
        }
        #endregion

        #region Methods - Public (Overrides)

        /// <summary>
        /// Returns one text object for this record, or "" when nothing should be sent. The File
        /// method bypasses the first check and always writes every field. Other methods write the
        /// field block only when ContainsData is set. Otherwise the object holds just the id.
        /// </summary>
        public string Serialize(SerializeMethod method)
        {
            // With Response and SyncRequired both false, ToServer and other non-File methods
            // return "" here. File still proceeds.
            if (!Response && !SyncRequired && method != SerializeMethod.File)
                return "";

            // Only ToServer is gated by the time check. When it returns false the record is
            // skipped for this round with "". Its name suggests it also records the time, so
            // calling it has a side effect even when the record is sent.
            if (method == SerializeMethod.ToServer)
            {
                if (!CheckForLastSerilizeTimeAndSetTime())
                    return "";
            }

            var sb = new StringBuilder();

            StartObject(sb, "DPT");
            // The id is written before and outside the ContainsData check, so an id-only object is
            // still emitted when there is no data. For example, ToServer with ContainsData false
            // yields the start marker, the id and the end marker.
            SerializeId(sb);
            if (ContainsData || method == SerializeMethod.File)
            {
                // These are the only twelve values in the text format. The codes run A to M
                // without D, and Deserialize must use the same letters for the same properties.
                // Comment, picture, scan, pickup and all POT_ values travel only through
                // SerializeV2.
                AddField(sb, "A", DPT_Name);
                AddField(sb, "B", DPT_Descr);
                AddField(sb, "C", DPT_ExternalId);
                AddField(sb, "E", DPT_NameMandatory);
                AddField(sb, "F", DPT_SignatureMandatory);
                AddField(sb, "G", DPT_Active);
                AddField(sb, "H", DPT_RemarkMandatory);
                AddField(sb, "I", DPT_Default);
                AddField(sb, "J", DPT_DPT_Id_Main);
                AddField(sb, "K", DPT_ShowSubPodTypes);
                AddField(sb, "L", DPT_RequireSubPodTypes);
                AddField(sb, "M", DPT_ExternalIdMain);
            }
            EndObject(sb);

            return sb.ToString();
        }


        /// <summary>
        /// Reads one text object. The id is always processed. The data fields are reset and
        /// refilled only when ContainsData is true, and SyncRequired is cleared when Response is
        /// set.
        /// </summary>
        public void Deserialize(ObjectData o, SerializeMethod method)
        {
            // Counts every object received, while _deserializeItemCount below counts only those
            // that carried data. The gap between the two counters is the number of id-only
            // objects.
            _totalDeserializeItemCount++;

            // ContainsData is checked only after this call, so its value here reflects the state
            // right after the id has been processed.
            DeserializeId(o, method);

            if (ContainsData)
            {
                _deserializeItemCount++;

                // All twelve text-format fields are reset first, so a field absent from the object
                // ends at its empty value instead of keeping the old one. Properties outside the
                // text format keep their current values.
                _DPT_Name = "";
                _DPT_Descr = "";
                // Reset to false, not to the initializer's true. A data object with no "G" field
                // therefore marks the record inactive.
                _DPT_Active = false;
                _DPT_ExternalId = "";
                _DPT_NameMandatory = false;
                _DPT_SignatureMandatory = false;
                _DPT_RemarkMandatory = false;
                _DPT_Default = false;
                _DPT_DPT_Id_Main = 0;
                _DPT_ShowSubPodTypes = false;
                _DPT_RequireSubPodTypes = false;
                _DPT_ExternalIdMain = "";

                // Unknown codes fall through the switch and are ignored. If a code repeats, the
                // last occurrence wins. Fields are assigned directly, so no RegisterChange or
                // SetDataChanged happens for text-format input.
                foreach (var f in o.Fields)
                {
                    switch (f.Code)
                    {
                        case "A": _DPT_Name = f.Value; break;
                        case "B": _DPT_Descr = f.Value; break;
                        case "C": _DPT_ExternalId = f.Value; break;
                        // Booleans and the integer go through the inherited GetBool and GetInt
                        // converters, while strings are stored exactly as received.
                        case "E": _DPT_NameMandatory = GetBool(f.Value); break;
                        case "F": _DPT_SignatureMandatory = GetBool(f.Value); break;
                        case "G": _DPT_Active = GetBool(f.Value); break;
                        case "H": _DPT_RemarkMandatory = GetBool(f.Value); break;
                        case "I": _DPT_Default = GetBool(f.Value); break;
                        case "J": _DPT_DPT_Id_Main = GetInt(f.Value); break;
                        case "K": _DPT_ShowSubPodTypes = GetBool(f.Value); break;
                        case "L": _DPT_RequireSubPodTypes = GetBool(f.Value); break;
                        case "M": _DPT_ExternalIdMain = f.Value; break;
                    }
                }
            }

            // Once a response has been read, the record no longer needs syncing. Serialize then
            // returns "" for non-File methods unless Response is still set.
            if (Response)
                SyncRequired = false;
        }

        /// <summary>
        /// Writes this record as one table entry in the binary stream, or nothing at all. It starts
        /// with an early exit from HasChanges. After writing, it rewinds if no data item was
        /// actually serialized.
        /// </summary>
        public void SerializeV2(BinarySerializer bs, SerializeMethod method, bool includeAll, DeviceInformation os)
        {
            // Records with nothing to send for this method and includeAll combination exit before
            // any bytes are written.
            if (!HasChanges(method, includeAll))
                return;

            // The stream position and item count are captured before the table header. The check
            // after the end marker can then undo the whole entry.
            var posCurrentItem = bs.Position;
            var currentItemLength = bs.DataItemsSerialized;

            // The start marker and the basic table data must come before any property data, and
            // SerializeV2EndTable must come last. The order of the SerializeV2Data calls does not
            // have to follow the enum, because each one carries its own number.
            SerializeV2StartTable(bs);
            SerializeV2BasicTableData(bs, includeAll);

            // Each call passes the enum number, the current value, a value equal to the field's
            // starting value (0, false, true or "") and includeAll. All 27 enum entries appear
            // once in this block.
            SerializeV2Data(bs, (int)PropertyNumbers.DPT_DPT_Id_Main, DPT_DPT_Id_Main, 0, includeAll);
            SerializeV2Data(bs, (int)PropertyNumbers.POT_DAT_Id, POT_DAT_Id, 0, includeAll);
            SerializeV2Data(bs, (int)PropertyNumbers.POT_DAE_Id, POT_DAE_Id, 0, includeAll);
            SerializeV2Data(bs, (int)PropertyNumbers.POT_DAR_Id, POT_DAR_Id, 0, includeAll);
            SerializeV2Data(bs, (int)PropertyNumbers.POT_STS_Id_Custom, POT_STS_Id_Custom, 0, includeAll);
            SerializeV2Data(bs, (int)PropertyNumbers.POT_MobileMenuOption, POT_MobileMenuOption, false, includeAll);
            SerializeV2Data(bs, (int)PropertyNumbers.POT_SetsCustomStatus, POT_SetsCustomStatus, false, includeAll);
            SerializeV2Data(bs, (int)PropertyNumbers.POT_SetDelivery, POT_SetDelivery, false, includeAll);
            SerializeV2Data(bs, (int)PropertyNumbers.POT_SetPickup, POT_SetPickup, false, includeAll);

            SerializeV2Data(bs, (int)PropertyNumbers.DPT_NameMandatory, DPT_NameMandatory, false, includeAll);
            SerializeV2Data(bs, (int)PropertyNumbers.DPT_SignatureMandatory, DPT_SignatureMandatory, false, includeAll);
            SerializeV2Data(bs, (int)PropertyNumbers.DPT_RemarkMandatory, DPT_RemarkMandatory, false, includeAll);
            SerializeV2Data(bs, (int)PropertyNumbers.DPT_CommentMandatory, DPT_CommentMandatory, false, includeAll);
            SerializeV2Data(bs, (int)PropertyNumbers.DPT_PictureMandatory, DPT_PictureMandatory, false, includeAll);

            SerializeV2Data(bs, (int)PropertyNumbers.POT_PriceItemMandatory, POT_PriceItemMandatory, false, includeAll);
            SerializeV2Data(bs, (int)PropertyNumbers.POT_DeviationMandatory, POT_DeviationMandatory, false, includeAll);
            SerializeV2Data(bs, (int)PropertyNumbers.DPT_ScanComment, DPT_ScanComment, false, includeAll);
            SerializeV2Data(bs, (int)PropertyNumbers.DPT_ShowSubPodTypes, DPT_ShowSubPodTypes, false, includeAll);
            SerializeV2Data(bs, (int)PropertyNumbers.DPT_RequireSubPodTypes, DPT_RequireSubPodTypes, false, includeAll);

            // The pickup flags pass true here, matching their true initializers.
            SerializeV2Data(bs, (int)PropertyNumbers.DPT_AllowBeforePickup, DPT_AllowBeforePickup, true, includeAll);
            SerializeV2Data(bs, (int)PropertyNumbers.DPT_AllowAfterPickup, DPT_AllowAfterPickup, true, includeAll);

            SerializeV2Data(bs, (int)PropertyNumbers.DPT_Name, DPT_Name, "", includeAll);
            SerializeV2Data(bs, (int)PropertyNumbers.DPT_Descr, DPT_Descr, "", includeAll);
            SerializeV2Data(bs, (int)PropertyNumbers.DPT_ExternalId, DPT_ExternalId, "", includeAll);
            SerializeV2Data(bs, (int)PropertyNumbers.DPT_ExternalIdMain, DPT_ExternalIdMain, "", includeAll);

            SerializeV2Data(bs, (int)PropertyNumbers.DPT_Default, DPT_Default, false, includeAll);
            // DPT_Active passes true, matching its initializer rather than the false that
            // Deserialize resets it to.
            SerializeV2Data(bs, (int)PropertyNumbers.DPT_Active, DPT_Active, true, includeAll);

            // The changes gathered by RegisterChange are written inside the table, before its end
            // marker.
            SerializeChanges(bs, method, os);
            SerializeV2EndTable(bs);

            // If the item count did not move during the calls above, the position returns to where
            // this record began. The next write then overwrites the start and end markers. For
            // example, a count of 10 before and 10 after rewinds the stream.
            if (bs.DataItemsSerialized == currentItemLength)
                bs.Position = posCurrentItem;

            // This flag is set for FileDiff even when the rewind above removed the entry.
            if (method == SerializeMethod.FileDiff)
                SerializedToFile = true;

        }

        /// <summary>
        /// Applies one incoming binary value by its property number. Unknown numbers fall through
        /// the switch and are ignored.
        /// </summary>
        protected override void DeserializeV2(int propertyNumber, object data, DeviceInformation os)
        {
            // Each case unboxes with a cast, so data must be boxed as exactly int, bool or string
            // for the matching property. Any other type throws InvalidCastException.
            switch ((PropertyNumbers)propertyNumber)
            {
                // Assignment goes through the public setter. An incoming value equal to the
                // current one is ignored, while a different one is registered with RegisterChange
                // and flagged with SetDataChanged, just like a local edit.
                case PropertyNumbers.DPT_DPT_Id_Main: DPT_DPT_Id_Main = (int)data; break;
                case PropertyNumbers.POT_DAT_Id: POT_DAT_Id = (int)data; break;
                case PropertyNumbers.POT_DAE_Id: POT_DAE_Id = (int)data; break;
                case PropertyNumbers.POT_DAR_Id: POT_DAR_Id = (int)data; break;
                case PropertyNumbers.POT_STS_Id_Custom: POT_STS_Id_Custom = (int)data; break;
                case PropertyNumbers.POT_MobileMenuOption: POT_MobileMenuOption = (bool)data; break;

                case PropertyNumbers.DPT_NameMandatory: DPT_NameMandatory = (bool)data; break;
                case PropertyNumbers.DPT_SignatureMandatory: DPT_SignatureMandatory = (bool)data; break;
                case PropertyNumbers.DPT_RemarkMandatory: DPT_RemarkMandatory = (bool)data; break;
                case PropertyNumbers.DPT_CommentMandatory: DPT_CommentMandatory = (bool)data; break;
                case PropertyNumbers.DPT_PictureMandatory: DPT_PictureMandatory = (bool)data; break;

                case PropertyNumbers.POT_PriceItemMandatory: POT_PriceItemMandatory = (bool)data; break;
                case PropertyNumbers.POT_DeviationMandatory: POT_DeviationMandatory = (bool)data; break;
                case PropertyNumbers.DPT_ScanComment: DPT_ScanComment = (bool)data; break;
                case PropertyNumbers.DPT_ShowSubPodTypes: DPT_ShowSubPodTypes = (bool)data; break;
                case PropertyNumbers.DPT_RequireSubPodTypes: DPT_RequireSubPodTypes = (bool)data; break;

                case PropertyNumbers.DPT_AllowBeforePickup: DPT_AllowBeforePickup = (bool)data; break;
                case PropertyNumbers.DPT_AllowAfterPickup: DPT_AllowAfterPickup = (bool)data; break;
                case PropertyNumbers.POT_SetsCustomStatus: POT_SetsCustomStatus = (bool)data; break;
                case PropertyNumbers.POT_SetDelivery: POT_SetDelivery = (bool)data; break;
                case PropertyNumbers.POT_SetPickup: POT_SetPickup = (bool)data; break;

                // A null string from the stream is accepted by the cast and, if the field is not
                // already null, stored as a change.
                case PropertyNumbers.DPT_Name: DPT_Name = (string)data; break;
                case PropertyNumbers.DPT_Descr: DPT_Descr = (string)data; break;
                case PropertyNumbers.DPT_ExternalId: DPT_ExternalId = (string)data; break;
                case PropertyNumbers.DPT_ExternalIdMain: DPT_ExternalIdMain = (string)data; break;

                case PropertyNumbers.DPT_Default: DPT_Default = (bool)data; break;
                case PropertyNumbers.DPT_Active: DPT_Active = (bool)data; break;
            }
        }

        /// <summary>
        /// Time adjustment does nothing here. The ticks argument is ignored, and no field of this
        /// record is shifted.
        /// </summary>
        public override void AdjustTimes(long ticks)
        {
            return;
        }
        #endregion
    }
}
