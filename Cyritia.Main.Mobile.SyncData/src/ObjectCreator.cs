/*
 * Defines one factory method per sync object type, plus a default factory that answers each with a
 * plain constructor call. Callers reach the factory through the static InjectedObjectOrDefault
 * field, which starts as a new ObjectCreator. Because it is a public writable field, it can be
 * replaced by another IObjectCreator that returns subclasses. Overloads with arguments forward
 * them unchanged and in the same order to the matching constructor. The DataChange method passes
 * the source object, its table, a property number and a value.
 */
namespace Cyritia.Main.Mobile.SyncData
{
    /// <summary>
    /// Every method returns an object of its declared type; a replacement implementation may return
    /// a derived type, since callers see only the declared one. Most names end in Object, but the
    /// project, query, answer and consignment-address creators do not, so implementers must match
    /// those names exactly.
    /// </summary>
    public interface IObjectCreator
    {
        FreeTextMessage CreateFreeTextMessageObject();

        Shipment CreateShipmentObject();

        ShipmentCustomer CreateShipmentCustomerObject();

        Position CreatePositionObject();

        LogData CreateLogDataObject();

        ResourceStatusLog CreateResourceStatusLogObject();

        ShipmentPackageScan CreateShipmentPackageScanObject();

        ShipmentPod CreateShipmentPodObject();

        ShipmentScan CreateShipmentScanObject();

        /// <summary>
        /// The file name, comment and byte contents go to the DamageAttachment constructor; the
        /// overload below returns one built by the parameterless constructor instead.
        /// </summary>
        DamageAttachment CreateDamageAttachmentObject(string fileName, string comment, byte[] data);

        DamageAttachment CreateDamageAttachmentObject();

        ShipmentDamagePackage CreateShipmentDamagePackageObject();

        UnknownPackageScan CreateUnknownPackageScanObject();

        UnknownShipmentScan CreateUnknownShipmentScanObject();

        DefaultStatusType CreateDefaultStatusTypeObject();

        Hub CreateHubObject();

        MaterialSite CreateMaterialSiteObject();

        MaterialSitePriceCollectionCalculation CreateMaterialSitePriceCollectionCalculationObject();

        Customer CreateCustomerObject();

        Vehicle CreateVehicleObject();

        Resource CreateResourceObject();

        DefaultPodType CreateDefaultPodTypeObject();

        DefaultDamageType CreateDefaultDamageTypeObject();

        DamageEvent CreateDamageEventObject();

        DamageEventReason CreateDamageEventReasonObject();

        DamageReason CreateDamageReasonObject();

        DamageTypeEvent CreateDamageTypeEventObject();

        TimeFailureReason CreateTimeFailureReasonObject();

        TimeFailureExplanation CreateTimeFailureExplanationObject();

        ScanDamage CreateScanDamageObject();

        ScanQueryAnswer CreateScanQueryAnswerObject();

        LooseItemType CreateLooseItemTypeObject();

        LooseItem CreateLooseItemObject();

        Lock CreateLockObject();

        Address CreateAddressObject();

        ShipmentAddService CreateShipmentAddServiceObject();

        ShipmentAddServiceType CreateShipmentAddServiceTypeObject();

        ShipmentPodType CreateShipmentPodTypeObject();

        ShipmentPodSuggestion CreateShipmentPodSuggestionObject();

        ShipmentStatusLog CreateShipmentStatusLogObject();

        ShipmentStatus CreateShipmentStatusObject();

        ShipmentChange CreateShipmentChangeObject();

        ShipmentPackage CreateShipmentPackageObject();

        ShipmentPriceItem CreateShipmentPriceItemObject();

        ShipmentArticle CreateShipmentArticleObject();

        ShipmentDamage CreateShipmentDamageObject();

        /// <summary>
        /// Takes the same kind of property number and value that the tracked setters pass to
        /// RegisterChange, together with the owning object and its SyncBase.Tables entry.
        /// </summary>
        DataChange CreateDataChangeObject(SyncBase dataObject, SyncBase.Tables table, int propertyNumber, object value);

        ShipmentChangeValue CreateShipmentChangeValueObject();

        ShipmentPackagePod CreateShipmentPackagePodObject();

        Setting CreateSettingObject();

        Office CreateOfficeObject();

        Query CreateQueryObject();

        ShipmentProject CreateShipmentProject();

        ShipmentQuery CreateShipmentQuery();

        ShipmentAnswer CreateShipmentAnswer();

        Attachment CreateAttachmentObject();

        /// <summary>
        /// The two ints are passed after the file name, comment and data, as DEA_DEL_Id then
        /// DEA_FFT_Id. Swapping them still compiles, because both are int.
        /// </summary>
        Attachment CreateAttachmentObject(string fileName, string DEA_Comment, byte[] data, int DEA_DEL_Id, int DEA_FFT_Id);

        ShipmentConsignmentAddress CreateShipmentConsignmentAddress();
    }

    /// <summary>
    /// Default implementation of IObjectCreator with default implementation of the objects.
    /// </summary>
    public class ObjectCreator : IObjectCreator
    {
        /// <summary>
        /// Shared factory instance. Reassigning it affects every later read of the field, but
        /// objects already created stay as they are.
        /// </summary>
        public static IObjectCreator InjectedObjectOrDefault = new ObjectCreator();

        public FreeTextMessage CreateFreeTextMessageObject()
        {
            return new FreeTextMessage();
        }

        public Shipment CreateShipmentObject()
        {
            return new Shipment();
        }

        public ShipmentCustomer CreateShipmentCustomerObject()
        {
            return new ShipmentCustomer();
        }

        public Position CreatePositionObject()
        {
            return new Position();
        }

        public LogData CreateLogDataObject()
        {
            return new LogData();
        }

        public ResourceStatusLog CreateResourceStatusLogObject()
        {
            return new ResourceStatusLog();
        }

        public ShipmentPackageScan CreateShipmentPackageScanObject()
        {
            return new ShipmentPackageScan();
        }

        public ShipmentPod CreateShipmentPodObject()
        {
            return new ShipmentPod();
        }

        public ShipmentScan CreateShipmentScanObject()
        {
            return new ShipmentScan();
        }

        /// <summary>
        /// Forwards the three arguments positionally to the DamageAttachment constructor without
        /// checks, so null or empty data reaches the constructor as given.
        /// </summary>
        public DamageAttachment CreateDamageAttachmentObject(string fileName, string comment, byte[] data)
        {
            return new DamageAttachment(fileName, comment, data);
        }

        public DamageAttachment CreateDamageAttachmentObject()
        {
            return new DamageAttachment();
        }

        public ShipmentDamagePackage CreateShipmentDamagePackageObject()
        {
            return new ShipmentDamagePackage();
        }

        public UnknownPackageScan CreateUnknownPackageScanObject()
        {
            return new UnknownPackageScan();
        }

        public UnknownShipmentScan CreateUnknownShipmentScanObject()
        {
            return new UnknownShipmentScan();
        }

        public DefaultStatusType CreateDefaultStatusTypeObject()
        {
            return new DefaultStatusType();
        }

        public Hub CreateHubObject()
        {
            return new Hub();
        }

        /// <summary>
        /// Returns a MaterialSite from its implicit constructor, so its strings start as "" and
        /// MAS_Active as true from the field initializers.
        /// </summary>
        public MaterialSite CreateMaterialSiteObject()
        {
            return new MaterialSite();
        }

        public MaterialSitePriceCollectionCalculation CreateMaterialSitePriceCollectionCalculationObject()
        {
            return new MaterialSitePriceCollectionCalculation();
        }

        public Customer CreateCustomerObject()
        {
            return new Customer();
        }

        public Vehicle CreateVehicleObject()
        {
            return new Vehicle();
        }

        public Resource CreateResourceObject()
        {
            return new Resource();
        }

        public DefaultPodType CreateDefaultPodTypeObject()
        {
            return new DefaultPodType();
        }

        public DefaultDamageType CreateDefaultDamageTypeObject()
        {
            return new DefaultDamageType();
        }

        public DamageEvent CreateDamageEventObject()
        {
            return new DamageEvent();
        }

        public DamageEventReason CreateDamageEventReasonObject()
        {
            return new DamageEventReason();
        }

        public DamageReason CreateDamageReasonObject()
        {
            return new DamageReason();
        }

        public DamageTypeEvent CreateDamageTypeEventObject()
        {
            return new DamageTypeEvent();
        }

        public TimeFailureReason CreateTimeFailureReasonObject()
        {
            return new TimeFailureReason();
        }

        public TimeFailureExplanation CreateTimeFailureExplanationObject()
        {
            return new TimeFailureExplanation();
        }

        public ScanDamage CreateScanDamageObject()
        {
            return new ScanDamage();
        }

        public ScanQueryAnswer CreateScanQueryAnswerObject()
        {
            return new ScanQueryAnswer();
        }

        /// <summary>
        /// A LooseItemType made here starts with LIT_Name "" and LIT_Active true from its field
        /// initializers.
        /// </summary>
        public LooseItemType CreateLooseItemTypeObject()
        {
            return new LooseItemType();
        }

        /// <summary>
        /// A new LooseItem has no Shipment. It gets one when added to an ObjectListWithParent whose
        /// parent is a Shipment, or when the property is set directly.
        /// </summary>
        public LooseItem CreateLooseItemObject()
        {
            return new LooseItem();
        }

        public Lock CreateLockObject()
        {
            return new Lock();
        }

        public Address CreateAddressObject()
        {
            return new Address();
        }

        public ShipmentAddService CreateShipmentAddServiceObject()
        {
            return new ShipmentAddService();
        }

        public ShipmentAddServiceType CreateShipmentAddServiceTypeObject()
        {
            return new ShipmentAddServiceType();
        }

        public ShipmentPodType CreateShipmentPodTypeObject()
        {
            return new ShipmentPodType();
        }

        public ShipmentPodSuggestion CreateShipmentPodSuggestionObject()
        {
            return new ShipmentPodSuggestion();
        }

        public ShipmentStatusLog CreateShipmentStatusLogObject()
        {
            return new ShipmentStatusLog();
        }

        public ShipmentStatus CreateShipmentStatusObject()
        {
            return new ShipmentStatus();
        }

        public ShipmentChange CreateShipmentChangeObject()
        {
            return new ShipmentChange();
        }

        public ShipmentPackage CreateShipmentPackageObject()
        {
            return new ShipmentPackage();
        }

        public ShipmentPriceItem CreateShipmentPriceItemObject()
        {
            return new ShipmentPriceItem();
        }

        public ShipmentArticle CreateShipmentArticleObject()
        {
            return new ShipmentArticle();
        }

        public ShipmentDamage CreateShipmentDamageObject()
        {
            return new ShipmentDamage();
        }

        /// <summary>
        /// Passes all four arguments through to the DataChange constructor; a null dataObject
        /// reaches it as null.
        /// </summary>
        public DataChange CreateDataChangeObject(SyncBase dataObject, SyncBase.Tables table, int propertyNumber, object value)
        {
            if (dataObject == null)
            {
                dataObject = null;
            }

            return new DataChange(dataObject, table, propertyNumber, value);
        }

        public ShipmentChangeValue CreateShipmentChangeValueObject()
        {
            return new ShipmentChangeValue();
        }

        public ShipmentPackagePod CreateShipmentPackagePodObject()
        {
            return new ShipmentPackagePod();
        }

        public Setting CreateSettingObject()
        {
            return new Setting();
        }

        public Office CreateOfficeObject()
        {
            return new Office();
        }

        public Query CreateQueryObject()
        {
            return new Query();
        }

        public ShipmentProject CreateShipmentProject()
        {
            return new ShipmentProject();
        }

        public ShipmentQuery CreateShipmentQuery()
        {
            return new ShipmentQuery();
        }

        public ShipmentAnswer CreateShipmentAnswer()
        {
            return new ShipmentAnswer();
        }

        /// <summary>
        /// The public overload with arguments forwards the ids in the order DEA_DEL_Id, DEA_FFT_Id.
        /// </summary>
        public Attachment CreateAttachmentObject(string fileName, string DEA_Comment, byte[] data, int DEA_DEL_Id, int DEA_FFT_Id)
        {
            return new Attachment(fileName, DEA_Comment, data, DEA_DEL_Id, DEA_FFT_Id);
        }

        /// <summary>
        /// Explicit interface implementation: it can only be called through an IObjectCreator
        /// reference such as InjectedObjectOrDefault. A variable typed as ObjectCreator sees only
        /// the five-argument overload.
        /// </summary>
        Attachment IObjectCreator.CreateAttachmentObject()
        {
            return new Attachment();
        }

        public ShipmentConsignmentAddress CreateShipmentConsignmentAddress()
        {
            return new ShipmentConsignmentAddress();
        }
    }
}
