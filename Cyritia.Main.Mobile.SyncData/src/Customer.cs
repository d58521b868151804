/*
 * Holds one customer record for syncing: code, name, external id and an active flag, with the id
 * kept in the base XXX_Id. Each setter ignores an equal value; otherwise it registers the change
 * under its PropertyNumbers value before marking the object changed. SerializeV2 writes the four
 * numbered properties as one table record, and DeserializeV2 maps them back through the setters.
 * CompareTo sorts customers on their code joined with their name.
 */
using System;
using NodaTime;
using Cyritia.Main.Mobile.Server;

namespace Cyritia.Main.Mobile.SyncData
{
    /// <summary>
    /// Customer data.
    /// </summary>
    public class Customer : SyncBase, IComparable<Customer>
    {
        /// <summary>
        /// These numbers key both the written record and DeserializeV2's switch.
        /// </summary>
        public enum PropertyNumbers
        {
            CUS_CustomerCode = 1,
            CUS_Name = 2,
            CUS_ExternalId = 3,
            CUS_Active = 4
        }
        protected string _CUS_CustomerCode = "";
        protected string _CUS_Name = "";
        protected string _CUS_ExternalId = "";
        /// <summary>
        /// Customers start active, and SerializeV2 passes true as this field's default, matching
        /// this initial value.
        /// </summary>
        protected bool _CUS_Active = true;

        public override Tables Table
        {
            get { return Tables.Customer; }
        }

        /// <summary>
        /// The id is kept in the base class, so no change registration happens here.
        /// </summary>
        public int CUS_Id
        {
            get { return XXX_Id; }
            set { XXX_Id = value; }
        }

        public string CUS_CustomerCode
        {
            get { return _CUS_CustomerCode; }
            set
            {
                if (_CUS_CustomerCode != value)
                {
                    RegisterChange((int)PropertyNumbers.CUS_CustomerCode, value, "CUS_CustomerCode");
                    _CUS_CustomerCode = value;
                    SetDataChanged(true, "CUS_CustomerCode");
                }
            }
        }

        public string CUS_Name
        {
            get { return _CUS_Name; }
            set
            {
                if (_CUS_Name != value)
                {
                    RegisterChange((int)PropertyNumbers.CUS_Name, value, "CUS_Name");
                    _CUS_Name = value;
                    SetDataChanged(true, "CUS_Name");
                }
            }
        }

        public string CUS_ExternalId
        {
            get { return _CUS_ExternalId; }
            set
            {
                if (_CUS_ExternalId != value)
                {
                    RegisterChange((int)PropertyNumbers.CUS_ExternalId, value, "CUS_ExternalId");
                    _CUS_ExternalId = value;
                    SetDataChanged(true, "CUS_ExternalId");
                }
            }
        }

        public bool CUS_Active
        {
            get { return _CUS_Active; }
            set
            {
                if (_CUS_Active != value)
                {
                    RegisterChange((int)PropertyNumbers.CUS_Active, value, "CUS_Active");
                    _CUS_Active = value;
                    SetDataChanged(true, "CUS_Active");
                }
            }
        }



        public int CompareTo(Customer other)
        {
            // Code and name are joined with a space and compared culture-sensitively with
            // string.CompareTo; for example, code "A10" with name "Oy" becomes "A10 Oy". A null
            // part is concatenated as empty.
            return (_CUS_CustomerCode + " " + _CUS_Name).CompareTo(other._CUS_CustomerCode + " " + other._CUS_Name);
        }

        public override int CompareTo(object obj)
        {
            Customer s = obj as Customer;
            // Null or a non-Customer is treated as equal and yields 0.
            if (s == null)
            {
                return 0;
            }
            return this.CompareTo(s);
        }

        public void SerializeV2(BinarySerializer bs, SerializeMethod method, bool includeAll, DeviceInformation os)
        {
            // Nothing is written when HasChanges is false for this method and includeAll.
            if (HasChanges(method, includeAll))
            {
                long ps = bs.Position;
                long dataItemsCounter = bs.DataItemsSerialized;

                SerializeV2StartTable(bs);
                SerializeV2BasicTableData(bs, includeAll);

                SerializeV2Data(bs, (int)PropertyNumbers.CUS_CustomerCode, CUS_CustomerCode, "", includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.CUS_Name, CUS_Name, "", includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.CUS_ExternalId, CUS_ExternalId, "", includeAll);
                // The default passed is true, the same as the field's initial value.
                SerializeV2Data(bs, (int)PropertyNumbers.CUS_Active, CUS_Active, true, includeAll);

                SerializeChanges(bs, method, os);

                SerializeV2EndTable(bs);

                // Tarkistetaan, ettei serialisoitu mitään.
                if (bs.DataItemsSerialized == dataItemsCounter)
                {
                    // Jos ei mitään serialisoitu, ei oliota lisätä, eli palautetaan muistin osoitin alkuperäiseen.
                    bs.Position = ps;
                }
                // The FileDiff flag is set even if the record was just rolled back.
                if (method == SerializeMethod.FileDiff)
                {
                    this.SerializedToFile = true;
                }
            }
        }

        protected override void DeserializeV2(int propertyNumber, object data, DeviceInformation os)
        {
            PropertyNumbers pn = (PropertyNumbers)propertyNumber;

            switch (pn)
            {
                default: break;
                case PropertyNumbers.CUS_CustomerCode: CUS_CustomerCode = (string)data; break;
                case PropertyNumbers.CUS_Name: CUS_Name = (string)data; break;
                case PropertyNumbers.CUS_ExternalId: CUS_ExternalId = (string)data; break;
                // A boxed bool is required; other types throw InvalidCastException.
                case PropertyNumbers.CUS_Active: this.CUS_Active = (bool)data; break;
            }
        }

        /// <summary>
        /// Empty: this class has no time values to shift.
        /// </summary>
        public override void AdjustTimes(long ticks)
        {
        }
    }
}
