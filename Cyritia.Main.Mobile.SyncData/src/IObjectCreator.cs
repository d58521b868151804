namespace Cyritia.Main.Mobile.SyncData
{
    using Cyritia.Interfaces.Synchronization.SyncData;

    /// <summary>
    /// Interface for creating objects.
    /// </summary>
    public interface IObjectCreator
    {
        /// <summary>
        /// Creates an Address object.
        /// </summary>
        /// <returns>the new Address object.</returns>
        Address CreateAddressObject();

        /// <summary>
        /// Creates an Attachment object.
        /// </summary>
        /// <returns>the new Attachment object.</returns>
        Attachment CreateAttachmentObject(string fileName, string DEA_Comment, byte[] data, int DEA_DEL_Id, int DEA_FFT_Id);

        /// <summary>
        /// Creates an Attachment object.
        /// </summary>
        /// <returns>the new Attachment object.</returns>
        Attachment CreateAttachmentObject();

        /// <summary>
        /// Creates a Customer object.
        /// </summary>
        /// <returns>the new Customer object.</returns>
        Customer CreateCustomerObject();

        /// <summary>
        /// Damage attachment factory; unlike the attachment overload it takes no owning ids.
        /// </summary>
        DamageAttachment CreateDamageAttachmentObject(string fileName, string comment, byte[] data);
        DamageAttachment CreateDamageAttachmentObject();
        DamageEvent CreateDamageEventObject();
        DamageEventReason CreateDamageEventReasonObject();
        DamageReason CreateDamageReasonObject();
        DamageTypeEvent CreateDamageTypeEventObject();

        /// <summary>
        /// Builds a change entry for one property of the given record and table; the property
        /// number comes from that record type's PropertyNumbers.
        /// </summary>
        DataChange CreateDataChangeObject(SyncBase dataObject, SyncBase.Tables table, int propertyNumber, object value);

        DefaultDamageType CreateDefaultDamageTypeObject();

        /// <summary>
        /// Creates a Default pod type object.
        /// </summary>
        /// <returns>the new DefaultPodType object.</returns>
        DefaultPodType CreateDefaultPodTypeObject();

        /// <summary>
        /// Creates a DefaultStatusType object.
        /// </summary>
        /// <returns>the new DefaultStatusType object.</returns>
        DefaultStatusType CreateDefaultStatusTypeObject();

        /// <summary>
        /// Creates a FreeTextMessage object.
        /// </summary>
        /// <returns>the new FreeTextMessage object.</returns>
        FreeTextMessage CreateFreeTextMessageObject();

        /// <summary>
        /// Creates a Hub object.
        /// </summary>
        /// <returns>the new Hub object.</returns>
        Hub CreateHubObject();

        /// <summary>
        /// Creates a Lock object.
        /// </summary>
        /// <returns>the new Lock object.</returns>
        Lock CreateLockObject();

        /// <summary>
        /// Creates a logdata object.
        /// </summary>
        /// <returns>the new logdata object.</returns>
        LogData CreateLogDataObject();

        /// <summary>
        /// Creates a LooseItem object.
        /// </summary>
        /// <returns>the new LooseItem object.</returns>
        LooseItem CreateLooseItemObject();

        /// <summary>
        /// Implementations return a new LooseItemType record.
        /// </summary>
        LooseItemType CreateLooseItemTypeObject();

        MaterialSite CreateMaterialSiteObject();
        /// <summary>
        /// Returns a new price collection calculation record for a material site.
        /// </summary>
        MaterialSitePriceCollectionCalculation CreateMaterialSitePriceCollectionCalculationObject();

        /// <summary>
        /// Creates a Position object.
        /// </summary>
        /// <returns>the new Position object.</returns>
        Position CreatePositionObject();

        /// <summary>
        /// Creates a Resource object.
        /// </summary>
        /// <returns>the new Resource object.</returns>
        Resource CreateResourceObject();

        /// <summary>
        /// Returns a new resource status log record.
        /// </summary>
        ResourceStatusLog CreateResourceStatusLogObject();

        ScanDamage CreateScanDamageObject();
        ScanQueryAnswer CreateScanQueryAnswerObject();

        /// <summary>
        /// Creates a Setting object.
        /// </summary>
        /// <returns>the new Setting object.</returns>
        Setting CreateSettingObject();

        /// <summary>
        /// Creates an Office object.
        /// </summary>
        /// <returns>the new Office object.</returns>
        Office CreateOfficeObject();

        /// <summary>
        /// Returns a new Query record.
        /// </summary>
        Query CreateQueryObject();

        ShipmentAddService CreateShipmentAddServiceObject();
        ShipmentAddServiceType CreateShipmentAddServiceTypeObject();

        /// <summary>
        /// Unlike most members here, these factories have no Object suffix in their names.
        /// </summary>
        ShipmentAnswer CreateShipmentAnswer();

        ShipmentArticle CreateShipmentArticleObject();

        ShipmentChange CreateShipmentChangeObject();
        ShipmentChangeValue CreateShipmentChangeValueObject();

        /// <summary>
        /// Creates a ShipmentCustomer object.
        /// </summary>
        /// <returns>the new ShipmentCustomer object.</returns>
        ShipmentCustomer CreateShipmentCustomerObject();

        ShipmentDamage CreateShipmentDamageObject();
        ShipmentDamagePackage CreateShipmentDamagePackageObject();

        Shipment CreateShipmentObject();

        /// <summary>
        /// Creates a ShipmentPackage object.
        /// </summary>
        /// <returns>the new ShipmentPackage object.</returns>
        ShipmentPackage CreateShipmentPackageObject();

        /// <summary>
        /// Returns a new package proof-of-delivery record.
        /// </summary>
        ShipmentPackagePod CreateShipmentPackagePodObject();

        /// <summary>
        /// Creates an ShipmentPackageScan object.
        /// </summary>
        /// <returns>the new ShipmentPackageScan object.</returns>
        ShipmentPackageScan CreateShipmentPackageScanObject();

        /// <summary>
        /// Returns a new ShipmentPod, such as the one attached through IShipmentPodParent.
        /// </summary>
        ShipmentPod CreateShipmentPodObject();

        ShipmentPodSuggestion CreateShipmentPodSuggestionObject();

        ShipmentPodType CreateShipmentPodTypeObject();

        ShipmentPriceItem CreateShipmentPriceItemObject();

        ShipmentProject CreateShipmentProject();

        ShipmentQuery CreateShipmentQuery();

        /// <summary>
        /// Creates an ShipmentScan object.
        /// </summary>
        /// <returns>the new ShipmentScan object.</returns>
        ShipmentScan CreateShipmentScanObject();

        ShipmentStatusLog CreateShipmentStatusLogObject();
        ShipmentStatus CreateShipmentStatusObject();
        TimeFailureExplanation CreateTimeFailureExplanationObject();
        TimeFailureReason CreateTimeFailureReasonObject();

        /// <summary>
        /// Returns a new scan record for a package the device does not know.
        /// </summary>
        UnknownPackageScan CreateUnknownPackageScanObject();

        /// <summary>
        /// Creates an UnknownShipmentScan object.
        /// </summary>
        /// <returns>the new UnknownShipmentScan object.</returns>
        UnknownShipmentScan CreateUnknownShipmentScanObject();

        /// <summary>
        /// Creates a Vehicle object.
        /// </summary>
        /// <returns>the new Vehicle object.</returns>
        Vehicle CreateVehicleObject();

        /// <summary>
        /// Returns a new consignment address for a shipment.
        /// </summary>
        ShipmentConsignmentAddress CreateShipmentConsignmentAddress();
    }
}
