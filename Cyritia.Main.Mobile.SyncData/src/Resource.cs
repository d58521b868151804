/*
 * Holds one resource record as a sync record: name, short id, external ids, active and driver
 * flags, login username and password, and an SMS phone number. Each setter ignores an equal value;
 * otherwise it calls RegisterChange with the property's number before storing the field, then
 * calls SetDataChanged. SerializeV2 writes six of the numbered properties with defaults matching
 * their initial values, and DeserializeV2 reads the same six back through the setters. Resources
 * sort by short id, then by name.
 */
using System;

namespace Cyritia.Main.Mobile.SyncData
{
    /// <summary>
    /// Both CompareTo overloads order by RES_ShortId, then by RES_Name, so sorting a list of
    /// resources groups equal short ids together.
    /// </summary>
    public class Resource : SyncBase, System.IComparable, System.IComparable<Resource>
    {
        /// <summary>
        /// Numbers 1 to 9 are passed to RegisterChange. SerializeV2 and DeserializeV2 handle only 1
        /// to 5 and 8.
        /// </summary>
        public enum PropertyNumbers
        {
            RES_Name = 1,
            RES_ShortId = 2,
            RES_ExternalId = 3,
            RES_ExternalSupplierId = 4,
            RES_Active = 5,
            RES_Username = 6,
            RES_Password = 7,
            RES_Driver = 8,
            RES_SMSPhoneNumber = 9,
        }


        /// <summary>
        /// These initial values match the defaults passed in SerializeV2 ("", 0 and true), so a
        /// fresh Resource holds its default values.
        /// </summary>
        protected string _RES_Name = "";
        protected string _RES_ShortId = "";
        protected string _RES_ExternalId = "";
        protected int _RES_ExternalSupplierId = 0;
        protected bool _RES_Active = true;
        protected bool _RES_Driver = true;
        private string _RES_Username = "";
        private string _RES_Password = "";
        private string _RES_SMSPhoneNumber = "";

        public override Tables Table { get { return Tables.Resource; } }
        /// <summary>
        /// RES_Id reads and writes the inherited XXX_Id, so the two always hold the same value.
        /// </summary>
        public int RES_Id
        {
            get { return XXX_Id; }
            set { XXX_Id = value; }
        }
        public string RES_Name
        {
            get { return _RES_Name; }
            set
            {
                if (_RES_Name != value)
                {
                    RegisterChange((int)PropertyNumbers.RES_Name, value, "RES_Name");
                    _RES_Name = value;
                    SetDataChanged(true, "RES_Name");
                }
            }
        }
        public string RES_ShortId
        {
            get { return _RES_ShortId; }
            set
            {
                if (_RES_ShortId != value)
                {
                    RegisterChange((int)PropertyNumbers.RES_ShortId, value, "RES_ShortId");
                    _RES_ShortId = value;
                    SetDataChanged(true, "RES_ShortId");
                }
            }
        }
        public string RES_ExternalId
        {
            get { return _RES_ExternalId; }
            set
            {
                if (_RES_ExternalId != value)
                {
                    RegisterChange((int)PropertyNumbers.RES_ExternalId, value, "RES_ExternalId");
                    _RES_ExternalId = value;
                    SetDataChanged(true, "RES_ExternalId");
                }
            }
        }
        public int RES_ExternalSupplierId
        {
            get { return _RES_ExternalSupplierId; }
            set
            {
                if (_RES_ExternalSupplierId != value)
                {
                    RegisterChange((int)PropertyNumbers.RES_ExternalSupplierId, value, "RES_ExternalSupplierId");
                    _RES_ExternalSupplierId = value;
                    SetDataChanged(true, "RES_ExternalSupplierId");
                }
            }
        }
        public bool RES_Active
        {
            get { return _RES_Active; }
            set
            {
                if (_RES_Active != value)
                {
                    RegisterChange((int)PropertyNumbers.RES_Active, value, "RES_Active");
                    _RES_Active = value;
                    SetDataChanged(true, "RES_Active");
                }
            }
        }
        public bool RES_Driver
        {
            get { return _RES_Driver; }
            set
            {
                if (_RES_Driver != value)
                {
                    RegisterChange((int)PropertyNumbers.RES_Driver, value, "RES_Driver");
                    _RES_Driver = value;
                    SetDataChanged(true, "RES_Driver");
                }
            }
        }

        /// <summary>
        /// Writes nothing unless HasChanges approves. Otherwise it frames the basic table data, six
        /// properties and SerializeChanges between SerializeV2StartTable and SerializeV2EndTable.
        /// </summary>
        public void SerializeV2(BinarySerializer bs, SerializeMethod method, bool includeAll, DeviceInformation os)
        {
            if (HasChanges(method, includeAll))
            {
                long StartPos = bs.Position;
                long StartCount = bs.DataItemsSerialized;
                SerializeV2StartTable(bs);
                SerializeV2BasicTableData(bs, includeAll);
                // RES_Username, RES_Password and RES_SMSPhoneNumber are not among these direct
                // writes. Each remaining value is paired with its default.
                SerializeV2Data(bs, (int)PropertyNumbers.RES_Name, RES_Name, "", includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.RES_ShortId, RES_ShortId, "", includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.RES_ExternalId, RES_ExternalId, "", includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.RES_ExternalSupplierId, RES_ExternalSupplierId, 0, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.RES_Active, RES_Active, true, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.RES_Driver, RES_Driver, true, includeAll);
                SerializeChanges(bs, method, os);
                SerializeV2EndTable(bs);
                // If no data item was added, the stream position returns to StartPos, so the next
                // write begins where this table's start marker was.
                if (bs.DataItemsSerialized == StartCount)
                {
                    bs.Position = StartPos;
                }
                // Only a FileDiff pass sets SerializedToFile.
                if (method == SerializeMethod.FileDiff)
                {
                    SerializedToFile = true;
                }
            }
        }

        /// <summary>
        /// Values pass through the setters, so differing ones are registered as changes. Numbers
        /// without a case, including 6, 7 and 9, are ignored.
        /// </summary>
        protected override void DeserializeV2(int propertyNumber, object data, DeviceInformation os)
        {
            switch ((PropertyNumbers)propertyNumber)
            {
                case PropertyNumbers.RES_Name:
                    RES_Name = (string)data;
                    break;
                case PropertyNumbers.RES_ShortId:
                    RES_ShortId = (string)data;
                    break;
                case PropertyNumbers.RES_ExternalId:
                    RES_ExternalId = (string)data;
                    break;
                case PropertyNumbers.RES_ExternalSupplierId:
                    RES_ExternalSupplierId = (int)data;
                    break;
                case PropertyNumbers.RES_Active:
                    RES_Active = (bool)data;
                    break;
                case PropertyNumbers.RES_Driver:
                    RES_Driver = (bool)data;
                    break;
            }
        }

        #region IComparable Members

        /// <summary>
        /// Short ids are tested with ordinal == first; only an exact match falls through to a
        /// culture-sensitive String.Compare of the names. Example: short ids "A1" and "A1" with
        /// names "B" and "A" compare the names and return a positive value. A null r throws
        /// NullReferenceException.
        /// </summary>
        public int CompareTo(Resource r)
        {
            if (_RES_ShortId == r._RES_ShortId)
            {
                return String.Compare(_RES_Name, r._RES_Name);
            }
            return String.Compare(_RES_ShortId, r._RES_ShortId);
        }

        /// <summary>
        /// A null or non-Resource argument returns 0, so it sorts as equal to this resource rather
        /// than throwing.
        /// </summary>
        public override int CompareTo(object obj)
        {
            Resource r = obj as Resource;
            if (r == null)
                return 0;
            return CompareTo(r);
        }

        #endregion //IComparable Members
        /// <summary>
        /// The record has no time field, so there is nothing to shift.
        /// </summary>
        public override void AdjustTimes(long ticks) { }
        /// <summary>
        /// This setter registers its change under RES_Username's number, and SetDataChanged flags
        /// it, like the other setters.
        /// </summary>
        public string RES_Username
        {
            get { return _RES_Username; }
            set
            {
                if (_RES_Username != value)
                {
                    RegisterChange((int)PropertyNumbers.RES_Username, value, "RES_Username");
                    _RES_Username = value;
                    SetDataChanged(true, "RES_Username");
                }
            }
        }

        /// <summary>
        /// An equal string is ignored. A new one is passed to RegisterChange with RES_Password's
        /// number before being stored.
        /// </summary>
        public string RES_Password
        {
            get { return _RES_Password; }
            set
            {
                if (_RES_Password != value)
                {
                    RegisterChange((int)PropertyNumbers.RES_Password, value, "RES_Password");
                    _RES_Password = value;
                    SetDataChanged(true, "RES_Password");
                }
            }
        }
        public string RES_SMSPhoneNumber
        {
            get { return _RES_SMSPhoneNumber; }
            set
            {
                if (_RES_SMSPhoneNumber != value)
                {
                    RegisterChange((int)PropertyNumbers.RES_SMSPhoneNumber, value, "RES_SMSPhoneNumber");
                    _RES_SMSPhoneNumber = value;
                    SetDataChanged(true, "RES_SMSPhoneNumber");
                }
            }
        }
    }
}
