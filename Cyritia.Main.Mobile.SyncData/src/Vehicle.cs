/*
 * Holds one vehicle row that is synced through change-tracked properties. Each tracked setter
 * skips equal values, registers the new value under its property number before storing it, and
 * then raises the data-changed event. SerializeV2 writes a binary table block with the fields and
 * any pending changes, and rewinds the stream when no item ends up in it. DeserializeV2 maps
 * incoming property numbers back through the same setters. The two CompareTo methods give a sort
 * order for vehicle lists.
 */
namespace Cyritia.Main.Mobile.SyncData
{
    using System;

    /// <summary>
    /// Vehicle record synced with the office system; ordered by number, then name, then
    /// registration number.
    /// </summary>
    public class Vehicle : SyncBase, IComparable, IComparable<Vehicle>

    {
        #region Property numbers

        /// <summary>
        /// VHC_Active is 6, VHC_Username is 7 and VHC_Password is 8. Numbers 7 and 8 appear only in
        /// change registration, not in SerializeV2 or DeserializeV2.
        /// </summary>
        public enum PropertyNumbers
        {
            /// <summary>
            /// These are wire keys counting up from 1; append new members at the end so existing
            /// numbers stay the same.
            /// </summary>
            VHC_Number = 1,
            VHC_Name,
            VHC_RegNo,
            VHC_ExternalId,
            VHC_ExternalSupplierId,
            VHC_Active,
            VHC_Username,
            VHC_Password
        }

        #endregion Property numbers

        #region Data

        protected string _VHC_Number = "";
        protected string _VHC_Name = "";
        protected string _VHC_RegNo = "";
        protected string _VHC_ExternalId = "";
        /// <summary>
        /// Starts at 0, the same default that SerializeV2 passes for this field.
        /// </summary>
        protected int _VHC_ExternalSupplierId;
        /// <summary>
        /// A new vehicle starts out active, which matches the default of true used in the binary
        /// output.
        /// </summary>
        protected bool _VHC_Active = true;
        /// <summary>
        /// Unlike the other fields these are private, so subclasses reach them only through the
        /// properties, which register changes.
        /// </summary>
        private string _VHC_Username = "";
        private string _VHC_Password = "";

        #endregion Data

        #region Table implementation

        public override Tables Table
        {
            get { return Tables.Vehicle; }
        }

        #endregion Table implementation

        #region Properties

        /// <summary>
        /// Stores the id in the base class and registers no change, unlike the field setters below.
        /// </summary>
        public int VHC_Id
        {
            get { return base.XXX_Id; }
            set { base.XXX_Id = value; }
        }

        public string VHC_Number
        {
            get { return _VHC_Number; }
            set
            {
                // String != compares by ordinal value, so a change in case alone counts as a
                // change. Setting null while the field holds "" also counts as a change.
                if (_VHC_Number != value)
                {
                    // RegisterChange runs before the field is written, so it still sees the old
                    // value.
                    RegisterChange((int)PropertyNumbers.VHC_Number, value, "VHC_Number");
                    _VHC_Number = value;
                    SetDataChanged(true, "VHC_Number");
                }
            }
        }

        public string VHC_Name
        {
            get { return _VHC_Name; }
            set
            {
                if (_VHC_Name != value)
                {
                    RegisterChange((int)PropertyNumbers.VHC_Name, value, "VHC_Name");
                    _VHC_Name = value;
                    SetDataChanged(true, "VHC_Name");
                }
            }
        }

        public string VHC_RegNo
        {
            get { return _VHC_RegNo; }
            set
            {
                if (_VHC_RegNo != value)
                {
                    RegisterChange((int)PropertyNumbers.VHC_RegNo, value, "VHC_RegNo");
                    _VHC_RegNo = value;
                    SetDataChanged(true, "VHC_RegNo");
                }
            }
        }

        public string VHC_ExternalId
        {
            get { return _VHC_ExternalId; }
            set
            {
                if (_VHC_ExternalId != value)
                {
                    RegisterChange((int)PropertyNumbers.VHC_ExternalId, value, "VHC_ExternalId");
                    _VHC_ExternalId = value;
                    SetDataChanged(true, "VHC_ExternalId");
                }
            }
        }

        public int VHC_ExternalSupplierId
        {
            get { return _VHC_ExternalSupplierId; }
            set
            {
                if (_VHC_ExternalSupplierId != value)
                {
                    RegisterChange((int)PropertyNumbers.VHC_ExternalSupplierId, value, "VHC_ExternalSupplierId");
                    _VHC_ExternalSupplierId = value;
                    SetDataChanged(true, "VHC_ExternalSupplierId");
                }
            }
        }

        public bool VHC_Active
        {
            get { return _VHC_Active; }
            set
            {
                if (_VHC_Active != value)
                {
                    RegisterChange((int)PropertyNumbers.VHC_Active, value, "VHC_Active");
                    _VHC_Active = value;
                    SetDataChanged(true, "VHC_Active");
                }
            }
        }

        #endregion Properties

        #region SerializeV2

        /// <summary>
        /// Username and Password are not written in this block, although their setters register
        /// changes that SerializeChanges may include.
        /// </summary>
        public void SerializeV2(BinarySerializer bs, SerializeMethod method, bool includeAll, DeviceInformation os)
        {
            if (HasChanges(method, includeAll))
            {
                // These two values are the rollback point used after the end marker is written.
                long beforePosition = bs.Position;
                long beforeSerializedItemCount = bs.DataItemsSerialized;
                SerializeV2StartTable(bs);
                SerializeV2BasicTableData(bs, includeAll);

                // Each field is handed over with its wire number and the default value of its
                // type, here "" for strings.
                SerializeV2Data(bs, (int)PropertyNumbers.VHC_Number, VHC_Number, "", includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.VHC_Name, VHC_Name, "", includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.VHC_RegNo, VHC_RegNo, "", includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.VHC_ExternalId, VHC_ExternalId, "", includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.VHC_ExternalSupplierId, VHC_ExternalSupplierId, 0, includeAll);
                // The default passed here is true, not false, to match the field initializer.
                SerializeV2Data(bs, (int)PropertyNumbers.VHC_Active, VHC_Active, true, includeAll);

                // Called after the field data and before the end marker, so the pending changes
                // land inside this table block.
                SerializeChanges(bs, method, os);

                SerializeV2EndTable(bs);

                // If the block holds no items, the stream is rewound so that no empty table is
                // left behind.
                if (bs.DataItemsSerialized == beforeSerializedItemCount)
                {
                    bs.Position = beforePosition;
                }

                // Other methods leave SerializedToFile unchanged.
                if (method == SerializeMethod.FileDiff)
                {
                    SerializedToFile = true;
                }
            }
        }

        /// <summary>
        /// Goes through the setters, so incoming values also raise change registration and events;
        /// Username and Password are not handled here.
        /// </summary>
        protected override void DeserializeV2(int propertyNumber, object data, DeviceInformation os)
        {
            // Numbers not listed here, including 7 and 8, fall through and change nothing.
            switch ((PropertyNumbers)propertyNumber)
            {
                case PropertyNumbers.VHC_Number: VHC_Number = (string)data; break;
                case PropertyNumbers.VHC_Name: VHC_Name = (string)data; break;
                case PropertyNumbers.VHC_RegNo: VHC_RegNo = (string)data; break;
                case PropertyNumbers.VHC_ExternalId: VHC_ExternalId = (string)data; break;
                // Unboxing needs exactly a boxed int, so a boxed long or short throws an
                // InvalidCastException.
                case PropertyNumbers.VHC_ExternalSupplierId: VHC_ExternalSupplierId = (int)data; break;
                case PropertyNumbers.VHC_Active: VHC_Active = (bool)data; break;
            }
        }

        #endregion SerializeV2

        #region IComparable Members

        /// <summary>
        /// string.Compare uses the current culture, so the order can differ between device locales;
        /// a null v throws.
        /// </summary>
        public int CompareTo(Vehicle v)
        {
            // Equality here is ordinal, but ordering uses culture-aware string.Compare. Numbers
            // compare as text, so "10" sorts before "9".
            if (_VHC_Number == v._VHC_Number)
            {
                if (_VHC_Name == v._VHC_Name)
                {
                    // Only when number and name both match does the registration number decide.
                    // The result is 0 only if the registration numbers also compare equal.
                    return string.Compare(_VHC_RegNo, v._VHC_RegNo);
                }
                return string.Compare(_VHC_Name, v._VHC_Name);
            }
            return string.Compare(_VHC_Number, v._VHC_Number);
        }

        /// <summary>
        /// A non-Vehicle or a null argument compares as equal, giving 0, rather than throwing.
        /// </summary>
        public override int CompareTo(object obj)
        {
            // The as operator gives null for both a null argument and a non-Vehicle, so both take
            // the 0 path below.
            Vehicle v = obj as Vehicle;
            if (v == null)
            {
                return 0;
            }

            return CompareTo(v);
        }

        #endregion IComparable Members

        #region Adjust time

        /// <summary>
        /// A vehicle has no time fields, so there is nothing to shift.
        /// </summary>
        public override void AdjustTimes(long ticks)
        {
        }

        #endregion Adjust time

        public string VHC_Username
        {
            get
            {
                return _VHC_Username;
            }
            set
            {
                // Follows the same compare, register, assign, notify order as the other tracked
                // setters.
                if (_VHC_Username != value)
                {
                    RegisterChange((int)PropertyNumbers.VHC_Username, value, "VHC_Username");
                    _VHC_Username = value;
                    SetDataChanged(true, "VHC_Username");
                }
            }
        }

        public string VHC_Password
        {
            get
            {
                return _VHC_Password;
            }
            set
            {
                if (_VHC_Password != value)
                {
                    // Registers the new value under number 8, like the other tracked setters.
                    RegisterChange((int)PropertyNumbers.VHC_Password, value, "VHC_Password");
                    _VHC_Password = value;
                    SetDataChanged(true, "VHC_Password");
                }
            }
        }
    }
}
