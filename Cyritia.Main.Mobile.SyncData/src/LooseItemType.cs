/*
 * Holds one type entry (id, display order, name and active flag) that LooseItem.LIT_Type looks up
 * by id. It uses the same change-tracking setters, numbered-property serialization and
 * setter-based deserialization as LooseItem. Its property numbers start again at 1, so they only
 * have meaning together with Tables.LooseItemType.
 */
namespace Cyritia.Main.Mobile.SyncData
{
    public class LooseItemType : SyncBase
    {
        protected int _LIT_Id;

        protected int _LIT_Order;

        /// <summary>
        /// The initializers "" and true equal the defaults that SerializeV2 passes for LIT_Name and
        /// LIT_Active, so a fresh object starts at those defaults.
        /// </summary>
        protected string _LIT_Name = "";

        protected bool _LIT_Active = true;

        public override Tables Table
        {
            get
            {
                return Tables.LooseItemType;
            }
        }

        /// <summary>
        /// Maps to the base XXX_Id without registering a change. LooseItem.LIT_Type matches
        /// DLB_LIT_Id against this value.
        /// </summary>
        public int LIT_Id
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

        public int LIT_Order
        {
            get
            {
                return _LIT_Order;
            }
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

        public bool LIT_Active
        {
            get
            {
                return _LIT_Active;
            }
            set
            {
                // A change registers only when the flag flips; setting true on a new object does
                // nothing, because the field already starts as true.
                if (_LIT_Active != value)
                {
                    RegisterChange((int)PropertyNumbers.LIT_Active, value, "LIT_Active");
                    _LIT_Active = value;
                    SetDataChanged(true, "LIT_Active");
                }
            }
        }

        /// <summary>
        /// LIT_Order is 2 here but 8 in LooseItem, so these numbers must not be mixed across
        /// tables.
        /// </summary>
        public enum PropertyNumbers
        {
            LIT_Id = 1,
            LIT_Order = 2,
            LIT_Name = 3,
            LIT_Active = 4,
        }

        public static string Serialize(SerializeMethod method)
        {
            return "";
        }

        public static void Deserialize(ObjectData o, SerializeMethod method)
        {
        }

        public void SerializeV2(BinarySerializer bs, SerializeMethod method, bool includeAll, DeviceInformation os)
        {
            if (HasChanges(method, includeAll))
            {
                long pos = bs.Position;
                long orgLength = bs.DataItemsSerialized;
                SerializeV2StartTable(bs);
                SerializeV2BasicTableData(bs, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.LIT_Id, LIT_Id, 0, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.LIT_Order, LIT_Order, 0, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.LIT_Name, LIT_Name, "", includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.LIT_Active, LIT_Active, true, includeAll);

                SerializeChanges(bs, method, os);
                SerializeV2EndTable(bs);
                // Rewinds to the saved position when no data item was added, dropping the empty
                // table frame.
                if (bs.DataItemsSerialized == orgLength)
                    bs.Position = pos;
                if (method == SerializeMethod.FileDiff)
                    SerializedToFile = true;
            }
        }

        /// <summary>
        /// Follows the same rules as LooseItem: values pass through the setters, unboxing needs the
        /// exact type, and unlisted numbers are skipped.
        /// </summary>
        protected override void DeserializeV2(int propertyNumber, object data, DeviceInformation os)
        {
            switch (propertyNumber)
            {
                case (int)PropertyNumbers.LIT_Id:
                    LIT_Id = (int)data;
                    break;
                case (int)PropertyNumbers.LIT_Order:
                    LIT_Order = (int)data;
                    break;
                case (int)PropertyNumbers.LIT_Name:
                    LIT_Name = (string)data;
                    break;
                case (int)PropertyNumbers.LIT_Active:
                    LIT_Active = (bool)data;
                    break;
                default:
                    break;
            }
        }

        public override void AdjustTimes(long ticks)
        {
        }
    }
}
