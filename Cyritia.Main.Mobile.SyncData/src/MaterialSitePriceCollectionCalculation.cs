/*
 * Records one link between a material site, a price collection calculation and a price list item,
 * exchanged through the V2 binary format. Each id setter registers a change under its property
 * number, stores the value, then flags the object as changed. DeserializeV2 assigns through those
 * setters, so values read from a stream are tracked like local edits. SerializeV2 writes a table
 * record only when HasChanges allows it, and the two CompareTo overloads let rows be sorted by id.
 */
using System;

namespace Cyritia.Main.Mobile.SyncData
{
    /// <summary>
    /// Links a material site (MAP_MAS_Id) to a price collection calculation (MAP_PCC_Id) and a
    /// price list item (PLI_Id).
    /// </summary>
    public class MaterialSitePriceCollectionCalculation : SyncBase, IComparable, IComparable<MaterialSitePriceCollectionCalculation>
    {
        public override Tables Table
        {
            get
            {
                return Tables.MaterialSitePriceCollectionCalculation;
            }
        }

        /// <summary>
        /// MAP_Id reads and writes XXX_Id, not this field.
        /// </summary>
        protected int _MAP_Id;

        /// <summary>
        /// The id has no property number and is not passed through SerializeV2Data here.
        /// </summary>
        public int MAP_Id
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

        protected int _MAP_MAS_Id;

        public int MAP_MAS_Id
        {
            get
            {
                return _MAP_MAS_Id;
            }
            set
            {
                // The equality check means assigning the current value registers nothing and
                // leaves the changed flag untouched.
                if (_MAP_MAS_Id != value)
                {
                    // The change is registered before the field is stored, so the old value is
                    // still in the field when RegisterChange runs.
                    RegisterChange((int)PropertyNumbers.MAP_MAS_Id, value, "MAP_MAS_Id");
                    _MAP_MAS_Id = value;
                    SetDataChanged(true, "MAP_MAS_Id");
                }
            }
        }

        protected int _MAP_PCC_Id;

        public int MAP_PCC_Id
        {
            get
            {
                return _MAP_PCC_Id;
            }
            set
            {
                if (_MAP_PCC_Id != value)
                {
                    RegisterChange((int)PropertyNumbers.MAP_PCC_Id, value, "MAP_PCC_Id");
                    _MAP_PCC_Id = value;
                    SetDataChanged(true, "MAP_PCC_Id");
                }
            }
        }

        protected int _PLI_Id;

        public int PLI_Id
        {
            get
            {
                return _PLI_Id;
            }
            set
            {
                if (_PLI_Id != value)
                {
                    RegisterChange((int)PropertyNumbers.PLI_Id, value, "PLI_Id");
                    _PLI_Id = value;
                    SetDataChanged(true, "PLI_Id");
                }
            }
        }

        /// <summary>
        /// These numbers are the keys SerializeV2 writes and DeserializeV2 matches. Numbering
        /// starts at 1 with MAP_MAS_Id, and the id has no entry.
        /// </summary>
        public enum PropertyNumbers
        {
            MAP_MAS_Id = 1,
            MAP_PCC_Id = 2,
            PLI_Id = 3
        }

        /// <summary>
        /// Orders items by MAP_Id; equal ids yield 0.
        /// </summary>
        public int CompareTo(MaterialSitePriceCollectionCalculation m)
        {
            // For example, MAP_Id 3 against 7 gives a negative result, so 3 sorts first. A null
            // argument throws NullReferenceException here, because m.MAP_Id is read directly.
            return MAP_Id.CompareTo(m.MAP_Id);
        }

        public override int CompareTo(object obj)
        {
            MaterialSitePriceCollectionCalculation m = obj as MaterialSitePriceCollectionCalculation;

            // A non-matching object gives 0.
            if (m == null)
                return 0;

            return CompareTo(m);
        }

        public void SerializeV2(BinarySerializer bs, SerializeMethod method, bool includeAll, DeviceInformation os)
        {
            if (HasChanges(method, includeAll))
            {
                // The stream position and item count are saved before the table start is written,
                // so the whole record can be taken back out.
                long pos = bs.Position;
                long orgLength = bs.DataItemsSerialized;
                SerializeV2StartTable(bs);
                SerializeV2BasicTableData(bs, includeAll);
                // Each id is passed with 0 as its default, which matches the fields' initial
                // value.
                SerializeV2Data(bs, (int)PropertyNumbers.MAP_MAS_Id, MAP_MAS_Id, 0, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.MAP_PCC_Id, MAP_PCC_Id, 0, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.PLI_Id, PLI_Id, 0, includeAll);

                SerializeChanges(bs, method, os);
                SerializeV2EndTable(bs);
                // Resets the position when no data item was written, dropping the empty record.
                if (bs.DataItemsSerialized == orgLength)
                    bs.Position = pos;
                // This is set even when the record was rewound because no item was written.
                if (method == SerializeMethod.FileDiff)
                    SerializedToFile = true;
            }
        }

        protected override void DeserializeV2(int propertyNumber, object data, DeviceInformation os)
        {
            switch (propertyNumber)
            {
                // Each case casts to int, so a boxed value of any other type throws
                // InvalidCastException.
                case (int)PropertyNumbers.MAP_MAS_Id:
                    MAP_MAS_Id = (int)data;
                    break;
                case (int)PropertyNumbers.MAP_PCC_Id:
                    MAP_PCC_Id = (int)data;
                    break;
                case (int)PropertyNumbers.PLI_Id:
                    PLI_Id = (int)data;
                    break;
                // Unknown property numbers are ignored.
                default:
                    break;
            }
        }

        /// <summary>
        /// No time fields exist, so the tick offset is ignored and AdjustedTimes is never set.
        /// </summary>
        public override void AdjustTimes(long ticks)
        {
        }
    }
}
