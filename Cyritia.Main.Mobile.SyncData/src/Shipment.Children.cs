/*
 * Holds the change-tracked shipment properties, the four addresses and the child lists, plus the
 * text serialization that sends them. Each tracked setter ignores an equal value; otherwise it
 * calls RegisterChange with its key, stores the value and calls SetDataChanged. The constructor
 * creates every child list with this Shipment as its parent. Serialize writes the children into a
 * buffer first. It then uses the shipment's own flags, its addresses and that buffer to decide
 * whether an SHI object is needed, and wraps LocalSerialize's output, the addresses and the
 * buffered children in it. For one Serialize call, ContainsData is cleared when the shipment
 * itself needs no sync, so only its id is written.
 */
using Cyritia.Main.AdjustedTime;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using NodaTime;

namespace Cyritia.Main.Mobile.SyncData
{
    public partial class Shipment : SyncBase
    {
        /// <summary>
        /// A change-tracked flag. The setter does nothing when the new value equals the stored one,
        /// so assigning the same value neither registers a change nor marks the object as changed.
        /// Otherwise RegisterChange receives key 155 and the new value before the backing field is
        /// overwritten, so the field still holds the old value during that call; SetDataChanged
        /// runs last. Every tracked property below follows the same order, each with its own key,
        /// and no two keys in this file are the same.
        /// </summary>
        public bool DEL_CNT_CreateNewAddresses
        {
            get { return this._DEL_CNT_CreateNewAddresses; }
            set
            {
                if (_DEL_CNT_CreateNewAddresses != value)
                {
                    RegisterChange(155, value, nameof(DEL_CNT_CreateNewAddresses));
                    this._DEL_CNT_CreateNewAddresses = value;
                    SetDataChanged(true, nameof(DEL_CNT_CreateNewAddresses));
                }
            }
        }
        /// <summary>
        /// Tracked in the same way with key 157. LocalSerialize does not write this flag among its
        /// fields.
        /// </summary>
        public bool DEL_CNT_ConsignmentShipmentsShareUpdate
        {
            get { return this._DEL_CNT_ConsignmentShipmentsShareUpdate; }
            set
            {
                if (_DEL_CNT_ConsignmentShipmentsShareUpdate != value)
                {
                    RegisterChange(157, value, nameof(DEL_CNT_ConsignmentShipmentsShareUpdate));
                    this._DEL_CNT_ConsignmentShipmentsShareUpdate = value;
                    SetDataChanged(true, nameof(DEL_CNT_ConsignmentShipmentsShareUpdate));
                }
            }
        }
        /// <summary>
        /// Written by LocalSerialize under key G whenever fields are included.
        /// </summary>
        public int SAS_ShortId
        {
            get { return this._SAS_ShortId; }
            set
            {
                if (_SAS_ShortId != value)
                {
                    RegisterChange(64, value, nameof(SAS_ShortId));
                    this._SAS_ShortId = value;
                    SetDataChanged(true, nameof(SAS_ShortId));
                }
            }
        }
        /// <summary>
        /// Neither this id nor SHI_PLI_Id_Parent is among the fields written by LocalSerialize.
        /// </summary>
        public int SHI_PLI_Id
        {
            get { return this._SHI_PLI_Id; }
            set
            {
                if (_SHI_PLI_Id != value)
                {
                    RegisterChange(100, value, nameof(SHI_PLI_Id));
                    this._SHI_PLI_Id = value;
                    SetDataChanged(true, nameof(SHI_PLI_Id));
                }
            }
        }
        public int SHI_PLI_Id_Parent
        {
            get { return this._SHI_PLI_Id_Parent; }
            set
            {
                if (_SHI_PLI_Id_Parent != value)
                {
                    RegisterChange(137, value, nameof(SHI_PLI_Id_Parent));
                    this._SHI_PLI_Id_Parent = value;
                    SetDataChanged(true, nameof(SHI_PLI_Id_Parent));
                }
            }
        }
        /// <summary>
        /// Written by LocalSerialize under key y.
        /// </summary>
        public bool SHS_Completed
        {
            get { return this._SHS_Completed; }
            set
            {
                if (_SHS_Completed != value)
                {
                    RegisterChange(65, value, nameof(SHS_Completed));
                    this._SHS_Completed = value;
                    SetDataChanged(true, nameof(SHS_Completed));
                }
            }
        }
        /// <summary>
        /// Written by LocalSerialize under key Z.
        /// </summary>
        public bool SAS_Revoked
        {
            get { return this._SAS_Revoked; }
            set
            {
                if (_SAS_Revoked != value)
                {
                    RegisterChange(66, value, nameof(SAS_Revoked));
                    this._SAS_Revoked = value;
                    SetDataChanged(true, nameof(SAS_Revoked));
                }
            }
        }
        /// <summary>
        /// Written by LocalSerialize under key k.
        /// </summary>
        public bool SAS_RevokedConfirmed
        {
            get { return this._SAS_RevokedConfirmed; }
            set
            {
                if (_SAS_RevokedConfirmed != value)
                {
                    RegisterChange(67, value, nameof(SAS_RevokedConfirmed));
                    this._SAS_RevokedConfirmed = value;
                    SetDataChanged(true, nameof(SAS_RevokedConfirmed));
                }
            }
        }
        /// <summary>
        /// The five extra-id backing fields start as empty strings rather than null. No accessor or
        /// serializer in this file reads them.
        /// </summary>
        string _SHI_ExtraId1 = string.Empty;
        string _SHI_ExtraId2 = string.Empty;
        string _SHI_ExtraId3 = string.Empty;
        string _SHI_ExtraId4 = string.Empty;
        string _SHI_ExtraId5 = string.Empty;
        /// <summary>
        /// String != compares by ordinal value, so null and an empty string count as different, and
        /// switching between them registers a change.
        /// </summary>
        public string SHI_FBO_Descr
        {
            get { return this._SHI_FBO_Descr; }
            set
            {
                if (_SHI_FBO_Descr != value)
                {
                    RegisterChange(146, value, nameof(SHI_FBO_Descr));
                    this._SHI_FBO_Descr = value;
                    SetDataChanged(true, nameof(SHI_FBO_Descr));
                }
            }
        }
        /// <summary>
        /// The lifted comparison on decimal? treats null to null as no change and null to 0 as a
        /// change. 1.0 to 1.00 is also no change, because decimal equality ignores scale.
        /// </summary>
        public decimal? SHI_FBO_Cost
        {
            get { return this._SHI_FBO_Cost; }
            set
            {
                if (_SHI_FBO_Cost != value)
                {
                    RegisterChange(147, value, nameof(SHI_FBO_Cost));
                    this._SHI_FBO_Cost = value;
                    SetDataChanged(true, nameof(SHI_FBO_Cost));
                }
            }
        }

        /// <summary>
        /// None of the SHI_FBO_ or SHI_FDE_ values is written by LocalSerialize.
        /// </summary>
        public string SHI_FBO_FBT
        {
            get { return this._SHI_FBO_FBT; }
            set
            {
                if (_SHI_FBO_FBT != value)
                {
                    RegisterChange(148, value, nameof(SHI_FBO_FBT));
                    this._SHI_FBO_FBT = value;
                    SetDataChanged(true, nameof(SHI_FBO_FBT));
                }
            }
        }

        public string SHI_FDE_Name
        {
            get { return this._SHI_FDE_Name; }
            set
            {
                if (_SHI_FDE_Name != value)
                {
                    RegisterChange(149, value, nameof(SHI_FDE_Name));
                    this._SHI_FDE_Name = value;
                    SetDataChanged(true, nameof(SHI_FDE_Name));
                }
            }
        }

        /// <summary>
        /// DateTime != compares ticks only, so assigning the same clock value with a different Kind
        /// counts as unchanged and is not registered.
        /// </summary>
        public DateTime SHI_FBO_DepartureDateTime
        {
            get { return this._SHI_FBO_DepartureDateTime; }
            set
            {
                if (_SHI_FBO_DepartureDateTime != value)
                {
                    RegisterChange(150, value, nameof(SHI_FBO_DepartureDateTime));
                    this._SHI_FBO_DepartureDateTime = value;
                    SetDataChanged(true, nameof(SHI_FBO_DepartureDateTime));
                }
            }
        }

        /// <summary>
        /// Same comparison rule as the departure time. Nothing here requires arrival to come after
        /// departure.
        /// </summary>
        public DateTime SHI_FBO_ArrivalDateTime
        {
            get { return this._SHI_FBO_ArrivalDateTime; }
            set
            {
                if (_SHI_FBO_ArrivalDateTime != value)
                {
                    RegisterChange(151, value, nameof(SHI_FBO_ArrivalDateTime));
                    this._SHI_FBO_ArrivalDateTime = value;
                    SetDataChanged(true, nameof(SHI_FBO_ArrivalDateTime));
                }
            }
        }

        /// <summary>
        /// Private members that start as empty strings. They are not change-tracked and not
        /// serialized in this file.
        /// </summary>
        string SHI_DeliveryConfirmationEmail { get; set; } = "";
        string SHI_DeliveryConfirmationSms { get; set; } = "";
        string SHI_RouteName = "";
        /// <summary>
        /// Read-only from outside, and not among LocalSerialize's fields.
        /// </summary>
        public DateTime SHI_Changed { get { return this._SHI_Changed; } }
        /// <summary>
        /// A plain list with no parent link, unlike the ObjectListWithParent collections. Serialize
        /// does not write these scans.
        /// </summary>
        public List<ShipmentScan> ShipmentScans = new List<ShipmentScan>();

        /// <summary>
        /// A public field with no change tracking: assigning it calls neither RegisterChange nor
        /// SetDataChanged, and LocalSerialize does not write it.
        /// </summary>
        public string SHI_ExternalStatusId = "";

        /// <summary>
        /// The four address accessors store the reference with no change tracking and are not set
        /// by the constructor. Serialize null-checks each address and asks it for SyncRequired and
        /// ContainsData instead.
        /// </summary>
        public Address AddressFrom
        {
            get { return _addressFrom; }
            set { _addressFrom = value; }
        }
        public Address AddressTo
        {
            get { return _addressTo; }
            set { _addressTo = value; }
        }
        /// <summary>
        /// A delivery address may be the same instance as AddressFrom or AddressTo. Serialize then
        /// writes that instance only once.
        /// </summary>
        public Address DeliveryAddressFrom
        {
            get { return _deliveryAddressFrom; }
            set { _deliveryAddressFrom = value; }
        }
        public Address DeliveryAddressTo
        {
            get { return _deliveryAddressTo; }
            set { _deliveryAddressTo = value; }
        }

        /// <summary>
        /// Child-list accessors. The constructor creates each list with this Shipment as its
        /// parent, but these setters store a supplied list as given, without passing this Shipment
        /// to it.
        /// </summary>
        public ObjectListWithParent<ShipmentAddService, Shipment> ShipmentAddService
        {
            get { return _shipmentAddService; }
            set { _shipmentAddService = value; }
        }

        public ObjectListWithParent<ShipmentDamage, Shipment> ShipmentDamage
        {
            get { return _shipmentDamage; }
            set { _shipmentDamage = value; }
        }

        public ObjectListWithParent<ShipmentAddServiceType, Shipment> ShipmentAddServiceType
        {
            get { return _shipmentAddServiceType; }
            set { _shipmentAddServiceType = value; }
        }

        public ObjectListWithParent<ShipmentPod, Shipment> ShipmentPod
        {
            get { return _shipmentPod; }
            set { _shipmentPod = value; }
        }

        public ObjectListWithParent<ShipmentPodType, Shipment> ShipmentPodType
        {
            get { return _shipmentPodType; }
            set { _shipmentPodType = value; }
        }

        public ObjectListWithParent<ShipmentPodSuggestion, Shipment> ShipmentPodSuggestion
        {
            get { return _shipmentPodSuggestion; }
            set { _shipmentPodSuggestion = value; }
        }

        public ObjectListWithParent<ShipmentStatus, Shipment> ShipmentStatus
        {
            get { return _shipmentStatus; }
            set { _shipmentStatus = value; }
        }

        public ObjectListWithParent<ShipmentStatusLog, Shipment> ShipmentStatusLog
        {
            get { return _shipmentStatusLog; }
            set { _shipmentStatusLog = value; }
        }

        public ObjectListWithParent<ShipmentChange, Shipment> ShipmentChange
        {
            get { return _shipmentChange; }
            set { _shipmentChange = value; }
        }

        /// <summary>
        /// Attachments, projects, queries and consignment addresses are not written by Serialize.
        /// </summary>
        public ObjectListWithParent<Attachment, Shipment> ShipmentAttachment
        {
            get { return _shipmentAttachment; }
            set { _shipmentAttachment = value; }
        }

        public ObjectListWithParent<ShipmentPackage, Shipment> ShipmentPackage
        {
            get { return _shipmentPackage; }
            set { _shipmentPackage = value; }
        }

        public ObjectListWithParent<ContainerItem, Shipment> ShipmentContainerItem
        {
            get { return _shipmentContainerItem; }
            set { _shipmentContainerItem = value; }
        }

        public ObjectListWithParent<ShipmentPriceItem, Shipment> ShipmentPriceItem
        {
            get { return _shipmentPriceItem; }
            set { _shipmentPriceItem = value; }
        }

        public ObjectListWithParent<ShipmentArticle, Shipment> ShipmentArticle
        {
            get { return _shipmentArticle; }
            set { _shipmentArticle = value; }
        }

        public ObjectListWithParent<ShipmentProject, Shipment> ShipmentProject
        {
            get { return _shipmentProject; }
            set { _shipmentProject = value; }
        }

        public ObjectListWithParent<ShipmentQuery, Shipment> ShipmentQuery
        {
            get { return _shipmentQuery; }
            set { _shipmentQuery = value; }
        }

        public ObjectListWithParent<LooseItem, Shipment> ShipmentLooseItem
        {
            get { return _shipmentLooseItem; }
            set { _shipmentLooseItem = value; }
        }

        public ObjectListWithParent<Lock, Shipment> ShipmentLock
        {
            get { return _shipmentLock; }
            set { _shipmentLock = value; }
        }

        public ObjectListWithParent<ShipmentConsignmentAddress, Shipment> ShipmentConsignmentAddress
        {
            get { return _shipmentConsignmentAddress; }
            set { _shipmentConsignmentAddress = value; }
        }

        /// <summary>
        /// Not change-tracked, yet written by LocalSerialize under key 8. Changing it alone does
        /// not make Serialize emit the shipment; it goes out only when the shipment is written for
        /// another reason.
        /// </summary>
        public int DriverSortOrder
        {
            get { return _driverSortOrder; }
            set { _driverSortOrder = value; }
        }
        /// <summary>
        /// Not change-tracked and not serialized in this file.
        /// </summary>
        public bool NewIncomingShipment
        {
            get { return _newIncomingShipment; }
            set { _newIncomingShipment = value; }
        }

        /// <summary>
        /// Creates all nineteen child lists with this instance as their parent. The addresses are
        /// not created here, which is why Serialize null-checks each one.
        /// </summary>
        public Shipment()
        {
            _shipmentAddService = new ObjectListWithParent<ShipmentAddService, Shipment>(this);
            _shipmentDamage = new ObjectListWithParent<ShipmentDamage, Shipment>(this);
            _shipmentAddServiceType = new ObjectListWithParent<ShipmentAddServiceType, Shipment>(this);
            _shipmentPod = new ObjectListWithParent<ShipmentPod, Shipment>(this);
            _shipmentPodType = new ObjectListWithParent<ShipmentPodType, Shipment>(this);
            _shipmentPodSuggestion = new ObjectListWithParent<ShipmentPodSuggestion, Shipment>(this);
            _shipmentStatus = new ObjectListWithParent<ShipmentStatus, Shipment>(this);
            _shipmentStatusLog = new ObjectListWithParent<ShipmentStatusLog, Shipment>(this);
            _shipmentChange = new ObjectListWithParent<ShipmentChange, Shipment>(this);
            _shipmentAttachment = new ObjectListWithParent<Attachment, Shipment>(this);
            _shipmentPackage = new ObjectListWithParent<ShipmentPackage, Shipment>(this);
            _shipmentContainerItem = new ObjectListWithParent<ContainerItem, Shipment>(this);
            _shipmentPriceItem = new ObjectListWithParent<ShipmentPriceItem, Shipment>(this);
            _shipmentArticle = new ObjectListWithParent<ShipmentArticle, Shipment>(this);
            _shipmentProject = new ObjectListWithParent<ShipmentProject, Shipment>(this);
            _shipmentQuery = new ObjectListWithParent<ShipmentQuery, Shipment>(this);
            _shipmentLooseItem = new ObjectListWithParent<LooseItem, Shipment>(this);
            _shipmentLock = new ObjectListWithParent<Lock, Shipment>(this);
            _shipmentConsignmentAddress = new ObjectListWithParent<ShipmentConsignmentAddress, Shipment>(this);
        }

        /// <summary>
        /// Returns one SHI object holding the shipment's id and fields, its addresses and its
        /// serialized children, or an empty string when none of these needs sending. The method
        /// argument decides which child lists are included and whether ContainsData may be cleared.
        /// </summary>
        public string Serialize(SerializeMethod method)
        {
            // stripped receives the final SHI object. builder collects child output first, so its
            // length can decide whether the parent must be written as a placeholder before any of
            // the parent is written.
            var stripped = new System.Text.StringBuilder();
            var builder = new System.Text.StringBuilder();
            // These ten lists are written for every serialize method.
            foreach (ShipmentAddService o in _shipmentAddService)
            {
                builder.Append(o.Serialize(method));
            }
            foreach (ShipmentDamage o in _shipmentDamage)
            {
                builder.Append(o.Serialize(method));
            }
            foreach (ShipmentStatusLog o in _shipmentStatusLog)
            {
                builder.Append(o.Serialize(method));
            }
            foreach (ShipmentChange o in _shipmentChange)
            {
                builder.Append(o.Serialize(method));
            }
            foreach (ShipmentPackage o in _shipmentPackage)
            {
                builder.Append(o.Serialize(method));
            }
            foreach (ContainerItem o in _shipmentContainerItem)
            {
                builder.Append(ContainerItem.Serialize(method));
            }
            foreach (LooseItem o in _shipmentLooseItem)
            {
                builder.Append(LooseItem.Serialize(method));
            }
            foreach (Lock o in _shipmentLock)
            {
                builder.Append(Lock.Serialize(method));
            }
            foreach (ShipmentPod o in _shipmentPod)
            {
                builder.Append(o.Serialize(method));
            }
            foreach (ShipmentPriceItem o in _shipmentPriceItem)
            {
                builder.Append(o.Serialize(method));
            }
            // These five lists are written only for FromServer or File, never for any other
            // method.
            if (method == SerializeMethod.FromServer || method == SerializeMethod.File)
            {
                foreach (ShipmentAddServiceType o in _shipmentAddServiceType)
                {
                    builder.Append(o.Serialize(method));
                }
                foreach (ShipmentArticle o in _shipmentArticle)
                {
                    builder.Append(o.Serialize(method));
                }
                foreach (ShipmentPodType o in _shipmentPodType)
                {
                    builder.Append(o.Serialize(method));
                }
                foreach (ShipmentPodSuggestion o in _shipmentPodSuggestion)
                {
                    builder.Append(o.Serialize(method));
                }
                foreach (ShipmentStatus o in _shipmentStatus)
                {
                    builder.Append(o.Serialize(method));
                }
            }
            // addressesChanged becomes true when at least one non-null address both needs sync and
            // holds data. An address with SyncRequired set but no data does not count.
            var addressesChanged = false;
            if (_addressFrom != null && _addressFrom.SyncRequired && _addressFrom.ContainsData)
            {
                addressesChanged = true;
            }
            if (_addressTo != null && _addressTo.SyncRequired && _addressTo.ContainsData)
            {
                addressesChanged = true;
            }
            if (_deliveryAddressFrom != null && _deliveryAddressFrom.SyncRequired && _deliveryAddressFrom.ContainsData)
            {
                addressesChanged = true;
            }
            if (_deliveryAddressTo != null && _deliveryAddressTo.SyncRequired && _deliveryAddressTo.ContainsData)
            {
                addressesChanged = true;
            }
            // Nothing is written, and an empty string is returned, when there is no Response, the
            // shipment's own data does not both need sync and hold data, no address changed and no
            // child wrote anything.
            if (Response || (SyncRequired && ContainsData) || addressesChanged || builder.Length > 0)
            {
                // ContainsData is saved first. When the shipment itself needs no sync and the
                // target is not a File, it is cleared, so LocalSerialize writes only the id; the
                // saved value is restored at the end. There is no finally block, so an exception
                // from LocalSerialize or an address Serialize in between leaves ContainsData
                // false.
                var containsData = ContainsData;
                if (!SyncRequired && method != SerializeMethod.File)
                {
                    ContainsData = false;
                }
                bool isPlaceHolder;
                // Evaluated after ContainsData may have been cleared. Example: SyncRequired false,
                // ContainsData true, Response false, AddressTo changed, method not File.
                // ContainsData is cleared, so the second test is true, and LocalSerialize passes
                // its early-return check only because isPlaceHolder is true, writing the id alone.
                // isPlaceHolder affects only that early return; whether fields follow depends on
                // ContainsData.
                if (builder.Length > 0 || (!(SyncRequired && ContainsData) && addressesChanged))
                {
                    isPlaceHolder = true;
                }
                else
                {
                    isPlaceHolder = false;
                }
                // Order inside the object: the id and fields, the pickup addresses, any delivery
                // addresses that differ from them, then the buffered children.
                StartObject(stripped, "SHI");
                stripped.Append(LocalSerialize(method, isPlaceHolder));
                // Each non-null address is passed to its own Serialize, whether or not it counted
                // as changed above.
                if (_addressFrom != null)
                {
                    stripped.Append(_addressFrom.Serialize(method));
                }
                if (_addressTo != null)
                {
                    stripped.Append(_addressTo.Serialize(method));
                }
                // Skipped when the delivery address is the same instance as the pickup one,
                // compared with != on Address, so that instance is not written twice.
                if (_deliveryAddressFrom != null && _deliveryAddressFrom != _addressFrom)
                {
                    stripped.Append(_deliveryAddressFrom.Serialize(method));
                }
                if (_deliveryAddressTo != null && _deliveryAddressTo != _addressTo)
                {
                    stripped.Append(_deliveryAddressTo.Serialize(method));
                }
                stripped.Append(builder);
                EndObject(stripped);
                // Restores the saved value, so clearing ContainsData lasts only for this call.
                ContainsData = containsData;
            }
            return stripped.ToString();
        }

        /// <summary>
        /// Returns the id followed by single-character keyed fields. It returns an empty string
        /// when the shipment is not a Response, needs no sync, is not a placeholder, and the target
        /// is not File.
        /// </summary>
        string LocalSerialize(SerializeMethod method, bool isPlaceHolder)
        {
            if (Response == false && SyncRequired == false && method != SerializeMethod.File && !isPlaceHolder)
            {
                return "";
            }
            var finalResult = new System.Text.StringBuilder();
            // The id is written whenever the early return is passed, even when no fields follow; a
            // placeholder object consists of just this id.
            SerializeId(finalResult);
            // Fields are written when ContainsData is set, and always for File, whatever the
            // flags.
            if (ContainsData || method == SerializeMethod.File)
            {
                // Each key appears exactly once in this list, so a new field needs a key that is
                // not yet taken, and changing a key changes the output.
                AddField(finalResult, "A", SHI_ADR_Id_From);
                AddField(finalResult, "B", SHI_ADR_Id_To);
                AddField(finalResult, "D", SHI_SMT_Id);
                AddField(finalResult, "E", SHI_RES_Id);
                AddField(finalResult, "F", SHI_SHS_Id);
                AddField(finalResult, "G", SAS_ShortId);
                AddField(finalResult, "H", SHI_OrderDate);
                AddField(finalResult, "I", SHI_LatestPickupTime);
                AddField(finalResult, "J", SHI_LatestDeliveryTime);
                AddField(finalResult, "K", SHI_Customer);
                AddField(finalResult, "L", SHI_CustomerCode);
                AddField(finalResult, "M", SHI_ServiceType);
                AddField(finalResult, "N", SHI_VehicleType);
                AddField(finalResult, "O", SHI_FreightBill);
                AddField(finalResult, "P", SHI_TimeMinutes);
                AddField(finalResult, "Q", SHI_DistanceKM);
                // Nullable measures are flattened with GetValueOrDefault, so null is written as 0
                // and cannot be told apart from a real zero.
                AddField(finalResult, "R", SHI_Volume.GetValueOrDefault());
                AddField(finalResult, "S", SHI_Area.GetValueOrDefault());
                AddField(finalResult, "T", SHI_LoadMeter.GetValueOrDefault());
                AddField(finalResult, "U", SHI_Weight.GetValueOrDefault());
                AddField(finalResult, "V", SHI_Packages);
                AddField(finalResult, "W", SHI_ExternalMessage);
                AddField(finalResult, "X", SHI_Message);
                AddField(finalResult, "Y", SHI_ExternalId);
                AddField(finalResult, "Z", SAS_Revoked);
                AddField(finalResult, "b", SHI_ServiceTypeCode);
                AddField(finalResult, "c", SHI_VehicleTypeCode);
                AddField(finalResult, "d", SHI_Products);
                AddField(finalResult, "e", SHI_GoodsType);
                AddField(finalResult, "f", SHI_DriverMessage);
                AddField(finalResult, "g", SHI_RES_OFF_Id);
                AddField(finalResult, "h", SHI_ShipmentId);
                AddField(finalResult, "i", SHI_DEL_Id);
                AddField(finalResult, "j", SHI_CustomerReference);
                AddField(finalResult, "k", SAS_RevokedConfirmed);
                AddField(finalResult, "l", SHI_FuelUsageStart);
                AddField(finalResult, "m", SHI_FuelUsageEnd);
                AddField(finalResult, "n", SHI_OdometerStart);
                AddField(finalResult, "o", SHI_OdometerEnd);
                AddField(finalResult, "p", SHI_ProjectNumber);
                // A missing address index is written as 0.
                AddField(finalResult, "q", SHI_AddressIndexFrom.GetValueOrDefault(0));
                AddField(finalResult, "r", SHI_AddressIndexTo.GetValueOrDefault(0));
                AddField(finalResult, "s", SHI_ProjectCode);
                AddField(finalResult, "t", SHI_CustomerProject);
                AddField(finalResult, "u", SHI_ShipmentDate);
                AddField(finalResult, "v", SHI_ADR_Id_DeliveryFrom);
                AddField(finalResult, "x", SHI_ADR_Id_DeliveryTo);
                AddField(finalResult, "y", SHS_Completed);
                AddField(finalResult, "z", SHI_PodNameMandatory);
                AddField(finalResult, "9", SHI_PodSignatureMandatory);
                AddField(finalResult, "8", DriverSortOrder);
                AddField(finalResult, "7", SHI_DEL_Id_Consignment);
                AddField(finalResult, "*", SHI_ConsignmentExternalId);
                AddField(finalResult, "-", SHI_SenderInstruction);
                AddField(finalResult, "+", SHI_Locked);
                // Keys are case-sensitive: lower-case and upper-case letters, including å and Å,
                // name different fields, just as e and E do.
                AddField(finalResult, "å", SHI_ExtraDimension1.GetValueOrDefault());
                AddField(finalResult, "ä", SHI_ExtraDimension2.GetValueOrDefault());
                AddField(finalResult, "ö", SHI_ExtraDimension3.GetValueOrDefault());
                AddField(finalResult, "Å", SHI_ExtraDimension4.GetValueOrDefault());
                AddField(finalResult, "Ä", SHI_ExtraDimension5.GetValueOrDefault());
                AddField(finalResult, "Ö", SHI_PodRemarkMandatory);
                AddField(finalResult, "(", SHI_SenderReference);
                AddField(finalResult, ")", SHI_ReceiverReference);
                AddField(finalResult, "[", SHI_EarliestPickupTime);
                AddField(finalResult, "]", SHI_EarliestDeliveryTime);
                AddField(finalResult, "{", SHI_Order);
                AddField(finalResult, "}", SHI_WarnIfEarlyPickup);
            }
            return finalResult.ToString();
        }
    }
}
