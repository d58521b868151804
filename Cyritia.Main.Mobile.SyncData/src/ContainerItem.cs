/*
 * Holds one container item for syncing, joined with its partner's name and address fields and its
 * type's order, name, code and description, and linked to a shipment through Shipment. Every
 * numbered setter ignores an equal value; otherwise it calls RegisterChange with its
 * PropertyNumbers value, updates the field and calls SetDataChanged. SerializeV2 writes all
 * twenty-one numbered properties, including COI_Id, as one table record into a shared
 * BinarySerializer. It rolls the record back if the item count did not grow. DeserializeV2 routes
 * each property number back through the same setters.
 */
using NodaTime;

namespace Cyritia.Main.Mobile.SyncData
{
    public class ContainerItem : SyncBase, IShipmentParent
    {
        /// <summary>
        /// Here number 1 is the item id itself, so COI_Id travels inside the record and
        /// DeserializeV2 can set the base id from it.
        /// </summary>
        public enum PropertyNumbers
        {
            COI_Id = 1, // Paikan numero
            COI_DEL_Id = 2, // Rahtisopimuksen numero
            COI_COT_Id = 3, // Paikan tyypin numero
            COI_CON_Id = 4, // Kumppanin numero
            CON_COU_Id = 5, // Maan numero
            CON_Name = 6, // Nimi
            CON_Code = 7, // Koodi
            CON_Company = 8, // Nimi2
            CON_AddrLine1 = 9, // Osoiterivi 1
            CON_AddrLine2 = 10, // Osioiterivi 2
            CON_AddrLine3 = 11, // Osoiterivi 3
            CON_Street = 12, // Katu
            CON_StreetNo = 13, // Talon numero
            CON_ZipCode = 14, // Postinumero
            CON_City = 15, // Postitoimipaikka
            CON_Active = 16, // Aktiivisuus
            COT_Order = 17, // Paikan tyypin järjestys
            COT_Name = 18, // Paikan tyypin nimi
            COT_Code = 19, // Paikan tyypin koodi
            COT_Descr = 20, // Paikan tyypin kuvaus
            COI_Revoked = 21 // Poistomerkki
        }

        protected int _COI_Id;
        protected int _COI_DEL_Id;
        protected int _COI_COT_Id;
        protected int _COI_CON_Id;
        protected int _CON_COU_Id;
        /// <summary>
        /// String fields have no initializer and start as null; ints start at 0 and booleans at
        /// false.
        /// </summary>
        protected string _CON_Name;
        protected string _CON_Code;
        protected string _CON_Company;
        protected string _CON_AddrLine1;
        protected string _CON_AddrLine2;
        protected string _CON_AddrLine3;
        protected string _CON_Street;
        protected string _CON_StreetNo;
        protected string _CON_ZipCode;
        protected string _CON_City;
        protected bool _CON_Active;
        protected int _COT_Order;
        protected string _COT_Name;
        protected string _COT_Code;
        protected string _COT_Descr;
        protected bool _COI_Revoked;

        public override Tables Table
        {
            get { return Tables.ContainerItem; }
        }

        /// <summary>
        /// Plain auto-property, so attaching the item to a shipment does not mark it changed.
        /// </summary>
        public Shipment Shipment { get; set; }

        /// <summary>
        /// Reads and writes the base XXX_Id directly; setting it here bypasses RegisterChange and
        /// SetDataChanged, and DeserializeV2 also sets the id through this property.
        /// </summary>
        public int COI_Id
        {
            get { return XXX_Id; }
            set { XXX_Id = value; }
        }

        public int COI_DEL_Id
        {
            get { return _COI_DEL_Id; }
            set
            {
                // Equality guard: assigning the current value is a no-op, so loading the same data
                // again leaves the object unchanged.
                if (_COI_DEL_Id != value)
                {
                    // RegisterChange receives the new value before the field is overwritten, so at
                    // that moment the property still returns the old one.
                    RegisterChange((int)PropertyNumbers.COI_DEL_Id, value, "COI_DEL_Id");
                    _COI_DEL_Id = value;
                    SetDataChanged(true, "COI_DEL_Id");
                }
            }
        }

        /// <summary>
        /// Type id; the COT_ fields further down are separate copies of that type's data, kept in
        /// their own fields.
        /// </summary>
        public int COI_COT_Id
        {
            get { return _COI_COT_Id; }
            set
            {
                if (_COI_COT_Id != value)
                {
                    RegisterChange((int)PropertyNumbers.COI_COT_Id, value, "COI_COT_Id");
                    _COI_COT_Id = value;
                    SetDataChanged(true, "COI_COT_Id");
                }
            }
        }

        /// <summary>
        /// Setting the partner id updates only this field; CON_Name, the address fields and the
        /// other CON_ values keep whatever they held until set themselves.
        /// </summary>
        public int COI_CON_Id
        {
            get { return _COI_CON_Id; }
            set
            {
                if (_COI_CON_Id != value)
                {
                    RegisterChange((int)PropertyNumbers.COI_CON_Id, value, "COI_CON_Id");
                    _COI_CON_Id = value;
                    SetDataChanged(true, "COI_CON_Id");
                }
            }
        }

        /// <summary>
        /// The country id is grouped with the partner (CON_) fields but numbered 5, next to the id
        /// links.
        /// </summary>
        public int CON_COU_Id
        {
            get { return _CON_COU_Id; }
            set
            {
                if (_CON_COU_Id != value)
                {
                    RegisterChange((int)PropertyNumbers.CON_COU_Id, value, "CON_COU_Id");
                    _CON_COU_Id = value;
                    SetDataChanged(true, "CON_COU_Id");
                }
            }
        }

        public string CON_Name
        {
            get { return _CON_Name; }
            set
            {
                // String != is ordinal and case-sensitive, so "Oy" and "OY" differ and count as a
                // change, and null against "" also counts as a change.
                if (_CON_Name != value)
                {
                    RegisterChange((int)PropertyNumbers.CON_Name, value, "CON_Name");
                    _CON_Name = value;
                    SetDataChanged(true, "CON_Name");
                }
            }
        }

        public string CON_Code
        {
            get { return _CON_Code; }
            set
            {
                if (_CON_Code != value)
                {
                    RegisterChange((int)PropertyNumbers.CON_Code, value, "CON_Code");
                    _CON_Code = value;
                    SetDataChanged(true, "CON_Code");
                }
            }
        }

        public string CON_Company
        {
            get { return _CON_Company; }
            set
            {
                if (_CON_Company != value)
                {
                    RegisterChange((int)PropertyNumbers.CON_Company, value, "CON_Company");
                    _CON_Company = value;
                    SetDataChanged(true, "CON_Company");
                }
            }
        }

        /// <summary>
        /// The three address lines, street, house number, zip code and city are separate
        /// properties, each registered and serialized under its own number from 9 to 15.
        /// </summary>
        public string CON_AddrLine1
        {
            get { return _CON_AddrLine1; }
            set
            {
                if (_CON_AddrLine1 != value)
                {
                    RegisterChange((int)PropertyNumbers.CON_AddrLine1, value, "CON_AddrLine1");
                    _CON_AddrLine1 = value;
                    SetDataChanged(true, "CON_AddrLine1");
                }
            }
        }

        public string CON_AddrLine2
        {
            get { return _CON_AddrLine2; }
            set
            {
                if (_CON_AddrLine2 != value)
                {
                    RegisterChange((int)PropertyNumbers.CON_AddrLine2, value, "CON_AddrLine2");
                    _CON_AddrLine2 = value;
                    SetDataChanged(true, "CON_AddrLine2");
                }
            }
        }

        public string CON_AddrLine3
        {
            get { return _CON_AddrLine3; }
            set
            {
                if (_CON_AddrLine3 != value)
                {
                    RegisterChange((int)PropertyNumbers.CON_AddrLine3, value, "CON_AddrLine3");
                    _CON_AddrLine3 = value;
                    SetDataChanged(true, "CON_AddrLine3");
                }
            }
        }

        public string CON_Street
        {
            get { return _CON_Street; }
            set
            {
                if (_CON_Street != value)
                {
                    RegisterChange((int)PropertyNumbers.CON_Street, value, "CON_Street");
                    _CON_Street = value;
                    SetDataChanged(true, "CON_Street");
                }
            }
        }

        /// <summary>
        /// The house number is kept as a string, so a value such as "12 B" fits; it is compared
        /// with the same ordinal string equality.
        /// </summary>
        public string CON_StreetNo
        {
            get { return _CON_StreetNo; }
            set
            {
                if (_CON_StreetNo != value)
                {
                    RegisterChange((int)PropertyNumbers.CON_StreetNo, value, "CON_StreetNo");
                    _CON_StreetNo = value;
                    SetDataChanged(true, "CON_StreetNo");
                }
            }
        }

        public string CON_ZipCode
        {
            get { return _CON_ZipCode; }
            set
            {
                if (_CON_ZipCode != value)
                {
                    RegisterChange((int)PropertyNumbers.CON_ZipCode, value, "CON_ZipCode");
                    _CON_ZipCode = value;
                    SetDataChanged(true, "CON_ZipCode");
                }
            }
        }

        public string CON_City
        {
            get { return _CON_City; }
            set
            {
                if (_CON_City != value)
                {
                    RegisterChange((int)PropertyNumbers.CON_City, value, "CON_City");
                    _CON_City = value;
                    SetDataChanged(true, "CON_City");
                }
            }
        }

        /// <summary>
        /// CON_Active and COI_Revoked are bools compared by value; both start false.
        /// </summary>
        public bool CON_Active
        {
            get { return _CON_Active; }
            set
            {
                if (_CON_Active != value)
                {
                    RegisterChange((int)PropertyNumbers.CON_Active, value, "CON_Active");
                    _CON_Active = value;
                    SetDataChanged(true, "CON_Active");
                }
            }
        }

        /// <summary>
        /// COT_Order is an int copied from the item's type; like the other COT_ values it has its
        /// own setter and is not refreshed when COI_COT_Id changes.
        /// </summary>
        public int COT_Order
        {
            get { return _COT_Order; }
            set
            {
                if (_COT_Order != value)
                {
                    RegisterChange((int)PropertyNumbers.COT_Order, value, "COT_Order");
                    _COT_Order = value;
                    SetDataChanged(true, "COT_Order");
                }
            }
        }

        public string COT_Name
        {
            get { return _COT_Name; }
            set
            {
                if (_COT_Name != value)
                {
                    RegisterChange((int)PropertyNumbers.COT_Name, value, "COT_Name");
                    _COT_Name = value;
                    SetDataChanged(true, "COT_Name");
                }
            }
        }

        public string COT_Code
        {
            get { return _COT_Code; }
            set
            {
                if (_COT_Code != value)
                {
                    RegisterChange((int)PropertyNumbers.COT_Code, value, "COT_Code");
                    _COT_Code = value;
                    SetDataChanged(true, "COT_Code");
                }
            }
        }

        public string COT_Descr
        {
            get { return _COT_Descr; }
            set
            {
                if (_COT_Descr != value)
                {
                    RegisterChange((int)PropertyNumbers.COT_Descr, value, "COT_Descr");
                    _COT_Descr = value;
                    SetDataChanged(true, "COT_Descr");
                }
            }
        }

        /// <summary>
        /// Revocation only flips this flag through the same register-then-mark path as the other
        /// properties.
        /// </summary>
        public bool COI_Revoked
        {
            get { return _COI_Revoked; }
            set
            {
                if (_COI_Revoked != value)
                {
                    RegisterChange((int)PropertyNumbers.COI_Revoked, value, "COI_Revoked");
                    _COI_Revoked = value;
                    SetDataChanged(true, "COI_Revoked");
                }
            }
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
            // Nothing is written unless HasChanges returns true for this method and includeAll.
            if (HasChanges(method, includeAll))
            {
                // Start position and item count are remembered so that an empty record can be
                // discarded.
                long ps = bs.Position;
                long dataItemsCounter = bs.DataItemsSerialized;

                // SerializeV2StartTable opens the record that SerializeV2EndTable closes, and
                // everything written between them belongs to this item.
                SerializeV2StartTable(bs);
                SerializeV2BasicTableData(bs, includeAll);

                // Properties are written in PropertyNumbers order, each with a default of matching
                // type: 0, "" or false.
                SerializeV2Data(bs, (int)PropertyNumbers.COI_Id, COI_Id, 0, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.COI_DEL_Id, COI_DEL_Id, 0, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.COI_COT_Id, COI_COT_Id, 0, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.COI_CON_Id, COI_CON_Id, 0, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.CON_COU_Id, CON_COU_Id, 0, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.CON_Name, CON_Name, "", includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.CON_Code, CON_Code, "", includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.CON_Company, CON_Company, "", includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.CON_AddrLine1, CON_AddrLine1, "", includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.CON_AddrLine2, CON_AddrLine2, "", includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.CON_AddrLine3, CON_AddrLine3, "", includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.CON_Street, CON_Street, "", includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.CON_StreetNo, CON_StreetNo, "", includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.CON_ZipCode, CON_ZipCode, "", includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.CON_City, CON_City, "", includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.CON_Active, CON_Active, false, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.COT_Order, COT_Order, 0, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.COT_Name, COT_Name, "", includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.COT_Code, COT_Code, "", includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.COT_Descr, COT_Descr, "", includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.COI_Revoked, COI_Revoked, false, includeAll);

                // SerializeChanges sits between the properties and SerializeV2EndTable, so its
                // output lands inside this record; it uses method and os.
                SerializeChanges(bs, method, os);

                // Because the position reset happens after the record is closed, a rollback
                // discards the start marker, the properties and the end marker together;
                // GetBinaryData truncates the stream at Position, so those bytes are not returned.
                SerializeV2EndTable(bs);

                // Tarkistetaan, ettei serialisoitu mitään.
                if (bs.DataItemsSerialized == dataItemsCounter)
                {
                    // Jos ei mitään serialisoitu, ei oliota lisätä, eli palautetaan muistin osoitin alkuperäiseen.
                    bs.Position = ps;
                }
                // The FileDiff flag is set whether or not the record survived the rollback.
                if (method == SerializeMethod.FileDiff)
                {
                    this.SerializedToFile = true;
                }
            }
        }

        protected override void DeserializeV2(int propertyNumber, object data, DeviceInformation os)
        {
            // The raw number is cast without a range check; unknown values reach the default case
            // and are dropped.
            PropertyNumbers pn = (PropertyNumbers)propertyNumber;

            switch (pn)
            {
                default: break;

                // Setting COI_Id here writes the base XXX_Id directly.
                case PropertyNumbers.COI_Id: COI_Id = (int)data; break;
                // The other values go through the setters, so each loaded value that differs from
                // the current one is registered as a change; a wrong boxed type, such as a long
                // for an int property, throws InvalidCastException.
                case PropertyNumbers.COI_DEL_Id: COI_DEL_Id = (int)data; break;
                case PropertyNumbers.COI_COT_Id: COI_COT_Id = (int)data; break;
                case PropertyNumbers.COI_CON_Id: COI_CON_Id = (int)data; break;
                case PropertyNumbers.CON_COU_Id: CON_COU_Id = (int)data; break;
                case PropertyNumbers.CON_Name: CON_Name = (string)data; break;
                case PropertyNumbers.CON_Code: CON_Code = (string)data; break;
                case PropertyNumbers.CON_Company: CON_Company = (string)data; break;
                case PropertyNumbers.CON_AddrLine1: CON_AddrLine1 = (string)data; break;
                case PropertyNumbers.CON_AddrLine2: CON_AddrLine2 = (string)data; break;
                case PropertyNumbers.CON_AddrLine3: CON_AddrLine3 = (string)data; break;
                case PropertyNumbers.CON_Street: CON_Street = (string)data; break;
                case PropertyNumbers.CON_StreetNo: CON_StreetNo = (string)data; break;
                case PropertyNumbers.CON_ZipCode: CON_ZipCode = (string)data; break;
                case PropertyNumbers.CON_City: CON_City = (string)data; break;
                // Booleans are unboxed with (bool), so the incoming object must be a boxed bool.
                case PropertyNumbers.CON_Active: CON_Active = (bool)data; break;
                case PropertyNumbers.COT_Order: COT_Order = (int)data; break;
                case PropertyNumbers.COT_Name: COT_Name = (string)data; break;
                case PropertyNumbers.COT_Code: COT_Code = (string)data; break;
                case PropertyNumbers.COT_Descr: COT_Descr = (string)data; break;
                case PropertyNumbers.COI_Revoked: COI_Revoked = (bool)data; break;
            }
        }

        /// <summary>
        /// Empty: there are no time values here to adjust.
        /// </summary>
        public override void AdjustTimes(long ticks)
        {
        }
    }
}
