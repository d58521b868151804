/*
 * Holds one shipment's state as protected backing fields, with public properties over its ids,
 * dates, customer details, service and vehicle types and project references. Nearly every setter
 * follows one sequence: compare the incoming value with the stored one, and only when they differ
 * call RegisterChange with the matching PropertyNumbers entry, the new value and the property
 * name, then store the value, then call SetDataChanged(true, name). Assigning an equal value
 * therefore has no side effects. The SHI_ACD ids skip RegisterChange, and SHI_SHS_Id also clears
 * the scan status cache and resets SerializedToFile. SHI_Id forwards to XXX_Id, and the Clear and
 * Unrevoked flags are plain auto-properties with no tracking.
 */
using System;
using NodaTime;

namespace Cyritia.Main.Mobile.SyncData
{
    public partial class Shipment : SyncBase
    {
        #region "Shipment variable section."

        #region "Ids"
        /// <summary>
        /// Id fields start at the int default of 0, and their setters compare against that.
        /// Assigning 0 to a fresh Shipment is therefore treated as no change: nothing is registered
        /// and SetDataChanged is not called.
        /// </summary>
        protected int _SHI_DEL_Id_Consignment;
        protected int _SHI_ADR_Id_From;
        protected int _SHI_ADR_Id_To;
        protected int _SHI_ADR_Id_DeliveryFrom;
        protected int _SHI_ADR_Id_DeliveryTo;
        protected int _SHI_SMT_Id;
        protected int _SHI_RES_OFF_Id;
        protected int _SHI_RES_Id;
        protected int _SHI_VHC_OFF_Id;
        protected int _SHI_VHC_Id;
        protected int _SHI_VHC_Id_Trailer;
        protected int _SHI_SHS_Id;
        protected int _SHI_ACD_OFF_Id;
        protected int _SHI_ACD_Id;
        protected int _SHI_TFR_Id;
        protected int _SHI_TRA_Id;
        /// <summary>
        /// These two carry a DEL prefix rather than SHI. _DEL_TRA_Id gets a tracked property
        /// further down, while _DEL_CNT_Id is only declared here.
        /// </summary>
        protected int _DEL_TRA_Id;
        protected int _DEL_CNT_Id;
        #endregion

        #region "Dates"
        /// <summary>
        /// DateTime fields start at default(DateTime), which is DateTime.MinValue. An unset date
        /// cannot be told apart from one explicitly set to MinValue, and setting MinValue on a
        /// fresh object registers no change.
        /// </summary>
        protected DateTime _SHI_OrderDate;
        protected DateTime _SHI_ShipmentDate;
        protected DateTime _SHI_EarliestPickupTime;
        protected DateTime _SHI_LatestPickupTime;
        protected DateTime _SHI_EarliestDeliveryTime;
        protected DateTime _SHI_LatestDeliveryTime;
        protected DateTime _SHI_EstimatedPickupTime;
        protected DateTime _SHI_EstimatedDeliveryTime;
        protected DateTime _SHI_AutomaticEstimatedPickupTime;
        protected DateTime _SHI_AutomaticEstimatedDeliveryTime;
        protected DateTime _SHI_LastDepartureScanTime;
        protected DateTime _SHI_LatestDeliveryDateTime;
        /// <summary>
        /// Each TTY_Id int sits beside the DateTime whose name it shares, but each has its own
        /// setter and property number. Changing the date never touches the id, and changing the id
        /// never touches the date.
        /// </summary>
        protected int _SHI_LatestDeliveryDateTTY_Id;
        protected int _SHI_LatestDeliveryTimeTTY_Id;
        protected DateTime _SHI_EarliestDeliveryDateTime;
        protected int _SHI_EarliestDeliveryDateTTY_Id;
        protected int _SHI_EarliestDeliveryTimeTTY_Id;
        protected DateTime _SHI_LatestPickUpDateTime;
        protected int _SHI_LatestPickUpDateTTY_Id;
        protected int _SHI_LatestPickUpTimeTTY_Id;
        protected DateTime _SHI_EarliestPickUpDateTime;
        protected int _SHI_EarliestPickUpDateTTY_Id;
        protected int _SHI_EarliestPickUpTimeTTY_Id;
        #endregion

        #region Routing
        /// <summary>
        /// Routing, odometer and fuel values are non-nullable decimals, so 0 serves both as the
        /// default and as any explicitly stored zero.
        /// </summary>
        protected decimal _SHI_TimeMinutes;
        protected decimal _SHI_DistanceKM;
        protected decimal _SHI_OdometerStart;
        protected decimal _SHI_OdometerEnd;
        #endregion

        #region "Dimensions"
        /// <summary>
        /// These are decimal? so null stays distinct from 0, unlike the routing decimals. Each has
        /// a Calculated counterpart of the same shape in the next region, held as a separate field.
        /// </summary>
        protected decimal? _SHI_Volume;
        protected decimal? _SHI_Area;
        protected decimal? _SHI_LoadMeter;
        protected decimal? _SHI_Weight;
        protected decimal? _SHI_ExtraDimension1;
        protected decimal? _SHI_ExtraDimension2;
        protected decimal? _SHI_ExtraDimension3;
        protected decimal? _SHI_ExtraDimension4;
        protected decimal? _SHI_ExtraDimension5;
        #endregion

        #region "Calculated dimensions"
        protected decimal? _SHI_CalculatedVolume;
        protected decimal? _SHI_CalculatedArea;
        protected decimal? _SHI_CalculatedLoadMeter;
        protected decimal? _SHI_CalculatedWeight;
        protected decimal? _SHI_CalculatedExtraDimension1;
        protected decimal? _SHI_CalculatedExtraDimension2;
        protected decimal? _SHI_CalculatedExtraDimension3;
        protected decimal? _SHI_CalculatedExtraDimension4;
        protected decimal? _SHI_CalculatedExtraDimension5;
        #endregion

        #region "Fuel"
        protected decimal _SHI_FuelUsageStart;
        protected decimal _SHI_FuelUsageEnd;
        #endregion

        #region "Package variables"
        /// <summary>
        /// The package count and calculated package count are separate ints, both defaulting to 0,
        /// and neither has a property in this file.
        /// </summary>
        protected int _SHI_Packages;
        protected int _SHI_CalculatedPackages;
        #endregion

        protected int _SHI_Order;
        protected int _SHI_CustomerDefaultPOT;
        protected bool _SHI_Locked;
        protected bool _SHI_IsConsignment;

        #region "Pod"
        /// <summary>
        /// The Pod, customer and shipment flags below are plain bools that default to false, and
        /// none of them has a property in this file.
        /// </summary>
        protected bool _SHI_PodNameMandatory;
        protected bool _SHI_PodSignatureMandatory;
        protected bool _SHI_PodPictureMandatory;
        protected bool _SHI_PodRemarkMandatory;
        protected bool _SHI_PodCommentMandatory;
        protected bool _SHI_PodLockMainPodType;
        protected bool _SHI_RequireAddressUpdate;
        #endregion

        #region "Customer things"
        protected bool _SHI_CustomerForceDelayReasonOnDelay;
        protected bool _SHI_CustomerForceDamageOnDelay;
        protected bool _SHI_AllowDeliveryNotHome;
        #endregion

        #region "Shipment things"
        protected bool _SHI_BlockDeliveryScanningWrongShipment;
        protected bool _SHI_WarnIfEarlyPickup;
        #endregion

        #region "Service thygs"
        /// <summary>
        /// This is the only nullable bool field in the class, so it has three states and null is
        /// kept apart from false.
        /// </summary>
        protected bool? _SHI_ServiceTypeAllowAddPackage;
        #endregion

        #region "Other things"
        protected bool _DEL_CNT_CreateNewAddresses;
        protected bool _DEL_CNT_ConsignmentShipmentsShareUpdate;
        protected int _SAS_ShortId;
        protected bool _SHS_Completed;
        protected bool _SAS_Revoked;
        protected bool _SAS_RevokedConfirmed;
        #endregion

        #region "Shiomrnet Status Log"
        /// <summary>
        /// Unlike the strings in the region further down, these three strings have no initializer,
        /// so they start as null rather than "". The cost is decimal? and likewise starts as null.
        /// </summary>
        protected string _SHI_FBO_Descr;
        protected decimal? _SHI_FBO_Cost;
        protected string _SHI_FBO_FBT;
        protected string _SHI_FDE_Name;
        protected DateTime _SHI_FBO_DepartureDateTime;
        protected DateTime _SHI_FBO_ArrivalDateTime;
        #endregion

        #region "Project variables"
        /// <summary>
        /// Both project-line ids default to 0, and no setter for them appears in this file.
        /// </summary>
        protected int _SHI_PLI_Id;
        protected int _SHI_PLI_Id_Parent;
        #endregion

        /// <summary>
        /// This field defaults to DateTime.MinValue, and nothing in this file assigns it.
        /// </summary>
        protected DateTime _SHI_Changed;

        #region "Strings and address indexes"
        /// <summary>
        /// Strings start as "" and the address indexes as 9999, the defaults SerializeV2 leaves
        /// out, so a fresh object reads the same as one that received none of these fields.
        /// </summary>
        protected string _DEL_TRA_Code = "";
        protected string _DEL_TRA_Name = "";
        protected string _SHI_ConsignmentExternalId = "";
        protected string _SHI_Customer = "";
        protected string _SHI_CustomerCode = "";
        protected string _SHI_CustomerId = "";
        protected string _SHI_CustomerNumber = "";
        protected string _SHI_CustomerPhone1 = "";
        protected string _SHI_CustomerPhone2 = "";
        protected string _SHI_CustomerProject = "";
        protected string _SHI_CustomerProjectCode = "";
        protected string _SHI_CustomerProjectDescr = "";
        protected string _SHI_CustomerReference = "";
        protected string _SHI_CustomerReferenceMobilePhone = "";
        protected string _SHI_CustomerReferencePhone = "";
        protected string _SHI_DEL_ExternalId = "";
        protected string _SHI_DEL_Id = "";
        protected string _SHI_DeliveryOptionNames = "";
        protected string _SHI_DeliveryOptions = "";
        protected string _SHI_DriverMessage = "";
        protected string _SHI_ExternalId = "";
        protected string _SHI_ExternalMessage = "";
        protected string _SHI_FreightBill = "";
        protected string _SHI_GoodsType = "";
        protected string _SHI_Message = "";
        protected string _SHI_MessageExtra = "";
        protected string _SHI_OrderGuid = "";
        protected string _SHI_OrderPrice = "";
        protected string _SHI_OrderReceiver = "";
        protected string _SHI_Products = "";
        protected string _SHI_ProjectCode = "";
        protected string _SHI_ProjectNumber = "";
        protected string _SHI_ReceiverReference = "";
        protected string _SHI_RouteName = "";
        protected string _SHI_SenderInstruction = "";
        protected string _SHI_SenderReference = "";
        protected string _SHI_ServiceType = "";
        protected string _SHI_ServiceTypeCode = "";
        protected string _SHI_ShipmentId = "";
        protected string _SHI_TRA_Code = "";
        protected string _SHI_TRA_Name = "";
        protected string _SHI_TimeFailureComment = "";
        protected string _SHI_TrailerName = "";
        protected string _SHI_TrailerNumber = "";
        protected string _SHI_TrailerRegNr = "";
        protected string _SHI_TrailerSupplier = "";
        protected string _SHI_VehicleType = "";
        protected string _SHI_VehicleTypeCode = "";
        protected int? _SHI_AddressIndexFrom = 9999;
        protected int? _SHI_AddressIndexTo = 9999;
        #endregion

        #region "Address object variables"
        /// <summary>
        /// Address objects have no initializer, so they are null until assigned. Nothing in this
        /// file sets them or ties them to the matching SHI_ADR_Id ints.
        /// </summary>
        protected Address _addressFrom;
        protected Address _addressTo;
        protected Address _deliveryAddressFrom;
        protected Address _deliveryAddressTo;
        #endregion

        #region "Child objects"
        /// <summary>
        /// Each child collection is an ObjectListWithParent typed with Shipment as the parent. None
        /// is initialized at declaration, so reading one before it is assigned yields null.
        /// </summary>
        protected ObjectListWithParent<ShipmentAddService, Shipment> _shipmentAddService;
        protected ObjectListWithParent<ShipmentDamage, Shipment> _shipmentDamage;
        protected ObjectListWithParent<ShipmentAddServiceType, Shipment> _shipmentAddServiceType;
        protected ObjectListWithParent<ShipmentPod, Shipment> _shipmentPod;
        protected ObjectListWithParent<ShipmentPodType, Shipment> _shipmentPodType;
        protected ObjectListWithParent<ShipmentPodSuggestion, Shipment> _shipmentPodSuggestion;
        protected ObjectListWithParent<ShipmentStatus, Shipment> _shipmentStatus;
        protected ObjectListWithParent<ShipmentStatusLog, Shipment> _shipmentStatusLog;
        protected ObjectListWithParent<ShipmentChange, Shipment> _shipmentChange;
        protected ObjectListWithParent<Attachment, Shipment> _shipmentAttachment;
        protected ObjectListWithParent<ShipmentPackage, Shipment> _shipmentPackage;
        protected ObjectListWithParent<ContainerItem, Shipment> _shipmentContainerItem;
        protected ObjectListWithParent<ShipmentPriceItem, Shipment> _shipmentPriceItem;
        protected ObjectListWithParent<ShipmentArticle, Shipment> _shipmentArticle;
        protected ObjectListWithParent<ShipmentProject, Shipment> _shipmentProject;
        protected ObjectListWithParent<ShipmentQuery, Shipment> _shipmentQuery;
        protected ObjectListWithParent<LooseItem, Shipment> _shipmentLooseItem;
        protected ObjectListWithParent<Lock, Shipment> _shipmentLock;
        protected ObjectListWithParent<ShipmentConsignmentAddress, Shipment> _shipmentConsignmentAddress;
        #endregion

        #region Non serialized properties
        /// <summary>
        /// Both fields default to 0 and false, and neither has a property in this file.
        /// </summary>
        protected int _driverSortOrder;
        protected bool _newIncomingShipment;
        #endregion
        #endregion

        #region "Serialized (SHI) variable section."
        #region "Shipment properties section."
        /// <summary>
        /// Always reports SyncBase.Tables.Shipment, whatever the object's state.
        /// </summary>
        public override Tables Table
        {
            get { return SyncBase.Tables.Shipment; }
        }
        /// <summary>
        /// Returns true to tell that the shipment has been unrevoked
        /// </summary>
        public bool Unrevoked
        {
            // This is an auto-property, so assigning it calls neither RegisterChange nor
            // SetDataChanged. A change here is not recorded the way the data setters below record
            // theirs.
            get;
            set;
        }

        /// <summary>
        /// Tells the mobile to clear the shipmentPodSuggestion-list
        /// </summary>
        public bool ClearShipmentPodSuggestionList
        {
            // Like the other Clear flags, this is a bare auto-property. Setting it runs no
            // equality check and no change tracking.
            get;
            set;
        }

        /// <summary>
        /// Tells the mobile to clear the shipmentAddServiceType-list
        /// </summary>
        public bool ClearShipmentAddServiceTypeList
        {
            get;
            set;
        }
        /// <summary>
        /// Tells the mobile to clear the shipmentArticle-list
        /// </summary>
        public bool ClearShipmentArticleList
        {
            get;
            set;
        }
        /// <summary>
        /// Untracked auto-property, the same as the Clear flags above it. The setter stores the
        /// value without calling RegisterChange or SetDataChanged.
        /// </summary>
        public bool ClearShipmentProjectList
        {
            get;
            set;
        }
        /// <summary>
        /// Untracked auto-property. Assigning true or false has no effect beyond storing the flag.
        /// </summary>
        public bool ClearShipmentQueryList
        {
            get;
            set;
        }

        #region "Id"
        public int SHI_Id
        {
            // Reads and writes go straight through to XXX_Id with no equality guard and no
            // RegisterChange here. Any tracking of the id depends entirely on XXX_Id.
            get { return XXX_Id; }
            set { XXX_Id = value; }
        }
        #endregion

        #region "Ids"
        public int SHI_DEL_Id_Consignment
        {
            get { return _SHI_DEL_Id_Consignment; }
            set
            {
                // Worked case: the field holds 0 and 5 is assigned. RegisterChange receives
                // (SHI_DEL_Id_Consignment, 5, name) while the field still holds 0, then 5 is
                // stored and SetDataChanged(true, name) runs. Assigning 5 a second time fails this
                // test, so nothing at all happens.
                if (_SHI_DEL_Id_Consignment != value)
                {
                    // The cast passes the PropertyNumbers member as its int value. Each setter
                    // pairs the member bearing its own name with that same name as a string. A
                    // copied setter that kept an old pair would report its changes under the wrong
                    // property.
                    RegisterChange((int)PropertyNumbers.SHI_DEL_Id_Consignment, value, "SHI_DEL_Id_Consignment");

                    _SHI_DEL_Id_Consignment = value;
                    SetDataChanged(true, "SHI_DEL_Id_Consignment");
                }
            }
        }
        public int SHI_ADR_Id_From
        {
            get { return _SHI_ADR_Id_From; }
            set
            {
                if (_SHI_ADR_Id_From != value)
                {
                    // RegisterChange is called before the assignment, so anything it reads from
                    // the field at that moment sees the previous address id.
                    RegisterChange((int)PropertyNumbers.SHI_ADR_Id_From, value, "SHI_ADR_Id_From");

                    _SHI_ADR_Id_From = value;
                    SetDataChanged(true, "SHI_ADR_Id_From");
                }
            }
        }
        public int SHI_TFR_Id
        {
            get { return _SHI_TFR_Id; }
            set
            {
                if (_SHI_TFR_Id != value)
                {
                    // This setter has the same guard and call order as the ADR setters around it.
                    // It registers under its own SHI_TFR_Id number.
                    RegisterChange((int)PropertyNumbers.SHI_TFR_Id, value, "SHI_TFR_Id");

                    _SHI_TFR_Id = value;
                    SetDataChanged(true, "SHI_TFR_Id");
                }
            }
        }
        public int SHI_ADR_Id_To
        {
            get { return _SHI_ADR_Id_To; }
            set
            {
                if (_SHI_ADR_Id_To != value)
                {
                    RegisterChange((int)PropertyNumbers.SHI_ADR_Id_To, value, "SHI_ADR_Id_To");

                    _SHI_ADR_Id_To = value;
                    SetDataChanged(true, "SHI_ADR_Id_To");
                }
            }
        }
        public int SHI_ADR_Id_DeliveryFrom
        {
            get { return _SHI_ADR_Id_DeliveryFrom; }
            set
            {
                if (_SHI_ADR_Id_DeliveryFrom != value)
                {
                    RegisterChange((int)PropertyNumbers.SHI_ADR_Id_DeliveryFrom, value, "SHI_ADR_Id_DeliveryFrom");

                    _SHI_ADR_Id_DeliveryFrom = value;
                    SetDataChanged(true, "SHI_ADR_Id_DeliveryFrom");
                }
            }
        }
        public int SHI_ADR_Id_DeliveryTo
        {
            get
            {
                return _SHI_ADR_Id_DeliveryTo;
            }
            set
            {
                if (_SHI_ADR_Id_DeliveryTo != value)
                {
                    RegisterChange((int)PropertyNumbers.SHI_ADR_Id_DeliveryTo, value, "SHI_ADR_Id_DeliveryTo");

                    _SHI_ADR_Id_DeliveryTo = value;
                    SetDataChanged(true, "SHI_ADR_Id_DeliveryTo");
                }
            }
        }
        public int SHI_SMT_Id
        {
            get { return _SHI_SMT_Id; }
            set
            {
                if (_SHI_SMT_Id != value)
                {
                    // An identical value is ignored here just as in the other id setters. Repeated
                    // assignments from a refresh cost nothing and mark nothing changed.
                    RegisterChange((int)PropertyNumbers.SHI_SMT_Id, value, "SHI_SMT_Id");

                    _SHI_SMT_Id = value;
                    SetDataChanged(true, "SHI_SMT_Id");
                }
            }
        }
        public int SHI_RES_OFF_Id
        {
            get { return _SHI_RES_OFF_Id; }
            set
            {
                if (_SHI_RES_OFF_Id != value)
                {
                    RegisterChange((int)PropertyNumbers.SHI_RES_OFF_Id, value, "SHI_RES_OFF_Id");

                    _SHI_RES_OFF_Id = value;
                    SetDataChanged(true, "SHI_RES_OFF_Id");
                }
            }
        }
        public int SHI_RES_Id
        {
            get { return _SHI_RES_Id; }
            set
            {
                if (_SHI_RES_Id != value)
                {
                    RegisterChange((int)PropertyNumbers.SHI_RES_Id, value, "SHI_RES_Id");

                    _SHI_RES_Id = value;
                    SetDataChanged(true, "SHI_RES_Id");
                }
            }
        }
        public int SHI_VHC_OFF_Id
        {
            get { return _SHI_VHC_OFF_Id; }
            set
            {
                if (_SHI_VHC_OFF_Id != value)
                {
                    RegisterChange((int)PropertyNumbers.SHI_VHC_OFF_Id, value, "SHI_VHC_OFF_Id");

                    _SHI_VHC_OFF_Id = value;
                    SetDataChanged(true, "SHI_VHC_OFF_Id");
                }
            }
        }
        public int SHI_VHC_Id
        {
            get { return _SHI_VHC_Id; }
            set
            {
                if (_SHI_VHC_Id != value)
                {
                    RegisterChange((int)PropertyNumbers.SHI_VHC_Id, value, "SHI_VHC_Id");

                    _SHI_VHC_Id = value;
                    SetDataChanged(true, "SHI_VHC_Id");
                }
            }
        }
        public int SHI_VHC_Id_Trailer
        {
            get { return _SHI_VHC_Id_Trailer; }
            set
            {
                if (_SHI_VHC_Id_Trailer != value)
                {
                    RegisterChange((int)PropertyNumbers.SHI_VHC_Id_Trailer, value, "SHI_VHC_Id_Trailer");

                    _SHI_VHC_Id_Trailer = value;
                    SetDataChanged(true, "SHI_VHC_Id_Trailer");
                }
            }
        }
        public int SHI_SHS_Id
        {
            get { return _SHI_SHS_Id; }
            set
            {
                if (_SHI_SHS_Id != value)
                {
                    // The change is registered first, then the scan status cache is cleared, then
                    // the value is stored. When ClearScanStatusCache(true) runs, _SHI_SHS_Id still
                    // holds the old status id.
                    RegisterChange((int)PropertyNumbers.SHI_SHS_Id, value, "SHI_SHS_Id");

                    ClearScanStatusCache(true);

                    _SHI_SHS_Id = value;
                    SetDataChanged(true, "SHI_SHS_Id");

                    // This is the only setter in this file that sets SerializedToFile to false. It
                    // does so after the new status is stored and SetDataChanged has run, and only
                    // when the value actually changed.
                    SerializedToFile = false;
                }
            }
        }
        public int SHI_ACD_OFF_Id
        {
            get { return _SHI_ACD_OFF_Id; }
            set
            {
                // No RegisterChange call here, unlike the other id setters. A changed value only
                // stores the field and calls SetDataChanged(true, name), so no PropertyNumbers
                // entry is reported.
                if (_SHI_ACD_OFF_Id != value)
                {
                    _SHI_ACD_OFF_Id = value;
                    SetDataChanged(true, "SHI_ACD_OFF_Id");
                }
            }
        }
        public int SHI_ACD_Id
        {
            get { return _SHI_ACD_Id; }
            set
            {
                // This follows the same reduced pattern as SHI_ACD_OFF_Id: the field is stored and
                // SetDataChanged runs, but RegisterChange is not called.
                if (_SHI_ACD_Id != value)
                {
                    _SHI_ACD_Id = value;
                    SetDataChanged(true, "SHI_ACD_Id");
                }
            }
        }
        public int? SHI_AddressIndexFrom
        {
            get { return _SHI_AddressIndexFrom; }
            set
            {
                // The comparison is lifted over int?. The field starts at 9999, so assigning null
                // compares 9999 != null, which is true, and null is registered and stored.
                // Assigning null again compares null != null, which is false, so nothing happens.
                // The check reads through the getter, which returns the field, so the result
                // matches a direct field comparison.
                if (SHI_AddressIndexFrom != value)
                {
                    RegisterChange((int)PropertyNumbers.SHI_AddressIndexFrom, value, "SHI_AddressIndexFrom");

                    _SHI_AddressIndexFrom = value;
                    SetDataChanged(true, "SHI_AddressIndexFrom");
                }
            }
        }
        public int? SHI_AddressIndexTo
        {
            get { return _SHI_AddressIndexTo; }
            set
            {
                // This behaves like SHI_AddressIndexFrom: 9999 to null counts as a change, null to
                // null does not, and 9999 to 9999 does not.
                if (SHI_AddressIndexTo != value)
                {
                    RegisterChange((int)PropertyNumbers.SHI_AddressIndexTo, value, "SHI_AddressIndexTo");

                    _SHI_AddressIndexTo = value;
                    SetDataChanged(true, "SHI_AddressIndexTo");
                }
            }
        }
        public int SHI_TRA_Id
        {
            get { return _SHI_TRA_Id; }
            set
            {
                if (_SHI_TRA_Id != value)
                {
                    RegisterChange((int)PropertyNumbers.SHI_TRA_Id, value, "SHI_TRA_Id");

                    _SHI_TRA_Id = value;
                    SetDataChanged(true, "SHI_TRA_Id");
                }
            }
        }
        public int DEL_TRA_Id
        {
            get { return _DEL_TRA_Id; }
            set
            {
                // This is the tracked setter for the DEL-prefixed transport id. It is kept
                // separate from SHI_TRA_Id, with its own property number, so changing one leaves
                // the other as it was.
                if (_DEL_TRA_Id != value)
                {
                    RegisterChange((int)PropertyNumbers.DEL_TRA_Id, value, "DEL_TRA_Id");

                    _DEL_TRA_Id = value;
                    SetDataChanged(true, "DEL_TRA_Id");
                }
            }
        }
        #endregion

        #region "Dates"
        /// <summary>
        /// Dato for når ordren er lagt inn (bestilt).
        /// </summary>
        public DateTime SHI_OrderDate
        {
            get { return _SHI_OrderDate; }
            set
            {
                // DateTime inequality compares Ticks only and ignores Kind. Example: the field
                // holds 08:00 Local and the same clock ticks are assigned as Utc. That counts as
                // no change, so the stored Kind stays Local and nothing is registered.
                if (_SHI_OrderDate != value)
                {
                    RegisterChange((int)PropertyNumbers.SHI_OrderDate, value, "SHI_OrderDate");

                    _SHI_OrderDate = value;
                    SetDataChanged(true, "SHI_OrderDate");
                }
            }
        }
        public DateTime SHI_ShipmentDate
        {
            get { return _SHI_ShipmentDate; }
            set
            {
                if (_SHI_ShipmentDate != value)
                {
                    RegisterChange((int)PropertyNumbers.SHI_ShipmentDate, value, "SHI_ShipmentDate");

                    _SHI_ShipmentDate = value;
                    SetDataChanged(true, "SHI_ShipmentDate");
                }
            }
        }

        public DateTime SHI_EarliestPickupTime
        {
            get { return _SHI_EarliestPickupTime; }
            set
            {
                // Earliest and latest pickup are set independently, with no ordering check. A
                // latest time earlier than the earliest is stored without complaint.
                if (_SHI_EarliestPickupTime != value)
                {
                    RegisterChange((int)PropertyNumbers.SHI_EarliestPickupTime, value, "SHI_EarliestPickupTime");

                    _SHI_EarliestPickupTime = value;
                    SetDataChanged(true, "SHI_EarliestPickupTime");
                }
            }
        }
        public DateTime SHI_LatestPickupTime
        {
            get { return _SHI_LatestPickupTime; }
            set
            {
                if (_SHI_LatestPickupTime != value)
                {
                    RegisterChange((int)PropertyNumbers.SHI_LatestPickupTime, value, "SHI_LatestPickupTime");

                    _SHI_LatestPickupTime = value;
                    SetDataChanged(true, "SHI_LatestPickupTime");
                }
            }
        }
        public DateTime SHI_EarliestDeliveryTime
        {
            get { return _SHI_EarliestDeliveryTime; }
            set
            {
                if (_SHI_EarliestDeliveryTime != value)
                {
                    RegisterChange((int)PropertyNumbers.SHI_EarliestDeliveryTime, value, "SHI_EarliestDeliveryTime");

                    _SHI_EarliestDeliveryTime = value;
                    SetDataChanged(true, "SHI_EarliestDeliveryTime");
                }
            }
        }
        public DateTime SHI_LatestDeliveryTime
        {
            get { return _SHI_LatestDeliveryTime; }
            set
            {
                if (_SHI_LatestDeliveryTime != value)
                {
                    RegisterChange((int)PropertyNumbers.SHI_LatestDeliveryTime, value, "SHI_LatestDeliveryTime");

                    _SHI_LatestDeliveryTime = value;
                    SetDataChanged(true, "SHI_LatestDeliveryTime");
                }
            }
        }
        public DateTime SHI_EstimatedPickupTime
        {
            get { return _SHI_EstimatedPickupTime; }
            set
            {
                // Estimated times have their own fields and property numbers apart from the
                // automatic estimates below. Setting one never updates the other.
                if (_SHI_EstimatedPickupTime != value)
                {
                    RegisterChange((int)PropertyNumbers.SHI_EstimatedPickupTime, value, "SHI_EstimatedPickupTime");

                    _SHI_EstimatedPickupTime = value;
                    SetDataChanged(true, "SHI_EstimatedPickupTime");
                }
            }
        }
        public DateTime SHI_EstimatedDeliveryTime
        {
            get { return _SHI_EstimatedDeliveryTime; }
            set
            {
                if (_SHI_EstimatedDeliveryTime != value)
                {
                    RegisterChange((int)PropertyNumbers.SHI_EstimatedDeliveryTime, value, "SHI_EstimatedDeliveryTime");

                    _SHI_EstimatedDeliveryTime = value;
                    SetDataChanged(true, "SHI_EstimatedDeliveryTime");
                }
            }
        }
        public DateTime SHI_AutomaticEstimatedPickupTime
        {
            get { return _SHI_AutomaticEstimatedPickupTime; }
            set
            {
                // The automatic estimates are tracked like any other date: a changed value is
                // registered and marks the data changed, however it was produced.
                if (_SHI_AutomaticEstimatedPickupTime != value)
                {
                    RegisterChange((int)PropertyNumbers.SHI_AutomaticEstimatedPickupTime, value, "SHI_AutomaticEstimatedPickupTime");

                    _SHI_AutomaticEstimatedPickupTime = value;
                    SetDataChanged(true, "SHI_AutomaticEstimatedPickupTime");
                }
            }
        }
        public DateTime SHI_AutomaticEstimatedDeliveryTime
        {
            get { return _SHI_AutomaticEstimatedDeliveryTime; }
            set
            {
                if (_SHI_AutomaticEstimatedDeliveryTime != value)
                {
                    RegisterChange((int)PropertyNumbers.SHI_AutomaticEstimatedDeliveryTime, value, "SHI_AutomaticEstimatedDeliveryTime");

                    _SHI_AutomaticEstimatedDeliveryTime = value;
                    SetDataChanged(true, "SHI_AutomaticEstimatedDeliveryTime");
                }
            }
        }
        public DateTime SHI_LastDepartureScanTime
        {
            get { return _SHI_LastDepartureScanTime; }
            set
            {
                if (_SHI_LastDepartureScanTime != value)
                {
                    RegisterChange((int)PropertyNumbers.SHI_LastDepartureScanTime, value, "SHI_LastDepartureScanTime");

                    _SHI_LastDepartureScanTime = value;
                    SetDataChanged(true, "SHI_LastDepartureScanTime");
                }
            }
        }
        public int SHI_LatestDeliveryDateTTY_Id
        {
            get { return _SHI_LatestDeliveryDateTTY_Id; }
            set
            {
                // The TTY ids use the int guard, so a fresh object treats 0 as already set.
                // Registration happens only for a nonzero first value.
                if (_SHI_LatestDeliveryDateTTY_Id != value)
                {
                    RegisterChange((int)PropertyNumbers.SHI_LatestDeliveryDateTTY_Id, value, "SHI_LatestDeliveryDateTTY_Id");

                    _SHI_LatestDeliveryDateTTY_Id = value;
                    SetDataChanged(true, "SHI_LatestDeliveryDateTTY_Id");
                }
            }
        }
        public int SHI_LatestDeliveryTimeTTY_Id
        {
            get { return _SHI_LatestDeliveryTimeTTY_Id; }
            set
            {
                if (_SHI_LatestDeliveryTimeTTY_Id != value)
                {
                    RegisterChange((int)PropertyNumbers.SHI_LatestDeliveryTimeTTY_Id, value, "SHI_LatestDeliveryTimeTTY_Id");

                    _SHI_LatestDeliveryTimeTTY_Id = value;
                    SetDataChanged(true, "SHI_LatestDeliveryTimeTTY_Id");
                }
            }
        }
        public DateTime SHI_LatestDeliveryDateTime
        {
            get { return _SHI_LatestDeliveryDateTime; }
            set
            {
                // This DateTime is a separate field from _SHI_LatestDeliveryTime, with its own
                // property number. Updating either one leaves the other, and its paired TTY ids,
                // unchanged.
                if (_SHI_LatestDeliveryDateTime != value)
                {
                    RegisterChange((int)PropertyNumbers.SHI_LatestDeliveryDateTime, value, "SHI_LatestDeliveryDateTime");

                    _SHI_LatestDeliveryDateTime = value;
                    SetDataChanged(true, "SHI_LatestDeliveryDateTime");
                }
            }
        }
        public int SHI_EarliestDeliveryDateTTY_Id
        {
            get { return _SHI_EarliestDeliveryDateTTY_Id; }
            set
            {
                if (_SHI_EarliestDeliveryDateTTY_Id != value)
                {
                    RegisterChange((int)PropertyNumbers.SHI_EarliestDeliveryDateTTY_Id, value, "SHI_EarliestDeliveryDateTTY_Id");

                    _SHI_EarliestDeliveryDateTTY_Id = value;
                    SetDataChanged(true, "SHI_EarliestDeliveryDateTTY_Id");
                }
            }
        }
        public int SHI_EarliestDeliveryTimeTTY_Id
        {
            get { return _SHI_EarliestDeliveryTimeTTY_Id; }
            set
            {
                if (_SHI_EarliestDeliveryTimeTTY_Id != value)
                {
                    RegisterChange((int)PropertyNumbers.SHI_EarliestDeliveryTimeTTY_Id, value, "SHI_EarliestDeliveryTimeTTY_Id");

                    _SHI_EarliestDeliveryTimeTTY_Id = value;
                    SetDataChanged(true, "SHI_EarliestDeliveryTimeTTY_Id");
                }
            }
        }
        public DateTime SHI_EarliestDeliveryDateTime
        {
            get { return _SHI_EarliestDeliveryDateTime; }
            set
            {
                // Same Ticks-only comparison as the other dates. A value differing only in Kind
                // does not replace the stored one.
                if (_SHI_EarliestDeliveryDateTime != value)
                {
                    RegisterChange((int)PropertyNumbers.SHI_EarliestDeliveryDateTime, value, "SHI_EarliestDeliveryDateTime");

                    _SHI_EarliestDeliveryDateTime = value;
                    SetDataChanged(true, "SHI_EarliestDeliveryDateTime");
                }
            }
        }
        public int SHI_LatestPickUpDateTTY_Id
        {
            get { return _SHI_LatestPickUpDateTTY_Id; }
            set
            {
                if (_SHI_LatestPickUpDateTTY_Id != value)
                {
                    RegisterChange((int)PropertyNumbers.SHI_LatestPickUpDateTTY_Id, value, "SHI_LatestPickUpDateTTY_Id");

                    _SHI_LatestPickUpDateTTY_Id = value;
                    SetDataChanged(true, "SHI_LatestPickUpDateTTY_Id");
                }
            }
        }
        public int SHI_LatestPickUpTimeTTY_Id
        {
            get { return _SHI_LatestPickUpTimeTTY_Id; }
            set
            {
                if (_SHI_LatestPickUpTimeTTY_Id != value)
                {
                    RegisterChange((int)PropertyNumbers.SHI_LatestPickUpTimeTTY_Id, value, "SHI_LatestPickUpTimeTTY_Id");

                    _SHI_LatestPickUpTimeTTY_Id = value;
                    SetDataChanged(true, "SHI_LatestPickUpTimeTTY_Id");
                }
            }
        }
        public DateTime SHI_LatestPickUpDateTime
        {
            get { return _SHI_LatestPickUpDateTime; }
            set
            {
                // Again there is no check against the earliest pickup date-time. Each bound
                // accepts any DateTime on its own.
                if (_SHI_LatestPickUpDateTime != value)
                {
                    RegisterChange((int)PropertyNumbers.SHI_LatestPickUpDateTime, value, "SHI_LatestPickUpDateTime");

                    _SHI_LatestPickUpDateTime = value;
                    SetDataChanged(true, "SHI_LatestPickUpDateTime");
                }
            }
        }
        public int SHI_EarliestPickUpDateTTY_Id
        {
            get { return _SHI_EarliestPickUpDateTTY_Id; }
            set
            {
                if (_SHI_EarliestPickUpDateTTY_Id != value)
                {
                    RegisterChange((int)PropertyNumbers.SHI_EarliestPickUpDateTTY_Id, value, "SHI_EarliestPickUpDateTTY_Id");

                    _SHI_EarliestPickUpDateTTY_Id = value;
                    SetDataChanged(true, "SHI_EarliestPickUpDateTTY_Id");
                }
            }
        }
        public int SHI_EarliestPickUpTimeTTY_Id
        {
            get { return _SHI_EarliestPickUpTimeTTY_Id; }
            set
            {
                if (_SHI_EarliestPickUpTimeTTY_Id != value)
                {
                    RegisterChange((int)PropertyNumbers.SHI_EarliestPickUpTimeTTY_Id, value, "SHI_EarliestPickUpTimeTTY_Id");

                    _SHI_EarliestPickUpTimeTTY_Id = value;
                    SetDataChanged(true, "SHI_EarliestPickUpTimeTTY_Id");
                }
            }
        }
        public DateTime SHI_EarliestPickUpDateTime
        {
            get { return _SHI_EarliestPickUpDateTime; }
            set
            {
                if (_SHI_EarliestPickUpDateTime != value)
                {
                    // The default DateTime.MinValue is treated as the current value. Assigning
                    // MinValue to a fresh object is therefore ignored rather than registered.
                    RegisterChange((int)PropertyNumbers.SHI_EarliestPickUpDateTime, value, "SHI_EarliestPickUpDateTime");

                    _SHI_EarliestPickUpDateTime = value;
                    SetDataChanged(true, "SHI_EarliestPickUpDateTime");
                }
            }
        }
        #endregion

        #region "Customer"
        public string SHI_Customer
        {
            get { return _SHI_Customer; }
            set
            {
                // String != is an ordinal value comparison, so "abc" and "ABC" count as different.
                // The field starts as "", so assigning null is a change: it registers null, stores
                // null, and replaces the "" default.
                if (_SHI_Customer != value)
                {
                    RegisterChange((int)PropertyNumbers.SHI_Customer, value, "SHI_Customer");

                    _SHI_Customer = value;
                    SetDataChanged(true, "SHI_Customer");
                }
            }
        }
        public string SHI_CustomerId
        {
            get { return _SHI_CustomerId; }
            set
            {
                if (_SHI_CustomerId != value)
                {
                    // This is tracked separately from SHI_Customer and SHI_CustomerCode. Changing
                    // the name does not alter the id or the code.
                    RegisterChange((int)PropertyNumbers.SHI_CustomerId, value, "SHI_CustomerId");

                    _SHI_CustomerId = value;
                    SetDataChanged(true, "SHI_CustomerId");
                }
            }
        }
        public string SHI_CustomerCode
        {
            get { return _SHI_CustomerCode; }
            set
            {
                if (_SHI_CustomerCode != value)
                {
                    RegisterChange((int)PropertyNumbers.SHI_CustomerCode, value, "SHI_CustomerCode");

                    _SHI_CustomerCode = value;
                    SetDataChanged(true, "SHI_CustomerCode");
                }
            }
        }
        public string SHI_CustomerReference
        {
            get { return _SHI_CustomerReference; }
            set
            {
                if (_SHI_CustomerReference != value)
                {
                    RegisterChange((int)PropertyNumbers.SHI_CustomerReference, value, "SHI_CustomerReference");

                    _SHI_CustomerReference = value;
                    SetDataChanged(true, "SHI_CustomerReference");
                }
            }
        }
        public string SHI_CustomerReferencePhone
        {
            get { return _SHI_CustomerReferencePhone; }
            set
            {
                if (_SHI_CustomerReferencePhone != value)
                {
                    // Phone strings are stored exactly as passed, with no trimming or format
                    // check. A value that differs only in spacing counts as a change.
                    RegisterChange((int)PropertyNumbers.SHI_CustomerReferencePhone, value, "SHI_CustomerReferencePhone");

                    _SHI_CustomerReferencePhone = value;
                    SetDataChanged(true, "SHI_CustomerReferencePhone");
                }
            }
        }
        public string SHI_CustomerReferenceMobilePhone
        {
            get { return _SHI_CustomerReferenceMobilePhone; }
            set
            {
                if (_SHI_CustomerReferenceMobilePhone != value)
                {
                    RegisterChange((int)PropertyNumbers.SHI_CustomerReferenceMobilePhone, value, "SHI_CustomerReferenceMobilePhone");

                    _SHI_CustomerReferenceMobilePhone = value;
                    SetDataChanged(true, "SHI_CustomerReferenceMobilePhone");
                }
            }
        }
        #endregion

        #region "Service type and vehicle type"
        public string SHI_ServiceType
        {
            get { return _SHI_ServiceType; }
            set
            {
                if (_SHI_ServiceType != value)
                {
                    // The service type and its code are independent properties with separate
                    // property numbers. Keeping them consistent is left to the caller, since
                    // neither setter touches the other.
                    RegisterChange((int)PropertyNumbers.SHI_ServiceType, value, "SHI_ServiceType");

                    _SHI_ServiceType = value;
                    SetDataChanged(true, "SHI_ServiceType");
                }
            }
        }
        public string SHI_ServiceTypeCode
        {
            get { return _SHI_ServiceTypeCode; }
            set
            {
                if (_SHI_ServiceTypeCode != value)
                {
                    RegisterChange((int)PropertyNumbers.SHI_ServiceTypeCode, value, "SHI_ServiceTypeCode");

                    _SHI_ServiceTypeCode = value;
                    SetDataChanged(true, "SHI_ServiceTypeCode");
                }
            }
        }
        public string SHI_VehicleType
        {
            get { return _SHI_VehicleType; }
            set
            {
                if (_SHI_VehicleType != value)
                {
                    RegisterChange((int)PropertyNumbers.SHI_VehicleType, value, "SHI_VehicleType");

                    _SHI_VehicleType = value;
                    SetDataChanged(true, "SHI_VehicleType");
                }
            }
        }
        /// <summary>
        /// Kjøretøytype kode.
        /// </summary>
        public string SHI_VehicleTypeCode
        {
            get { return _SHI_VehicleTypeCode; }
            set
            {
                if (_SHI_VehicleTypeCode != value)
                {
                    // This is registered under its own property number. Its setter is independent
                    // of SHI_VehicleType, so updating the name does not update the code.
                    RegisterChange((int)PropertyNumbers.SHI_VehicleTypeCode, value, "SHI_VehicleTypeCode");

                    _SHI_VehicleTypeCode = value;
                    SetDataChanged(true, "SHI_VehicleTypeCode");
                }
            }
        }
        #endregion

        #region "Reference and project"
        public string SHI_ProjectCode
        {
            get { return _SHI_ProjectCode; }
            set
            {
                if (_SHI_ProjectCode != value)
                {
                    RegisterChange((int)PropertyNumbers.SHI_ProjectCode, value, "SHI_ProjectCode");

                    _SHI_ProjectCode = value;
                    SetDataChanged(true, "SHI_ProjectCode");
                }
            }
        }
        public string SHI_Products
        {
            get { return _SHI_Products; }
            set
            {
                if (_SHI_Products != value)
                {
                    // The product text is stored whole as one string. Any difference in its
                    // content, including order, counts as a change.
                    RegisterChange((int)PropertyNumbers.SHI_Products, value, "SHI_Products");

                    _SHI_Products = value;
                    SetDataChanged(true, "SHI_Products");
                }
            }
        }
        public string SHI_FreightBill
        {
            get { return _SHI_FreightBill; }
            set
            {
                if (_SHI_FreightBill != value)
                {
                    // This follows the same string guard as the rest: null and "" differ, while
                    // repeated identical text is ignored.
                    RegisterChange((int)PropertyNumbers.SHI_FreightBill, value, "SHI_FreightBill");

                    _SHI_FreightBill = value;
                    SetDataChanged(true, "SHI_FreightBill");
                }
            }
        }
        public string SHI_ProjectNumber
        {
            get { return _SHI_ProjectNumber; }
            set
            {
                if (_SHI_ProjectNumber != value)
                {
                    // The project number is tracked separately from SHI_ProjectCode and from the
                    // customer project fields. Each reports under its own property number.
                    RegisterChange((int)PropertyNumbers.SHI_ProjectNumber, value, "SHI_ProjectNumber");

                    _SHI_ProjectNumber = value;
                    SetDataChanged(true, "SHI_ProjectNumber");
                }
            }
        }
        public string SHI_CustomerProject
        {
            get { return _SHI_CustomerProject; }
            set
            {
                if (_SHI_CustomerProject != value)
                {
                    RegisterChange((int)PropertyNumbers.SHI_CustomerProject, value, "SHI_CustomerProject");

                    _SHI_CustomerProject = value;
                    SetDataChanged(true, "SHI_CustomerProject");
                }
            }
        }

        public string SHI_CustomerProjectCode
        {
            get
            {
                return _SHI_CustomerProjectCode;
            }
            set
            {
                if (_SHI_CustomerProjectCode != value)
                {
                    // The customer project code pairs by name with SHI_CustomerProject and
                    // SHI_CustomerProjectDescr, but each of the three is set and registered on its
                    // own.
                    RegisterChange((int)PropertyNumbers.SHI_CustomerProjectCode, value, "SHI_CustomerProjectCode");

                    _SHI_CustomerProjectCode = value;
                    SetDataChanged(true, "SHI_CustomerProjectCode");
                }
            }
        }

        public string SHI_CustomerProjectDescr
        {
            get
            {
                return _SHI_CustomerProjectDescr;
            }
            set
            {
                if (_SHI_CustomerProjectDescr != value)
                {
                    // This is the last tracked string in the file. It uses the same order:
                    // register the new value while the old one is still stored, then assign, then
                    // call SetDataChanged.
                    RegisterChange((int)PropertyNumbers.SHI_CustomerProjectDescr, value, "SHI_CustomerProjectDescr");

                    _SHI_CustomerProjectDescr = value;
                    SetDataChanged(true, "SHI_CustomerProjectDescr");
                }
            }
        }

        #endregion
        #endregion
        #endregion
    }
}
