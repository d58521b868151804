/*
 * Holds one record of ids, start and end quantities, name, description, order and two flags,
 * linked to a Shipment and kept in step with the sync layer. Each tracked setter ignores an
 * unchanged value; otherwise it calls RegisterChange with the property's number and new value,
 * stores the value, then calls SetDataChanged. SerializeV2 writes the record as a table of
 * numbered properties, and DeserializeV2 reads them back by the same numbers through those
 * setters, so PropertyNumbers is the contract between the two. The record's own id lives in the
 * base XXX_Id, its type name is looked up in a DataContainer's LooseItemType list, and Copy builds
 * a second instance by running the same setters.
 */
using System.Linq;

namespace Cyritia.Main.Mobile.SyncData
{
    public class LooseItem : SyncBase, IShipmentParent
    {
        protected int _DLB_Id;

        protected int _DLB_DEL_Id;

        protected int _DLB_LIT_Id;

        protected int? _DLB_StartingQuantity;

        protected int? _DLB_EndingQuantity;

        protected string _LIT_Name;

        protected string _LIT_Descr;

        protected int _LIT_Order;

        protected bool _Revoked;

        protected bool _DLB_Active;

        /// <summary>
        /// Reports Tables.LooseItem to the base class. The PropertyNumbers below are numbered
        /// within this table, not globally; LooseItemType reuses 1 to 4 for other properties.
        /// </summary>
        public override Tables Table
        {
            get
            {
                return Tables.LooseItem;
            }
        }

        /// <summary>
        /// Plain auto-property with no change tracking. ObjectListWithParent fills it when the item
        /// is added to a list owned by a Shipment, and Copy carries it over.
        /// </summary>
        public Shipment Shipment
        {
            get;
            set;
        }

        /// <summary>
        /// Reads and writes the base XXX_Id directly, so unlike the other properties, setting it
        /// neither registers a change nor sets DataChanged.
        /// </summary>
        public int DLB_Id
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

        public int DLB_DEL_Id
        {
            get
            {
                return _DLB_DEL_Id;
            }
            set
            {
                // An equal value returns early, so reassigning the current value records nothing.
                // RegisterChange runs before the field is updated, so during that call the field
                // still holds the old value.
                if (_DLB_DEL_Id != value)
                {
                    RegisterChange((int)PropertyNumbers.DLB_DEL_Id, value, "DLB_DEL_Id");
                    _DLB_DEL_Id = value;
                    SetDataChanged(true, "DLB_DEL_Id");
                }
            }
        }

        public int DLB_LIT_Id
        {
            get { return _DLB_LIT_Id; }
            set
            {
                if (_DLB_LIT_Id != value)
                {
                    RegisterChange((int)PropertyNumbers.DLB_LIT_Id, value, "DLB_LIT_Id");
                    _DLB_LIT_Id = value;
                    SetDataChanged(true, "DLB_LIT_Id");
                }
            }
        }

        public int? DLB_StartingQuantity
        {
            get { return _DLB_StartingQuantity; }
            set
            {
                // The int? comparison treats null as a distinct value: null to 5 or 5 to null
                // counts as a change, but null to null does not.
                if (_DLB_StartingQuantity != value)
                {
                    RegisterChange((int)PropertyNumbers.DLB_StartingQuantity, value, "DLB_StartingQuantity");
                    _DLB_StartingQuantity = value;
                    SetDataChanged(true, "DLB_StartingQuantity");
                }
            }
        }

        public int? DLB_EndingQuantity
        {
            get { return _DLB_EndingQuantity; }
            set
            {
                if (_DLB_EndingQuantity != value)
                {
                    RegisterChange((int)PropertyNumbers.DLB_EndingQuantity, value, "DLB_EndingQuantity");
                    _DLB_EndingQuantity = value;
                    SetDataChanged(true, "DLB_EndingQuantity");
                }
            }
        }

        public int LIT_Order
        {
            get { return _LIT_Order; }
            set
            {
                if (_LIT_Order != value)
                {
                    RegisterChange((int)PropertyNumbers.LIT_Order, value, "LIT_Order");
                    _LIT_Order = value;
                    SetDataChanged(true, "LIT_Order");
                }
            }
        }

        public string LIT_Descr
        {
            get { return _LIT_Descr; }
            set
            {
                // String != compares contents, so only a different text registers. null and ""
                // count as different, so setting "" on a fresh item, whose field starts null,
                // registers a change.
                if (_LIT_Descr != value)
                {
                    RegisterChange((int)PropertyNumbers.LIT_Descr, value, "LIT_Descr");
                    _LIT_Descr = value;
                    SetDataChanged(true, "LIT_Descr");
                }
            }
        }

        public string LIT_Name
        {
            get
            {
                return _LIT_Name;
            }
            set
            {
                if (_LIT_Name != value)
                {
                    RegisterChange((int)PropertyNumbers.LIT_Name, value, "LIT_Name");
                    _LIT_Name = value;
                    SetDataChanged(true, "LIT_Name");
                }
            }
        }

        public bool Revoked
        {
            get
            {
                return _Revoked;
            }
            set
            {
                if (_Revoked != value)
                {
                    RegisterChange((int)PropertyNumbers.Revoked, value, "Revoked");
                    _Revoked = value;
                    SetDataChanged(true, "Revoked");
                }
            }
        }

        /// <summary>
        /// Starts as "", the same value SerializeV2 passes as this property's default. The other
        /// string fields here start as null.
        /// </summary>
        protected string _DLB_ExternalId = "";
        public string DLB_ExternalId
        {
            get
            {
                return _DLB_ExternalId;
            }
            set
            {
                if (_DLB_ExternalId != value)
                {
                    RegisterChange((int)PropertyNumbers.DLB_ExternalId, value, "DLB_ExternalId");
                    _DLB_ExternalId = value;
                    SetDataChanged(true, "DLB_ExternalId");
                }
            }
        }

        public bool DLB_Active
        {
            get { return _DLB_Active; }
            set
            {
                if (_DLB_Active != value)
                {
                    RegisterChange((int)PropertyNumbers.DLB_Active, value, "DLB_Active");
                    _DLB_Active = value;
                    SetDataChanged(true, "DLB_Active");
                }
            }
        }

        /// <summary>
        /// Finds the name of the first LooseItemType whose LIT_Id equals DLB_LIT_Id by scanning
        /// dc.LooseItemTypes. Example: DLB_LIT_Id 3 with types of ids 1 and 3 returns the id-3
        /// type's name; with no match, such as an id of 0, it returns "". This lookup is separate
        /// from the item's own LIT_Name field.
        /// </summary>
        public string LIT_Type(DataContainer dc)
        {
            LooseItemType fit = dc.LooseItemTypes.FirstOrDefault(x => x.LIT_Id == DLB_LIT_Id);

            if (fit != null)
                return fit.LIT_Name;

            return "";
        }

        /// <summary>
        /// Property numbers shared by RegisterChange, SerializeV2 and DeserializeV2. Renumbering an
        /// entry makes data written under the old numbers land in a different property when it is
        /// read back.
        /// </summary>
        public enum PropertyNumbers
        {
            DLB_Id = 1,
            DLB_DEL_Id = 2,
            DLB_LIT_Id = 3,
            DLB_StartingQuantity = 4,
            DLB_EndingQuantity = 5,
            LIT_Name = 6,
            LIT_Descr = 7,
            LIT_Order = 8,
            Revoked = 9,
            DLB_ExternalId = 10,
            DLB_Active = 11
        }

        public static string Serialize(SerializeMethod method)
        {
            return "";
        }

        public static void Deserialize(ObjectData o, SerializeMethod method)
        {
        }

        /// <summary>
        /// Writes nothing unless HasChanges allows it for this method and includeAll. Otherwise it
        /// frames the record with start and end markers, writes the basic table data, then writes
        /// each property with its number, current value and a default value, followed by the
        /// registered changes.
        /// </summary>
        public void SerializeV2(BinarySerializer bs, SerializeMethod method, bool includeAll, DeviceInformation os)
        {
            if (HasChanges(method, includeAll))
            {
                // The position and item count are saved so an empty frame can be undone below.
                long pos = bs.Position;
                long orgLength = bs.DataItemsSerialized;
                SerializeV2StartTable(bs);
                SerializeV2BasicTableData(bs, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.DLB_Id, DLB_Id, 0, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.DLB_DEL_Id, DLB_DEL_Id, 0, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.DLB_LIT_Id, DLB_LIT_Id, 0, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.DLB_StartingQuantity, DLB_StartingQuantity, (int?)null, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.DLB_EndingQuantity, DLB_EndingQuantity, (int?)null, includeAll);
                // LIT_Order (8) is written before LIT_Name (6); each value carries its number, so
                // the write order need not follow the enum.
                SerializeV2Data(bs, (int)PropertyNumbers.LIT_Order, LIT_Order, 0, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.LIT_Name, LIT_Name, "", includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.LIT_Descr, LIT_Descr, "", includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.Revoked, Revoked, false, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.DLB_ExternalId, DLB_ExternalId, "", includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.DLB_Active, DLB_Active, false, includeAll);

                SerializeChanges(bs, method, os);
                SerializeV2EndTable(bs);
                // If no data item was counted since the start, the stream position goes back to
                // where this table began, so the next write overwrites the empty frame. Example: a
                // count of 40 before and still 40 after means a rewind.
                if (bs.DataItemsSerialized == orgLength)
                    bs.Position = pos;
                // Only the FileDiff method marks the item as written to file; other methods leave
                // SerializedToFile as it was.
                if (method == SerializeMethod.FileDiff)
                    SerializedToFile = true;
            }
        }

        /// <summary>
        /// Applies one incoming value by number through the public setters, so a value that differs
        /// from the current one registers a change and sets DataChanged, just like a local edit.
        /// Unboxing needs the exact boxed type: a boxed long for DLB_DEL_Id throws
        /// InvalidCastException. Numbers not listed fall to default and are ignored.
        /// </summary>
        protected override void DeserializeV2(int propertyNumber, object data, DeviceInformation os)
        {
            switch (propertyNumber)
            {
                case (int)PropertyNumbers.DLB_Id:
                    DLB_Id = (int)data;
                    break;
                case (int)PropertyNumbers.DLB_DEL_Id:
                    DLB_DEL_Id = (int)data;
                    break;
                case (int)PropertyNumbers.DLB_LIT_Id:
                    DLB_LIT_Id = (int)data;
                    break;
                case (int)PropertyNumbers.DLB_StartingQuantity:
                    DLB_StartingQuantity = (int?)data;
                    break;
                case (int)PropertyNumbers.DLB_EndingQuantity:
                    DLB_EndingQuantity = (int?)data;
                    break;
                case (int)PropertyNumbers.LIT_Name:
                    LIT_Name = (string)data;
                    break;
                case (int)PropertyNumbers.LIT_Descr:
                    LIT_Descr = (string)data;
                    break;
                case (int)PropertyNumbers.LIT_Order:
                    LIT_Order = (int)data;
                    break;
                case (int)PropertyNumbers.Revoked:
                    Revoked = (bool)data;
                    break;
                case (int)PropertyNumbers.DLB_ExternalId:
                    DLB_ExternalId = (string)data;
                    break;
                case (int)PropertyNumbers.DLB_Active:
                    DLB_Active = (bool)data;
                    break;
                default:
                    break;
            }
        }

        public override void AdjustTimes(long ticks)
        {
        }

        /// <summary>
        /// The object initializer runs after the constructor and assigns properties in the listed
        /// order. Tracked setters whose value differs from the new object's starting value call
        /// RegisterChange and SetDataChanged, so DataChanged is assigned last to replace their
        /// effect with the source's flag. DontRegisterChanges is copied partway down, so setters
        /// listed before it run under the new object's own setting.
        /// </summary>
        public LooseItem Copy()
        {
            return new LooseItem
            {
                AdjustedTimes = AdjustedTimes,
                ChildrenSerializedToFile = ChildrenSerializedToFile,
                Confirmed = Confirmed,
                ContainsData = ContainsData,
                DLB_Active = DLB_Active,
                DLB_DEL_Id = DLB_DEL_Id,
                DLB_EndingQuantity = DLB_EndingQuantity,
                DLB_ExternalId = DLB_ExternalId,
                DLB_Id = DLB_Id,
                DLB_LIT_Id = DLB_LIT_Id,
                DLB_StartingQuantity = DLB_StartingQuantity,
                DontRegisterChanges = DontRegisterChanges,
                ExtraData = ExtraData,
                invariant = invariant,
                LIT_Descr = LIT_Descr,
                LIT_Name = LIT_Name,
                LIT_Order = LIT_Order,
                NotInDatabase = NotInDatabase,
                OFF_Id = OFF_Id,
                Response = Response,
                Revoked = Revoked,
                SerializedToFile = SerializedToFile,
                Shipment = Shipment,
                SyncRequired = SyncRequired,
                XXX_Id = XXX_Id,
                DataChanged = DataChanged
            };
        }
    }
}
