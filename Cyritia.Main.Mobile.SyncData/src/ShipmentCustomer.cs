/*
 * Holds one customer record for sync: each numbered property reports its edits to the sync base,
 * the record writes itself to a binary stream, and it reads values back by property number.
 * Setters check for a real change, call RegisterChange with the enum number and new value, store
 * it, then call SetDataChanged. SerializeV2 writes only when HasChanges allows, emitting every
 * numbered value and then the change list, and rewinds the stream if nothing was added.
 * DeserializeV2 assigns incoming values through the same setters, so reading data also records
 * changes. Records sort by customer code, then name.
 */
using System;
using Cyritia.Main.AdjustedTime;

namespace Cyritia.Main.Mobile.SyncData
{

    public class ShipmentCustomer : SyncBase, IComparable<ShipmentCustomer>, IComparable
    {
        /// <summary>
        /// Fixed for every instance, so all customers share the one table tag.
        /// </summary>
        public override Tables Table { get { return Tables.ShipmentCustomer; } }

        /// <summary>
        /// These numbers are the keys written to and read from the stream. SerializeV2 uses integer
        /// literals rather than these members, so renumbering a member here without changing the
        /// matching literal there would make the reader route values to the wrong property.
        /// </summary>
        public enum PropertyNumbers
        {
            /// <summary>
            /// Keys 1 to 27 each appear once here, once in SerializeV2 and once in the
            /// DeserializeV2 switch. A new property needs all three.
            /// </summary>
            CUS_CustomerCode = 1,
            CUS_CustomerName = 2,
            CUS_ExternalId = 3,
            CUS_Active = 4,
            CUS_CustomerId = 5,
            CUS_CustomerPhone1 = 6,
            CUS_CustomerPhone2 = 7,
            CUS_CustomerNumber = 8,
            CUS_PodNameMandatory = 9,
            CUS_PodRemarkMandatory = 10,
            CUS_PodCommentMandatory = 11,
            CUS_PodPictureMandatory = 12,
            CUS_PodSignatureMandatory = 13,
            CUS_PodLockMainPodType = 14,
            CUS_CustomerDefaultPOT = 15,
            CUS_PodLegalInformation = 16,
            CUS_CustomerForceDelayReasonOnDelay = 17,
            CUS_CustomerForceDamageOnDelay = 18,
            CUS_DriverMessage = 19,
            CUS_FreightBillCheckPickup = 20,
            CUS_ForceFreightBillCheckPickup = 21,
            CUS_FreightBillCheckDelivery = 22,
            CUS_ForceFreightBillCheckDelivery = 23,
            CUS_CDC_Id_FreightBillCheckMobile = 24,
            CUS_IMG_Id = 25,
            CUS_FreightBillNumberLength = 26,
            CUS_WarnIfEarlyPickup = 27,
        }

        /// <summary>
        /// Maps to the base XXX_Id, so the record id has no number in this enum and no
        /// RegisterChange call here.
        /// </summary>
        public int CUS_Id { get { return XXX_Id; } set { XXX_Id = value; } }

        /// <summary>
        /// The customer's e-mail addresses (the POD e-mail shortcuts read it); no sync column carries it.
        /// </summary>
        public string Email { get; set; } = "";

        /// <summary>
        /// Each backing field starts at the value that SerializeV2 later passes as that property's
        /// default.
        /// </summary>
        protected string _CUS_CustomerCode = "";
        /// <summary>
        /// Every numbered setter follows this pattern. Assigning the current value does nothing, so
        /// no change is registered and the record is not marked changed. Going from "A1" to "B2"
        /// calls RegisterChange(1, "B2", ...) while the field still holds "A1", then stores "B2"
        /// and calls SetDataChanged. String != compares ordinally, so a case-only edit still counts
        /// as a change.
        /// </summary>
        public string CUS_CustomerCode { get { return _CUS_CustomerCode; } set { if (_CUS_CustomerCode != value) { RegisterChange((int)PropertyNumbers.CUS_CustomerCode, value, "CUS_CustomerCode"); _CUS_CustomerCode = value; SetDataChanged(true, "CUS_CustomerCode"); } } }

        protected string _CUS_CustomerName = "";
        public string CUS_CustomerName { get { return _CUS_CustomerName; } set { if (_CUS_CustomerName != value) { RegisterChange((int)PropertyNumbers.CUS_CustomerName, value, "CUS_CustomerName"); _CUS_CustomerName = value; SetDataChanged(true, "CUS_CustomerName"); } } }

        protected string _CUS_ExternalId = "";
        public string CUS_ExternalId { get { return _CUS_ExternalId; } set { if (_CUS_ExternalId != value) { RegisterChange((int)PropertyNumbers.CUS_ExternalId, value, "CUS_ExternalId"); _CUS_ExternalId = value; SetDataChanged(true, "CUS_ExternalId"); } } }

        /// <summary>
        /// Unlike the other flags this one starts as true, and SerializeV2 passes true as its
        /// default to match.
        /// </summary>
        protected bool _CUS_Active = true;
        public bool CUS_Active { get { return _CUS_Active; } set { if (_CUS_Active != value) { RegisterChange((int)PropertyNumbers.CUS_Active, value, "CUS_Active"); _CUS_Active = value; SetDataChanged(true, "CUS_Active"); } } }

        protected string _CUS_CustomerId = "";
        public string CUS_CustomerId { get { return _CUS_CustomerId; } set { if (_CUS_CustomerId != value) { RegisterChange((int)PropertyNumbers.CUS_CustomerId, value, "CUS_CustomerId"); _CUS_CustomerId = value; SetDataChanged(true, "CUS_CustomerId"); } } }

        protected string _CUS_CustomerPhone1 = "";
        public string CUS_CustomerPhone1 { get { return _CUS_CustomerPhone1; } set { if (_CUS_CustomerPhone1 != value) { RegisterChange((int)PropertyNumbers.CUS_CustomerPhone1, value, "CUS_CustomerPhone1"); _CUS_CustomerPhone1 = value; SetDataChanged(true, "CUS_CustomerPhone1"); } } }

        protected string _CUS_CustomerPhone2 = "";
        public string CUS_CustomerPhone2 { get { return _CUS_CustomerPhone2; } set { if (_CUS_CustomerPhone2 != value) { RegisterChange((int)PropertyNumbers.CUS_CustomerPhone2, value, "CUS_CustomerPhone2"); _CUS_CustomerPhone2 = value; SetDataChanged(true, "CUS_CustomerPhone2"); } } }

        protected string _CUS_DriverMessage = "";
        public string CUS_DriverMessage { get { return _CUS_DriverMessage; } set { if (_CUS_DriverMessage != value) { RegisterChange((int)PropertyNumbers.CUS_DriverMessage, value, "CUS_DriverMessage"); _CUS_DriverMessage = value; SetDataChanged(true, "CUS_DriverMessage"); } } }

        protected string _CUS_CustomerNumber = "";
        public string CUS_CustomerNumber { get { return _CUS_CustomerNumber; } set { if (_CUS_CustomerNumber != value) { RegisterChange((int)PropertyNumbers.CUS_CustomerNumber, value, "CUS_CustomerNumber"); _CUS_CustomerNumber = value; SetDataChanged(true, "CUS_CustomerNumber"); } } }

        /// <summary>
        /// The POD mandatory flags all start false, and SerializeV2 passes false for each one. This
        /// keeps them consistent with the initial field values.
        /// </summary>
        protected bool _CUS_PodNameMandatory = false;
        public bool CUS_PodNameMandatory { get { return _CUS_PodNameMandatory; } set { if (_CUS_PodNameMandatory != value) { RegisterChange((int)PropertyNumbers.CUS_PodNameMandatory, value, "CUS_PodNameMandatory"); _CUS_PodNameMandatory = value; SetDataChanged(true, "CUS_PodNameMandatory"); } } }

        protected bool _CUS_PodRemarkMandatory = false;
        public bool CUS_PodRemarkMandatory { get { return _CUS_PodRemarkMandatory; } set { if (_CUS_PodRemarkMandatory != value) { RegisterChange((int)PropertyNumbers.CUS_PodRemarkMandatory, value, "CUS_PodRemarkMandatory"); _CUS_PodRemarkMandatory = value; SetDataChanged(true, "CUS_PodRemarkMandatory"); } } }

        protected bool _CUS_PodCommentMandatory = false;
        public bool CUS_PodCommentMandatory { get { return _CUS_PodCommentMandatory; } set { if (_CUS_PodCommentMandatory != value) { RegisterChange((int)PropertyNumbers.CUS_PodCommentMandatory, value, "CUS_PodCommentMandatory"); _CUS_PodCommentMandatory = value; SetDataChanged(true, "CUS_PodCommentMandatory"); } } }

        protected bool _CUS_PodPictureMandatory = false;
        public bool CUS_PodPictureMandatory { get { return _CUS_PodPictureMandatory; } set { if (_CUS_PodPictureMandatory != value) { RegisterChange((int)PropertyNumbers.CUS_PodPictureMandatory, value, "CUS_PodPictureMandatory"); _CUS_PodPictureMandatory = value; SetDataChanged(true, "CUS_PodPictureMandatory"); } } }

        protected bool _CUS_PodSignatureMandatory = false;
        public bool CUS_PodSignatureMandatory { get { return _CUS_PodSignatureMandatory; } set { if (_CUS_PodSignatureMandatory != value) { RegisterChange((int)PropertyNumbers.CUS_PodSignatureMandatory, value, "CUS_PodSignatureMandatory"); _CUS_PodSignatureMandatory = value; SetDataChanged(true, "CUS_PodSignatureMandatory"); } } }

        protected bool _CUS_PodLockMainPodType = false;
        public bool CUS_PodLockMainPodType { get { return _CUS_PodLockMainPodType; } set { if (_CUS_PodLockMainPodType != value) { RegisterChange((int)PropertyNumbers.CUS_PodLockMainPodType, value, "CUS_PodLockMainPodType"); _CUS_PodLockMainPodType = value; SetDataChanged(true, "CUS_PodLockMainPodType"); } } }

        /// <summary>
        /// An int property, so DeserializeV2 unboxes it with (int). Stream data of another numeric
        /// type would throw an InvalidCastException rather than convert.
        /// </summary>
        protected int _CUS_CustomerDefaultPOT = 0;
        public int CUS_CustomerDefaultPOT { get { return _CUS_CustomerDefaultPOT; } set { if (_CUS_CustomerDefaultPOT != value) { RegisterChange((int)PropertyNumbers.CUS_CustomerDefaultPOT, value, "CUS_CustomerDefaultPOT"); _CUS_CustomerDefaultPOT = value; SetDataChanged(true, "CUS_CustomerDefaultPOT"); } } }

        /// <summary>
        /// A free-text string like the phone and driver message fields. An empty string is the
        /// starting value and the default passed when serializing.
        /// </summary>
        protected string _CUS_PodLegalInformation = "";
        public string CUS_PodLegalInformation { get { return _CUS_PodLegalInformation; } set { if (_CUS_PodLegalInformation != value) { RegisterChange((int)PropertyNumbers.CUS_PodLegalInformation, value, "CUS_PodLegalInformation"); _CUS_PodLegalInformation = value; SetDataChanged(true, "CUS_PodLegalInformation"); } } }

        protected bool _CUS_CustomerForceDelayReasonOnDelay = false;
        public bool CUS_CustomerForceDelayReasonOnDelay { get { return _CUS_CustomerForceDelayReasonOnDelay; } set { if (_CUS_CustomerForceDelayReasonOnDelay != value) { RegisterChange((int)PropertyNumbers.CUS_CustomerForceDelayReasonOnDelay, value, "CUS_CustomerForceDelayReasonOnDelay"); _CUS_CustomerForceDelayReasonOnDelay = value; SetDataChanged(true, "CUS_CustomerForceDelayReasonOnDelay"); } } }

        protected bool _CUS_CustomerForceDamageOnDelay = false;
        public bool CUS_CustomerForceDamageOnDelay { get { return _CUS_CustomerForceDamageOnDelay; } set { if (_CUS_CustomerForceDamageOnDelay != value) { RegisterChange((int)PropertyNumbers.CUS_CustomerForceDamageOnDelay, value, "CUS_CustomerForceDamageOnDelay"); _CUS_CustomerForceDamageOnDelay = value; SetDataChanged(true, "CUS_CustomerForceDamageOnDelay"); } } }

        protected bool _CUS_FreightBillCheckPickup = false;
        public bool CUS_FreightBillCheckPickup { get { return _CUS_FreightBillCheckPickup; } set { if (_CUS_FreightBillCheckPickup != value) { RegisterChange((int)PropertyNumbers.CUS_FreightBillCheckPickup, value, "CUS_FreightBillCheckPickup"); _CUS_FreightBillCheckPickup = value; SetDataChanged(true, "CUS_FreightBillCheckPickup"); } } }

        protected bool _CUS_ForceFreightBillCheckPickup = false;
        public bool CUS_ForceFreightBillCheckPickup { get { return _CUS_ForceFreightBillCheckPickup; } set { if (_CUS_ForceFreightBillCheckPickup != value) { RegisterChange((int)PropertyNumbers.CUS_ForceFreightBillCheckPickup, value, "CUS_ForceFreightBillCheckPickup"); _CUS_ForceFreightBillCheckPickup = value; SetDataChanged(true, "CUS_ForceFreightBillCheckPickup"); } } }

        protected bool _CUS_FreightBillCheckDelivery = false;
        public bool CUS_FreightBillCheckDelivery { get { return _CUS_FreightBillCheckDelivery; } set { if (_CUS_FreightBillCheckDelivery != value) { RegisterChange((int)PropertyNumbers.CUS_FreightBillCheckDelivery, value, "CUS_FreightBillCheckDelivery"); _CUS_FreightBillCheckDelivery = value; SetDataChanged(true, "CUS_FreightBillCheckDelivery"); } } }

        protected bool _CUS_ForceFreightBillCheckDelivery = false;
        public bool CUS_ForceFreightBillCheckDelivery { get { return _CUS_ForceFreightBillCheckDelivery; } set { if (_CUS_ForceFreightBillCheckDelivery != value) { RegisterChange((int)PropertyNumbers.CUS_ForceFreightBillCheckDelivery, value, "CUS_ForceFreightBillCheckDelivery"); _CUS_ForceFreightBillCheckDelivery = value; SetDataChanged(true, "CUS_ForceFreightBillCheckDelivery"); } } }

        /// <summary>
        /// This setter and CUS_ACD_Id have no enum number and call no RegisterChange, and neither
        /// SerializeV2 nor DeserializeV2 handles them. Setting them only raises SetDataChanged.
        /// </summary>
        protected int _CUS_ACD_OFF_Id = 0;
        public int CUS_ACD_OFF_Id { get { return _CUS_ACD_OFF_Id; } set { if (_CUS_ACD_OFF_Id != value) { _CUS_ACD_OFF_Id = value; SetDataChanged(true, "CUS_ACD_OFF_Id"); } } }

        protected int _CUS_ACD_Id = 0;
        public int CUS_ACD_Id { get { return _CUS_ACD_Id; } set { if (_CUS_ACD_Id != value) { _CUS_ACD_Id = value; SetDataChanged(true, "CUS_ACD_Id"); } } }

        protected int _CUS_CDC_Id_FreightBillCheckMobile = 0;
        /// <summary>
        /// Stored under number 24 even though it is declared after the ACD ids. The enum number,
        /// not the declaration order, decides its key.
        /// </summary>
        public int CUS_CDC_Id_FreightBillCheckMobile { get { return _CUS_CDC_Id_FreightBillCheckMobile; } set { if (_CUS_CDC_Id_FreightBillCheckMobile != value) { RegisterChange((int)PropertyNumbers.CUS_CDC_Id_FreightBillCheckMobile, value, "CUS_CDC_Id_FreightBillCheckMobile"); _CUS_CDC_Id_FreightBillCheckMobile = value; SetDataChanged(true, "CUS_CDC_Id_FreightBillCheckMobile"); } } }

        /// <summary>
        /// Declared before CUS_IMG_Id but keyed 26 while CUS_IMG_Id is 25. SerializeV2 writes them
        /// in number order.
        /// </summary>
        protected int _CUS_FreightBillNumberLength = 0;
        public int CUS_FreightBillNumberLength { get { return _CUS_FreightBillNumberLength; } set { if (_CUS_FreightBillNumberLength != value) { RegisterChange((int)PropertyNumbers.CUS_FreightBillNumberLength, value, "CUS_FreightBillNumberLength"); _CUS_FreightBillNumberLength = value; SetDataChanged(true, "CUS_FreightBillNumberLength"); } } }

        protected int _CUS_IMG_Id = 0;
        public int CUS_IMG_Id { get { return _CUS_IMG_Id; } set { if (_CUS_IMG_Id != value) { RegisterChange((int)PropertyNumbers.CUS_IMG_Id, value, "CUS_IMG_Id"); _CUS_IMG_Id = value; SetDataChanged(true, "CUS_IMG_Id"); } } }

        protected bool _CUS_WarnIfEarlyPickup = false;
        /// <summary>
        /// The last key, 27. Both the serializer and the switch stop at this number.
        /// </summary>
        public bool CUS_WarnIfEarlyPickup { get { return _CUS_WarnIfEarlyPickup; } set { if (_CUS_WarnIfEarlyPickup != value) { RegisterChange((int)PropertyNumbers.CUS_WarnIfEarlyPickup, value, "CUS_WarnIfEarlyPickup"); _CUS_WarnIfEarlyPickup = value; SetDataChanged(true, "CUS_WarnIfEarlyPickup"); } } }

        /// <summary>
        /// Appends this record to bs only if HasChanges(method, includeAll) is true. includeAll is
        /// passed through to each write. method and os go to SerializeChanges, and method also
        /// decides the file flag at the end.
        /// </summary>
        public void SerializeV2(BinarySerializer bs, SerializeMethod method, bool includeAll, DeviceInformation os)
        {
            if (HasChanges(method, includeAll))
            {
                // Remembers where this record starts so the writes can be undone if they add no
                // data items.
                long pos = bs.Position;

                // DataItemsSerialized is read before the start marker, so the later comparison
                // counts everything this record wrote, including the basic table data.
                long itemCount = bs.DataItemsSerialized;
                SerializeV2StartTable(bs);

                // The shared base columns go between the start marker and this record's own
                // values.
                SerializeV2BasicTableData(bs, includeAll);

                // Keys are written in the order 1, 3, 4, 2, 5, and so on. The reader switches on
                // the number, so this order only affects byte layout, not which property receives
                // a value.
                SerializeV2Data(bs, 1, CUS_CustomerCode, "", includeAll);
                SerializeV2Data(bs, 3, CUS_ExternalId, "", includeAll);
                SerializeV2Data(bs, 4, CUS_Active, true, includeAll);
                SerializeV2Data(bs, 2, CUS_CustomerName, "", includeAll);
                SerializeV2Data(bs, 5, CUS_CustomerId, "", includeAll);
                SerializeV2Data(bs, 6, CUS_CustomerPhone1, "", includeAll);
                SerializeV2Data(bs, 7, CUS_CustomerPhone2, "", includeAll);
                SerializeV2Data(bs, 8, CUS_CustomerNumber, "", includeAll);
                SerializeV2Data(bs, 9, CUS_PodNameMandatory, false, includeAll);
                SerializeV2Data(bs, 10, CUS_PodRemarkMandatory, false, includeAll);
                SerializeV2Data(bs, 11, CUS_PodCommentMandatory, false, includeAll);
                SerializeV2Data(bs, 12, CUS_PodPictureMandatory, false, includeAll);
                SerializeV2Data(bs, 13, CUS_PodSignatureMandatory, false, includeAll);
                SerializeV2Data(bs, 14, CUS_PodLockMainPodType, false, includeAll);
                // Each call passes the property number, its current value and the same default its
                // backing field starts with. Here that is 0 for the int key 15.
                SerializeV2Data(bs, 15, CUS_CustomerDefaultPOT, 0, includeAll);
                SerializeV2Data(bs, 16, CUS_PodLegalInformation, "", includeAll);
                SerializeV2Data(bs, 17, CUS_CustomerForceDelayReasonOnDelay, false, includeAll);
                SerializeV2Data(bs, 18, CUS_CustomerForceDamageOnDelay, false, includeAll);
                SerializeV2Data(bs, 19, CUS_DriverMessage, "", includeAll);
                SerializeV2Data(bs, 20, CUS_FreightBillCheckPickup, false, includeAll);
                SerializeV2Data(bs, 21, CUS_ForceFreightBillCheckPickup, false, includeAll);
                SerializeV2Data(bs, 22, CUS_FreightBillCheckDelivery, false, includeAll);
                SerializeV2Data(bs, 23, CUS_ForceFreightBillCheckDelivery, false, includeAll);
                SerializeV2Data(bs, 24, CUS_CDC_Id_FreightBillCheckMobile, 0, includeAll);
                SerializeV2Data(bs, 25, CUS_IMG_Id, 0, includeAll);
                SerializeV2Data(bs, 26, CUS_FreightBillNumberLength, 0, includeAll);
                SerializeV2Data(bs, 27, CUS_WarnIfEarlyPickup, false, includeAll);

                // Recorded changes are written after the plain values and before the end marker,
                // so they stay inside this record's table block.
                SerializeChanges(bs, method, os);

                SerializeV2EndTable(bs);
                // If neither the values, the base data nor the changes added an item, the position
                // returns to where this record began. The start and end markers just written are
                // then overwritten by the next write, and an empty record leaves no lasting entry.
                if (bs.DataItemsSerialized == itemCount)
                {
                    bs.Position = pos;
                }
                // Set for FileDiff even when the rewind above discarded the record, because it
                // depends only on the method.
                if (method == SerializeMethod.FileDiff)
                {
                    SerializedToFile = true;
                }
            }
        }

        /// <summary>
        /// Called with one property number and its boxed value at a time. os is not read here.
        /// </summary>
        protected override void DeserializeV2(int propertyNumber, object data, DeviceInformation os)
        {
            // Casting an unknown int to the enum succeeds, and such numbers fall to default and
            // return without effect. Keys from the base data or a newer layout are ignored
            // silently.
            switch ((PropertyNumbers)propertyNumber)
            {
                // Assigning through the public setter, not the backing field, means an incoming
                // value that differs triggers RegisterChange and SetDataChanged just like a local
                // edit. An equal value changes nothing.
                case PropertyNumbers.CUS_CustomerCode: CUS_CustomerCode = (string)data; break;
                case PropertyNumbers.CUS_CustomerName: CUS_CustomerName = (string)data; break;
                case PropertyNumbers.CUS_ExternalId: CUS_ExternalId = (string)data; break;
                // Unboxing needs data to hold exactly a bool. A null here throws a
                // NullReferenceException, and an int throws an InvalidCastException.
                case PropertyNumbers.CUS_Active: CUS_Active = (bool)data; break;
                case PropertyNumbers.CUS_CustomerId: CUS_CustomerId = (string)data; break;
                case PropertyNumbers.CUS_CustomerPhone1: CUS_CustomerPhone1 = (string)data; break;
                case PropertyNumbers.CUS_CustomerPhone2: CUS_CustomerPhone2 = (string)data; break;
                case PropertyNumbers.CUS_CustomerNumber: CUS_CustomerNumber = (string)data; break;
                case PropertyNumbers.CUS_PodNameMandatory: CUS_PodNameMandatory = (bool)data; break;
                case PropertyNumbers.CUS_PodRemarkMandatory: CUS_PodRemarkMandatory = (bool)data; break;
                case PropertyNumbers.CUS_PodCommentMandatory: CUS_PodCommentMandatory = (bool)data; break;
                case PropertyNumbers.CUS_PodPictureMandatory: CUS_PodPictureMandatory = (bool)data; break;
                case PropertyNumbers.CUS_PodSignatureMandatory: CUS_PodSignatureMandatory = (bool)data; break;
                case PropertyNumbers.CUS_PodLockMainPodType: CUS_PodLockMainPodType = (bool)data; break;
                case PropertyNumbers.CUS_CustomerDefaultPOT: CUS_CustomerDefaultPOT = (int)data; break;
                case PropertyNumbers.CUS_PodLegalInformation: CUS_PodLegalInformation = (string)data; break;
                case PropertyNumbers.CUS_CustomerForceDelayReasonOnDelay: CUS_CustomerForceDelayReasonOnDelay = (bool)data; break;
                case PropertyNumbers.CUS_CustomerForceDamageOnDelay: CUS_CustomerForceDamageOnDelay = (bool)data; break;
                case PropertyNumbers.CUS_DriverMessage: CUS_DriverMessage = (string)data; break;
                case PropertyNumbers.CUS_FreightBillCheckPickup: CUS_FreightBillCheckPickup = (bool)data; break;
                case PropertyNumbers.CUS_ForceFreightBillCheckPickup: CUS_ForceFreightBillCheckPickup = (bool)data; break;
                case PropertyNumbers.CUS_FreightBillCheckDelivery: CUS_FreightBillCheckDelivery = (bool)data; break;
                case PropertyNumbers.CUS_ForceFreightBillCheckDelivery: CUS_ForceFreightBillCheckDelivery = (bool)data; break;
                case PropertyNumbers.CUS_CDC_Id_FreightBillCheckMobile: CUS_CDC_Id_FreightBillCheckMobile = (int)data; break;
                case PropertyNumbers.CUS_IMG_Id: CUS_IMG_Id = (int)data; break;
                case PropertyNumbers.CUS_FreightBillNumberLength: CUS_FreightBillNumberLength = (int)data; break;
                case PropertyNumbers.CUS_WarnIfEarlyPickup: CUS_WarnIfEarlyPickup = (bool)data; break;
                default: return;
            }
        }

        /// <summary>
        /// Builds "code name" for both records and compares the strings with string.CompareTo,
        /// which is culture-sensitive. For example, code "A1" with name "Zeta" against code "A1"
        /// with name "Alpha" compares "A1 Zeta" to "A1 Alpha" and gives a positive result. A null
        /// other throws a NullReferenceException.
        /// </summary>
        public int CompareTo(ShipmentCustomer other)
        {
            return (_CUS_CustomerCode + " " + _CUS_CustomerName).CompareTo(other._CUS_CustomerCode + " " + other._CUS_CustomerName);
        }

        /// <summary>
        /// The customer has no time-valued fields, so the tick offset is accepted and nothing is
        /// shifted.
        /// </summary>
        public override void AdjustTimes(long ticks)
        {
        }
    }
}
