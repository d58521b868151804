/*
 * Holds one changed value for a shipment change: which element changed, given by a
 * CET_ChangeElementType code, the ids of the address, item, package, damage, delivery-list and
 * question records it applies to, and the new value as an untyped object. The id and value setters
 * report each change through RegisterChange before storing it and then mark the record changed,
 * while the two ACD ids only mark it changed. Two wire formats are handled: a text format with
 * field codes A to E in Serialize and Deserialize, and a binary format keyed by PropertyNumbers in
 * SerializeV2 and DeserializeV2. The text format carries only the schedule, element, address and
 * item ids plus the value, so the package, damage, delivery-list and question ids travel only in
 * the binary format.
 */
using System;
using System.Text;
using System.Globalization;

namespace Cyritia.Main.Mobile.SyncData
{
    public class ShipmentChangeValue : SyncBase
    {
        /// <summary>
        /// The numbers are what is stored in SCV_CET_Id and sent as field B, so renumbering a
        /// member would change the meaning of values already written; Serialize casts the int back
        /// to this enum to choose how the value is formatted.
        /// </summary>
        public enum CET_ChangeElementType
        {
            None = 0,

            ADR_AddrLine1 = 1,
            ADR_Company = 2,
            ADR_Street = 3,
            ADR_StreetNo = 4,
            ADR_ZipCode = 5,
            ADR_City = 6,
            ADR_State = 7,
            ADR_EntreCode = 8,
            ADR_Phone = 9,
            ADR_Fax = 10,
            ADR_Zone = 11,
            ADR_EmailAddress = 12,
            ADR_DriverMessage = 13,
            ADR_Info = 14,

            SHI_AddressIndexFrom = 15,
            SHI_AddressIndexTo = 16,
            SHI_OrderDate = 17,
            SHI_ShipmentDate = 18,
            SHI_PickupTime = 19,
            SHI_DeliveryTime = 20,
            SHI_Customer = 21,
            SHI_CustomerCode = 22,
            SHI_CustomerReference = 23,
            SHI_ServiceType = 24,
            SHI_ServiceTypeCode = 25,
            SHI_VehicleType = 26,
            SHI_VehicleTypeCode = 27,
            SHI_ProjectCode = 28,
            SHI_Products = 29,
            SHI_FreightBill = 30,
            SHI_ProjectNumber = 31,
            SHI_CustomerProject = 32,
            SHI_GoodsType = 33,
            SHI_TimeMinutes = 34,
            SHI_DistanceKM = 35,
            SHI_Volume = 36,
            SHI_Area = 37,
            SHI_LoadMeter = 38,
            SHI_Weight = 39,
            SHI_Packages = 40,
            SHI_ExternalMessage = 41,
            SHI_Message = 42,
            SHI_DriverMessage = 43,

            SPI_Quantity = 44,
            SPI_Unit1Quantity = 45,
            SPI_Unit2Quantity = 46,
            SPI_Unit1Name = 47,
            SPI_Unit2Name = 48,
            SPI_ExtraId1 = 49,
            SPI_ExtraId2 = 50,
            SPI_ExtraId3 = 51,
            SPI_ExtraId4 = 52,
            SPI_ExtraId5 = 53,
            SPI_ExtraId6 = 54,
            SPI_ExtraId7 = 55,
            SPI_ExtraId8 = 56,
            SPI_Code = 57,
            SPI_Name = 58,
            SPI_Descr = 59,

            SHI_SenderInstruction = 60,

            /// <summary>
            /// Members sharing a prefix are not contiguous, for example the address lines sit at 1,
            /// 61 and 62, so a range check on the number cannot test the prefix.
            /// </summary>
            ADR_AddrLine2 = 61,
            ADR_AddrLine3 = 62,

            SHI_ExtraDimension1 = 63,
            SHI_ExtraDimension2 = 64,
            SHI_ExtraDimension3 = 65,
            SHI_ExtraDimension4 = 66,
            SHI_ExtraDimension5 = 67,

            SPI_SAR_Id = 68,

            SHI_SenderReference = 69,
            SHI_ReceiverReference = 70,

            SPA_Quantity = 71,
            SPA_Weight = 72,
            SPA_Volume = 73,
            SPA_LoadMeter = 74,
            SPA_Width = 75,
            SPA_Height = 76,
            SPA_Depth = 77,
            SPA_ExtraDimension1 = 78,
            SPA_ExtraDimension2 = 79,
            SPA_ExtraDimension3 = 80,
            SPA_ExtraDimension4 = 81,
            SPA_ExtraDimension5 = 82,
            SPA_Text = 83,
            SPA_PackageType = 84,
            SPA_GoodsType = 85,
            SPA_PackageId = 86,

            SHI_ExtraId1 = 87,
            SHI_ExtraId2 = 88,
            SHI_ExtraId3 = 89,
            SHI_ExtraId4 = 90,
            SHI_ExtraId5 = 91,

            SHQ_StringAnswer = 92,
            SHQ_BooleanAnswer = 93,
            SHQ_Latitude = 94,
            SHQ_Longitude = 95,

            SPI_MAS_Id = 96,

            SPI_Remove = 97,

            DLB_LIT_Id = 98,
            DLB_StartingQuantity = 99,
            DLB_EndingQuantity = 100,

            DAM_DAT_Id = 101,
            DAM_DAE_Id = 102,
            DAM_DAR_Id = 103,
            DAM_DEA_Id = 104,
            DAM_Comment = 105,

            SHI_TimeFailureComment = 106,
            SHI_TFR_Id = 107,

            SPA_Area = 108,

            DEL_PriceAddService = 109,

            SPA_ExtraId1 = 110,
            SPA_ExtraId2 = 111,
            SPA_ExtraId3 = 112,
            SPA_ExtraId4 = 113,
            SPA_ExtraId5 = 114,

            SHA_SAT_Id = 115,
            SHA_Number = 116,
            SHA_Descr = 117,

            ADR_AddrLine1_From = 118,
            ADR_AddrLine1_To = 119,

            DAM_SPA_Ids = 120,

            // Shipment elements the driver's change page offers that have no SHI_ column here
            AgencyAccount = 121,
            PrimaryAccount = 122,
            Main1 = 123,
            Main2 = 124,
            Flow = 125,
            Ean128NoCarCode = 126,
            POD = 127,
            Ean128wCarCode = 128
        }

        protected int _SCV_ACD_OFF_Id;
        protected int _SCV_ACD_Id;
        protected int _SCV_SCH_Id;
        protected int _SCV_CET_Id;
        protected int _SCV_ADR_Id;
        protected int _SCV_SPI_Id;
        protected int _SCV_SPA_Id;
        protected int _SCV_DAM_Id;
        protected int _SCV_DLB_Id;
        protected int _SCV_SHQ_Id;
        /// <summary>
        /// Can hold null, a decimal, int, DateTime, bool, or any other object; SerializeV2 branches
        /// on the runtime type, and text Deserialize always puts back a string.
        /// </summary>
        protected object _SCV_Value;

        /// <summary>
        /// Tells the SyncBase machinery which table this record belongs to.
        /// </summary>
        public override SyncBase.Tables Table
        {
            get { return SyncBase.Tables.ShipmentChangeValue; }
        }

        /// <summary>
        /// Object references to the owning records; none of the serializers in this class writes
        /// them, only the id fields travel.
        /// </summary>
        public Shipment Shipment { get; set; }
        public ShipmentChange ShipmentChange { get; set; }

        #region Extended percperties

        /// <summary>
        /// Keys used both by RegisterChange and by the binary format; DeserializeV2 switches on
        /// these same numbers, and the two ACD ids have no entry here.
        /// </summary>
        public enum PropertyNumbers
        {
            SCV_SCH_Id = 1,
            SCV_CET_Id = 2,
            SCV_ADR_Id = 3,
            SCV_SPI_Id = 4,
            SCV_Value = 5,
            SCV_SPA_Id = 6,
            SCV_DAM_Id = 7,
            SCV_SHQ_Id = 8,
            SCV_DLB_Id = 9
        }

        #endregion

        #region Native properties

        /// <summary>
        /// Stores the record id in the base class XXX_Id, which SerializeId and DeserializeId
        /// handle.
        /// </summary>
        public int SCV_Id
        {
            get { return XXX_Id; }
            set { XXX_Id = value; }
        }

        /// <summary>
        /// Same pattern for every registered id: assigning an equal value does nothing; otherwise
        /// the new value is passed to RegisterChange before the field is overwritten, and the
        /// record is then flagged as changed.
        /// </summary>
        public int SCV_SCH_Id
        {
            get { return _SCV_SCH_Id; }
            set
            {
                if (_SCV_SCH_Id != value)
                {
                    RegisterChange((int)PropertyNumbers.SCV_SCH_Id, value, "SCV_SCH_Id");
                    _SCV_SCH_Id = value;
                    SetDataChanged(true, "SCV_SCH_Id");
                }
            }
        }

        public int SCV_CET_Id
        {
            get { return _SCV_CET_Id; }
            set
            {
                if (_SCV_CET_Id != value)
                {
                    RegisterChange((int)PropertyNumbers.SCV_CET_Id, value, "SCV_CET_Id");
                    _SCV_CET_Id = value;
                    SetDataChanged(true, "SCV_CET_Id");
                }
            }
        }

        public int SCV_ADR_Id
        {
            get { return _SCV_ADR_Id; }
            set
            {
                if (_SCV_ADR_Id != value)
                {
                    RegisterChange((int)PropertyNumbers.SCV_ADR_Id, value, "SCV_ADR_Id");
                    _SCV_ADR_Id = value;
                    SetDataChanged(true, "SCV_ADR_Id");
                }
            }
        }

        public int SCV_SPI_Id
        {
            get { return _SCV_SPI_Id; }
            set
            {
                if (_SCV_SPI_Id != value)
                {
                    RegisterChange((int)PropertyNumbers.SCV_SPI_Id, value, "SCV_SPI_Id");
                    _SCV_SPI_Id = value;
                    SetDataChanged(true, "SCV_SPI_Id");
                }
            }
        }

        public int SCV_SPA_Id
        {
            get { return _SCV_SPA_Id; }
            set
            {
                if (_SCV_SPA_Id != value)
                {
                    RegisterChange((int)PropertyNumbers.SCV_SPA_Id, value, "SCV_SPA_Id");
                    _SCV_SPA_Id = value;
                    SetDataChanged(true, "SCV_SPA_Id");
                }
            }
        }

        public int SCV_DAM_Id
        {
            get { return _SCV_DAM_Id; }
            set
            {
                if (_SCV_DAM_Id != value)
                {
                    RegisterChange((int)PropertyNumbers.SCV_DAM_Id, value, "SCV_DAM_Id");
                    _SCV_DAM_Id = value;
                    SetDataChanged(true, "SCV_DAM_Id");
                }
            }
        }

        public int SCV_DLB_Id
        {
            get { return _SCV_DLB_Id; }
            set
            {
                if (_SCV_DLB_Id != value)
                {
                    RegisterChange((int)PropertyNumbers.SCV_DLB_Id, value, "SCV_DLB_Id");
                    _SCV_DLB_Id = value;
                    SetDataChanged(true, "SCV_DLB_Id");
                }
            }
        }

        public int SCV_SHQ_Id
        {
            get { return _SCV_SHQ_Id; }
            set
            {
                if (_SCV_SHQ_Id != value)
                {
                    RegisterChange((int)PropertyNumbers.SCV_SHQ_Id, value, "SCV_SHQ_Id");
                    _SCV_SHQ_Id = value;
                    SetDataChanged(true, "SCV_SHQ_Id");
                }
            }
        }

        /// <summary>
        /// Unlike the other id setters this skips RegisterChange and has no PropertyNumbers entry;
        /// it only flags the record as changed, and neither serializer writes it.
        /// </summary>
        public int SCV_ACD_OFF_Id
        {
            get { return _SCV_ACD_OFF_Id; }
            set
            {
                if (_SCV_ACD_OFF_Id != value)
                {
                    _SCV_ACD_OFF_Id = value;
                    SetDataChanged(true, "SCV_ACD_OFF_Id");
                }
            }
        }

        public int SCV_ACD_Id
        {
            get { return _SCV_ACD_Id; }
            set
            {
                if (_SCV_ACD_Id != value)
                {
                    _SCV_ACD_Id = value;
                    SetDataChanged(true, "SCV_ACD_Id");
                }
            }
        }

        /// <summary>
        /// The inequality test compares object references, so two separately boxed 5s count as
        /// different and both get registered, while assigning the very same instance again does
        /// nothing.
        /// </summary>
        public object SCV_Value
        {
            get { return _SCV_Value; }
            set
            {
                if (_SCV_Value != value)
                {
                    RegisterChange((int)PropertyNumbers.SCV_Value, value, "SCV_Value");
                    _SCV_Value = value;
                    SetDataChanged(true, "SCV_Value");
                }
            }
        }

        #endregion

        /// <summary>
        /// Builds one SCV text object: the id is always written, and fields A to E follow only when
        /// the record carries data or the target is a file; an empty string means nothing is sent.
        /// </summary>
        public string Serialize(SerializeMethod method)
        {
            // A record that is neither a response nor awaiting sync yields an empty string, except
            // for file output, which always writes the object.
            if (Response == false && SyncRequired == false && method != SerializeMethod.File)
                return "";

            // Because of short-circuiting, CheckForLastSerilizeTimeAndSetTime runs only for
            // ToServer, and when it returns false nothing is sent.
            if (method == SerializeMethod.ToServer && CheckForLastSerilizeTimeAndSetTime() == false)
            {
                return "";
            }

            StringBuilder strBldr = new StringBuilder();
            StartObject(strBldr, "SCV");

            // Written even when the data fields below are skipped, so the receiver can still match
            // the record by id.
            SerializeId(strBldr);

            if (ContainsData || method == SerializeMethod.File)
            {
                AddField(strBldr, "A", _SCV_SCH_Id);
                AddField(strBldr, "B", _SCV_CET_Id);
                AddField(strBldr, "C", _SCV_ADR_Id);
                AddField(strBldr, "D", _SCV_SPI_Id);

                // The element type decides how the value is rendered: the numeric elements listed
                // below go through decimal with the invariant culture, every other type uses plain
                // ToString.
                switch ((CET_ChangeElementType)_SCV_CET_Id)
                {
                    case CET_ChangeElementType.SHI_TimeMinutes:
                    case CET_ChangeElementType.SHI_DistanceKM:
                    case CET_ChangeElementType.SHI_Volume:
                    case CET_ChangeElementType.SHI_Area:
                    case CET_ChangeElementType.SHI_LoadMeter:
                    case CET_ChangeElementType.SHI_Weight:
                    case CET_ChangeElementType.SPI_Quantity:
                    case CET_ChangeElementType.SPI_Unit1Quantity:
                    case CET_ChangeElementType.SPI_Unit2Quantity:
                    case CET_ChangeElementType.SHI_ExtraDimension1:
                    case CET_ChangeElementType.SHI_ExtraDimension2:
                    case CET_ChangeElementType.SHI_ExtraDimension3:
                    case CET_ChangeElementType.SHI_ExtraDimension4:
                    case CET_ChangeElementType.SHI_ExtraDimension5:
                        // Conversion with the invariant culture keeps a dot as decimal separator
                        // whatever the device culture, for example 12.5m becomes "12.5". A null
                        // value converts to 0 and is sent as "0", while a value that cannot be
                        // converted, such as the string "abc", throws and the empty catch drops
                        // field E completely.
                        try
                        {
                            Decimal d = Convert.ToDecimal(_SCV_Value, System.Globalization.CultureInfo.InvariantCulture);
                            AddField(strBldr, "E", d.ToString(System.Globalization.CultureInfo.InvariantCulture));
                        }
                        catch
                        {
                        }
                        break;
                    default:
                        // Here a null value leaves out field E, and ToString uses the current
                        // culture, so a DateTime or a decimal stored under a non-numeric element
                        // type is formatted by device settings.
                        if (_SCV_Value != null)
                            AddField(strBldr, "E", _SCV_Value.ToString());
                        break;
                }
            }

            // Closes the object opened by StartObject; the two calls must stay paired for the text
            // to be well formed.
            EndObject(strBldr);
            return strBldr.ToString();
        }

        /// <summary>
        /// Reads a text SCV object written by Serialize; values go straight into the fields,
        /// bypassing the setters, so nothing is registered as a change and no data-changed flag is
        /// set.
        /// </summary>
        public void Deserialize(ObjectData o, SerializeMethod method)
        {
            // Every object read counts here, while the counter below only counts those that
            // carried data.
            _totalDeserializeItemCount++;

            DeserializeId(o, method);

            if (ContainsData)
            {
                _deserializeItemCount++;

                // Resetting first means a field missing from the input ends up 0 or null instead
                // of keeping its old value; the package, damage, delivery-list and question ids
                // are neither reset nor read, since the text format has no codes for them.
                _SCV_SCH_Id = 0;
                _SCV_CET_Id = 0;
                _SCV_ADR_Id = 0;
                _SCV_SPI_Id = 0;
                _SCV_Value = null;

                foreach (FieldData fd in o.Fields)
                {
                    switch (fd.Code)
                    {
                        case "A":
                            _SCV_SCH_Id = GetInt(fd.Value);
                            break;
                        case "B":
                            _SCV_CET_Id = GetInt(fd.Value);
                            break;
                        case "C":
                            _SCV_ADR_Id = GetInt(fd.Value);
                            break;
                        case "D":
                            _SCV_SPI_Id = GetInt(fd.Value);
                            break;
                        case "E":
                            // Stored as a string regardless of element type, so a numeric value
                            // comes back as text such as "12.5", and SerializeV2 later sends it
                            // through its string branch.
                            _SCV_Value = fd.Value.ToString();
                            break;
                    }
                }
            }

            // A response from the other side settles this record, so it is no longer queued for
            // sync.
            if (Response)
            {
                SyncRequired = false;
            }
        }

        /// <summary>
        /// Writes the record as one table entry in the binary stream, skipping it entirely when
        /// HasChanges reports nothing for this method and includeAll combination.
        /// </summary>
        public void SerializeV2(BinarySerializer bs, SyncBase.SerializeMethod method, bool includeAll, SyncBase.DeviceInformation os)
        {
            if (HasChanges(method, includeAll) == false)
                return;

            // The position and item count are saved so an entry that ends up with no data items
            // can be cut off again below.
            long startPos = bs.Position;
            long itemsSerializedBefore = bs.DataItemsSerialized;
            SerializeV2StartTable(bs);
            SerializeV2BasicTableData(bs, includeAll);

            SerializeV2Data(bs, (int)PropertyNumbers.SCV_SCH_Id, SCV_SCH_Id, 0, includeAll);
            SerializeV2Data(bs, (int)PropertyNumbers.SCV_CET_Id, SCV_CET_Id, 0, includeAll);
            SerializeV2Data(bs, (int)PropertyNumbers.SCV_ADR_Id, SCV_ADR_Id, 0, includeAll);
            SerializeV2Data(bs, (int)PropertyNumbers.SCV_SPI_Id, SCV_SPI_Id, 0, includeAll);
            SerializeV2Data(bs, (int)PropertyNumbers.SCV_SPA_Id, SCV_SPA_Id, 0, includeAll);
            SerializeV2Data(bs, (int)PropertyNumbers.SCV_DAM_Id, SCV_DAM_Id, 0, includeAll);
            SerializeV2Data(bs, (int)PropertyNumbers.SCV_DLB_Id, SCV_DLB_Id, 0, includeAll);
            SerializeV2Data(bs, (int)PropertyNumbers.SCV_SHQ_Id, SCV_SHQ_Id, 0, includeAll);
            // The value is written with the overload matching its runtime type; decimal and int
            // are separate boxed types, so exactly one branch applies, and anything else, such as
            // a string or double, is sent as its ToString text. DateTime alone also passes the
            // device information.
            if (SCV_Value == null)
                SerializeV2Data(bs, (int)PropertyNumbers.SCV_Value, (string)null, "", includeAll);
            else if (SCV_Value is decimal)
                SerializeV2Data(bs, (int)PropertyNumbers.SCV_Value, (decimal)SCV_Value, null, includeAll);
            else if (SCV_Value is int)
                SerializeV2Data(bs, (int)PropertyNumbers.SCV_Value, (int)SCV_Value, null, includeAll);
            else if (SCV_Value is DateTime)
                SerializeV2Data(bs, (int)PropertyNumbers.SCV_Value, (DateTime)SCV_Value, includeAll, os);
            else if (SCV_Value is bool)
                SerializeV2Data(bs, (int)PropertyNumbers.SCV_Value, (bool)SCV_Value, null, includeAll);
            else
                SerializeV2Data(bs, (int)PropertyNumbers.SCV_Value, SCV_Value.ToString(), null, includeAll);
            // Adds the changes registered through RegisterChange before the table is closed.
            base.SerializeChanges(bs, method, os);
            SerializeV2EndTable(bs);

            // If no data item was written, the position is moved back so the table start and end
            // markers just written are overwritten by whatever comes next.
            if (bs.DataItemsSerialized == itemsSerializedBefore)
                bs.Position = startPos;
            // Marks that the record has gone into a file diff.
            if (method == SerializeMethod.FileDiff)
                SerializedToFile = true;
        }

        /// <summary>
        /// Applies one binary property through the public setters, so unlike text Deserialize each
        /// differing value is registered and flags the record as changed. The id cases unbox with
        /// (int), so data must be a boxed int or an InvalidCastException is thrown; unknown
        /// property numbers are ignored.
        /// </summary>
        protected override void DeserializeV2(int propertyNumber, object data, DeviceInformation os)
        {
            switch ((PropertyNumbers)propertyNumber)
            {
                case PropertyNumbers.SCV_SCH_Id:
                    SCV_SCH_Id = (int)data;
                    break;
                case PropertyNumbers.SCV_CET_Id:
                    SCV_CET_Id = (int)data;
                    break;
                case PropertyNumbers.SCV_ADR_Id:
                    SCV_ADR_Id = (int)data;
                    break;
                case PropertyNumbers.SCV_SPI_Id:
                    SCV_SPI_Id = (int)data;
                    break;
                case PropertyNumbers.SCV_SPA_Id:
                    SCV_SPA_Id = (int)data;
                    break;
                case PropertyNumbers.SCV_DAM_Id:
                    SCV_DAM_Id = (int)data;
                    break;
                case PropertyNumbers.SCV_DLB_Id:
                    SCV_DLB_Id = (int)data;
                    break;
                case PropertyNumbers.SCV_SHQ_Id:
                    SCV_SHQ_Id = (int)data;
                    break;
                case PropertyNumbers.SCV_Value:
                    // Keeps whatever type arrived, so a later SerializeV2 picks its branch from
                    // that type.
                    SCV_Value = data;
                    break;
            }
        }

        /// <summary>
        /// Empty, so a DateTime held in SCV_Value is not shifted when the base sync logic adjusts
        /// times by ticks.
        /// </summary>
        public override void AdjustTimes(Int64 ticks)
        {
        }
    }
}
