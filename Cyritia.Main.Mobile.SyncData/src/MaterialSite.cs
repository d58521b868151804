/*
 * Holds one site record of code, name, external id, description and active flag. It uses
 * change-tracking setters, numbered-property serialization and setter-based deserialization in the
 * same pattern as LooseItem. It also defines an ordering by name, so lists of these objects sort
 * by name through either CompareTo overload. The id maps to the base XXX_Id and, unlike
 * LooseItemType's id, has no property number of its own.
 */
using NodaTime;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Cyritia.Main.Mobile.SyncData
{
    public class MaterialSite : SyncBase, IComparable, IComparable<MaterialSite>
    {
        /// <summary>
        /// All string fields start as "" and the flag as true, the same defaults SerializeV2 passes
        /// below, so a new site starts at its serialization defaults.
        /// </summary>
        protected string _MAS_Code = "";
        protected string _MAS_Name = "";
        protected string _MAS_ExternalId = "";
        protected string _MAS_Descr = "";
        protected bool _MAS_Active = true;

        public override Tables Table
        {
            get
            {
                return Tables.MaterialSite;
            }
        }

        /// <summary>
        /// No PropertyNumbers entry exists for this id, so none of the SerializeV2Data calls below
        /// write it, and DeserializeV2 has no case that sets it.
        /// </summary>
        public int MAS_Id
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

        public string MAS_Code
        {
            get
            {
                return _MAS_Code;
            }
            set
            {
                if (_MAS_Code != value)
                {
                    RegisterChange((int)PropertyNumbers.MAS_Code,value, "MAS_Code");
                    _MAS_Code = value;
                    SetDataChanged(true, "MAS_Code");
                }
            }
        }
        public string MAS_Name
        {
            get
            {
                return _MAS_Name;
            }
            set
            {
                if (_MAS_Name != value)
                {
                    RegisterChange((int)PropertyNumbers.MAS_Name, value, "MAS_Name");
                    _MAS_Name = value;
                    SetDataChanged(true, "MAS_Name");
                }
            }
        }

        public string MAS_Descr
        {
            get
            {
                return _MAS_Descr;
            }
            set
            {
                if (_MAS_Descr != value)
                {
                    RegisterChange((int)PropertyNumbers.MAS_Descr, value, "MAS_Descr");
                    _MAS_Descr = value;
                    SetDataChanged(true, "MAS_Descr");
                }
            }
        }

        public string MAS_ExternalId
        {
            get
            {
                return _MAS_ExternalId;
            }
            set
            {
                if (_MAS_ExternalId != value)
                {
                    RegisterChange((int)PropertyNumbers.MAS_ExternalId, value, "MAS_ExternalId");
                    _MAS_ExternalId = value;
                    SetDataChanged(true, "MAS_ExternalId");
                }
            }
        }
        public bool MAS_Active
        {
            get
            {
                return _MAS_Active;
            }
            set
            {
                if (_MAS_Active != value)
                {
                    RegisterChange((int)PropertyNumbers.MAS_Active,value, "MAS_Active");
                    _MAS_Active = value;
                    SetDataChanged(true, "MAS_Active");
                }
            }
        }

        /// <summary>
        /// MAS_Descr is 5 but is written fourth in SerializeV2. The numbers, not the declaration or
        /// write order, identify each value in the stream.
        /// </summary>
        public enum PropertyNumbers
        {
            MAS_Code = 1,
            MAS_Name = 2,
            MAS_ExternalId = 3,
            MAS_Active = 4,
            MAS_Descr = 5
        }

        /// <summary>
        /// Orders by name with string.Compare, which is culture-sensitive and places null before
        /// any string. Example: "alpha" against "Beta" gives a negative result, so alpha sorts
        /// first, even though an ordinal comparison would put uppercase B first.
        /// </summary>
        public int CompareTo(MaterialSite m)
        {
            return string.Compare(_MAS_Name, m._MAS_Name);
        }

        /// <summary>
        /// Any argument that is not a MaterialSite, including null, compares as equal (0) rather
        /// than throwing.
        /// </summary>
        public override int CompareTo(object obj)
        {
            MaterialSite m = obj as MaterialSite;

            if (m == null)
                return 0;

            return CompareTo(m);
        }

        public void SerializeV2(BinarySerializer bs, SerializeMethod method, bool includeAll, DeviceInformation os)
        {
            // Writes only when HasChanges allows it. Each string property is passed with "" as its
            // default, and the flag with true.
            if (HasChanges(method, includeAll))
            {
                long pos = bs.Position;
                long orgLength = bs.DataItemsSerialized;
                SerializeV2StartTable(bs);
                SerializeV2BasicTableData(bs, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.MAS_Code, MAS_Code, "", includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.MAS_Name, MAS_Name, "", includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.MAS_ExternalId, MAS_ExternalId, "", includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.MAS_Descr, MAS_Descr, "", includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.MAS_Active, MAS_Active, true, includeAll);

                SerializeChanges(bs, method, os);
                SerializeV2EndTable(bs);
                // An unchanged item count means nothing was written, so the position returns to
                // the table's start and the next write overwrites the empty frame.
                if (bs.DataItemsSerialized == orgLength)
                    bs.Position = pos;
                if (method == SerializeMethod.FileDiff)
                    SerializedToFile = true;
            }
        }

        /// <summary>
        /// Numbers not listed are ignored. Known ones go through the setters, so differing values
        /// are registered as changes.
        /// </summary>
        protected override void DeserializeV2(int propertyNumber, object data, DeviceInformation os)
        {
            switch (propertyNumber)
            {
                case (int)PropertyNumbers.MAS_Code:
                    MAS_Code = (string)data;
                    break;
                case (int)PropertyNumbers.MAS_Name:
                    MAS_Name = (string)data;
                    break;
                case (int)PropertyNumbers.MAS_ExternalId:
                    MAS_ExternalId = (string)data;
                    break;
                case (int)PropertyNumbers.MAS_Active:
                    MAS_Active = (bool)data;
                    break;
                case (int)PropertyNumbers.MAS_Descr:
                    MAS_Descr = (string)data;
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
