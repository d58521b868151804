/*
 * Implements the shared IObjectCreator factory so the sync layer can create records without
 * knowing the driver app's own types. Each method returns a fresh instance and keeps no state, so
 * calls can come in any order. An unqualified new expression binds to the DataMobile class of that
 * name where one exists, such as Shipment, Position or Setting. The sync layer therefore receives
 * driver subclasses, and their members, like Shipment.ClearCache, apply to objects it builds.
 * Attachment, DamageAttachment, ShipmentDamagePackage, Query and Office are instead built from the
 * SyncData types by their qualified names.
 */
using Microsoft.Maui.Devices;
using Cyritia.Main.Mobile.Driver.CoreFunctionality;

namespace Cyritia.Main.Mobile.Driver.DataMobile
{
    public class ObjectCreator : Cyritia.Main.Mobile.SyncData.IObjectCreator
    {
        #region IObjectCreator Members

        /// <summary>
        /// The return type is the SyncData base while the instance is the class named here, so
        /// callers see only base members unless they cast.
        /// </summary>
        public SyncData.FreeTextMessage CreateFreeTextMessageObject()
        {
            return new FreeTextMessage();
        }

        public SyncData.Shipment CreateShipmentObject()
        {
            // Creates the DataMobile Shipment, whose derived status, flags and address side stay
            // unset until ClearCache runs on it.
            return new Shipment();
        }

        public SyncData.Position CreatePositionObject()
        {
            // Creates the DataMobile Position, which adds DailyCleanup on top of the shared
            // position record.
            return new Position();
        }

        public SyncData.LogData CreateLogDataObject()
        {
            return new LogData();
        }

        public SyncData.ResourceStatusLog CreateResourceStatusLogObject()
        {
            // Creates the DataMobile ResourceStatusLog subclass, which only declares an empty
            // constructor.
            return new ResourceStatusLog();
        }

        public SyncData.ShipmentPackageScan CreateShipmentPackageScanObject()
        {
            return new ShipmentPackageScan();
        }

        public SyncData.ShipmentPod CreateShipmentPodObject()
        {
            return new ShipmentPod();
        }

        public SyncData.ShipmentScan CreateShipmentScanObject()
        {
            return new ShipmentScan();
        }

        public SyncData.UnknownPackageScan CreateUnknownPackageScanObject()
        {
            return new UnknownPackageScan();
        }

        public SyncData.UnknownShipmentScan CreateUnknownShipmentScanObject()
        {
            return new UnknownShipmentScan();
        }

        public SyncData.DefaultStatusType CreateDefaultStatusTypeObject()
        {
            return new DefaultStatusType();
        }

        public SyncData.Hub CreateHubObject()
        {
            return new Hub();
        }

        public SyncData.Customer CreateCustomerObject()
        {
            return new Customer();
        }

        public SyncData.Vehicle CreateVehicleObject()
        {
            return new Vehicle();
        }

        public SyncData.Resource CreateResourceObject()
        {
            return new Resource();
        }

        public SyncData.DefaultPodType CreateDefaultPodTypeObject()
        {
            return new DefaultPodType();
        }

        public SyncData.DefaultDamageType CreateDefaultDamageTypeObject()
        {
            return new DefaultDamageType();
        }

        public SyncData.LooseItemType CreateLooseItemTypeObject()
        {
            return new LooseItemType();
        }

        public SyncData.Address CreateAddressObject()
        {
            return new Address();
        }

        public SyncData.ShipmentAddService CreateShipmentAddServiceObject()
        {
            return new ShipmentAddService();
        }

        public SyncData.ShipmentAddServiceType CreateShipmentAddServiceTypeObject()
        {
            return new ShipmentAddServiceType();
        }

        public SyncData.ShipmentPodType CreateShipmentPodTypeObject()
        {
            return new ShipmentPodType();
        }

        public SyncData.ShipmentPodSuggestion CreateShipmentPodSuggestionObject()
        {
            return new ShipmentPodSuggestion();
        }

        public SyncData.ShipmentStatusLog CreateShipmentStatusLogObject()
        {
            return new ShipmentStatusLog();
        }

        public SyncData.ShipmentStatus CreateShipmentStatusObject()
        {
            return new ShipmentStatus();
        }

        public SyncData.ShipmentChange CreateShipmentChangeObject()
        {
            // Creates the DataMobile ShipmentChange subclass, which adds no members of its own.
            return new ShipmentChange();
        }

        public SyncData.ShipmentPackage CreateShipmentPackageObject()
        {
            return new ShipmentPackage();
        }

        public SyncData.ShipmentPriceItem CreateShipmentPriceItemObject()
        {
            return new ShipmentPriceItem();
        }

        public SyncData.ShipmentArticle CreateShipmentArticleObject()
        {
            return new ShipmentArticle();
        }

        public SyncData.ShipmentDamage CreateShipmentDamageObject()
        {
            return new ShipmentDamage();
        }

        public SyncData.DataChange CreateDataChangeObject(SyncData.SyncBase dataObject, SyncData.SyncBase.Tables table, int propertyNumber, object value)
        {
            // Passes the record, table, property number and value straight to the DataChange
            // constructor; nothing is checked here, and the as cast keeps a null record null.
            return new DataChange(dataObject as SyncData.SyncBase, table, propertyNumber, value);
        }

        public SyncData.ShipmentChangeValue CreateShipmentChangeValueObject()
        {
            return new ShipmentChangeValue();
        }

        public SyncData.ShipmentPackagePod CreateShipmentPackagePodObject()
        {
            return new ShipmentPackagePod();
        }

        public SyncData.Setting CreateSettingObject()
        {
            // Creates the DataMobile Setting subclass with its empty constructor.
            return new Setting();
        }

        public SyncData.ShipmentProject CreateShipmentProject()
        {
            return new ShipmentProject();
        }

        public SyncData.ShipmentQuery CreateShipmentQuery()
        {
            return new ShipmentQuery();
        }

        public SyncData.ShipmentAnswer CreateShipmentAnswer()
        {
            return new ShipmentAnswer();
        }

        public SyncData.ScanQueryAnswer CreateScanQueryAnswerObject()
        {
            return new ScanQueryAnswer();
        }

        public SyncData.MaterialSite CreateMaterialSiteObject()
        {
            return new MaterialSite();
        }

        public SyncData.MaterialSitePriceCollectionCalculation CreateMaterialSitePriceCollectionCalculationObject()
        {
            return new MaterialSitePriceCollectionCalculation();
        }

        public SyncData.DamageEvent CreateDamageEventObject()
        {
            return new DamageEvent();
        }

        public SyncData.DamageTypeEvent CreateDamageTypeEventObject()
        {
            return new DamageTypeEvent();
        }

        public SyncData.DamageReason CreateDamageReasonObject()
        {
            return new DamageReason();
        }

        public SyncData.DamageEventReason CreateDamageEventReasonObject()
        {
            return new DamageEventReason();
        }

        public SyncData.LooseItem CreateLooseItemObject()
        {
            return new LooseItem();
        }

        public SyncData.TimeFailureReason CreateTimeFailureReasonObject()
        {
            return new TimeFailureReason();
        }

        public SyncData.TimeFailureExplanation CreateTimeFailureExplanationObject()
        {
            return new TimeFailureExplanation();
        }

        public SyncData.ScanDamage CreateScanDamageObject()
        {
            return new ScanDamage();
        }

        public SyncData.Lock CreateLockObject()
        {
            return new Lock();
        }

        public SyncData.ShipmentCustomer CreateShipmentCustomerObject()
        {
            return new ShipmentCustomer();
        }

        /// <summary>
        /// This internal overload can be reached only on ObjectCreator itself; code holding an
        /// IObjectCreator gets the two explicit implementations below instead.
        /// </summary>
        internal SyncData.Attachment CreateAttachmentObject()
        {
            return new Attachment();
        }

        /// <summary>
        /// Explicit interface implementation that builds the SyncData Attachment from the file
        /// name, DEA_Comment, byte array, DEA_DEL_Id and DEA_FFT_Id exactly as given.
        /// </summary>
        SyncData.Attachment SyncData.IObjectCreator.CreateAttachmentObject(string fileName, string DEA_Comment, byte[] data, int DEA_DEL_Id, int DEA_FFT_Id)
        {
            return new SyncData.Attachment(fileName, DEA_Comment, data, DEA_DEL_Id, DEA_FFT_Id);
        }

        /// <summary>
        /// The parameterless interface version names SyncData.Attachment directly, while the
        /// internal overload above uses the unqualified Attachment name, so the two may yield
        /// different classes.
        /// </summary>
        SyncData.Attachment SyncData.IObjectCreator.CreateAttachmentObject()
        {
            return new SyncData.Attachment();
        }

        public SyncData.DamageAttachment CreateDamageAttachmentObject()
        {
            // Both DamageAttachment overloads are public members rather than explicit
            // implementations, and both create the SyncData type directly.
            return new SyncData.DamageAttachment();
        }

        public SyncData.DamageAttachment CreateDamageAttachmentObject(string fileName, string comment, byte[] data)
        {
            // Passes the file name, comment and byte array to the SyncData constructor as given.
            return new SyncData.DamageAttachment(fileName, comment, data);
        }

        public SyncData.ShipmentDamagePackage CreateShipmentDamagePackageObject()
        {
            // ShipmentDamagePackage, Query and Office are likewise created from their SyncData
            // types by qualified name.
            return new SyncData.ShipmentDamagePackage();
        }

        public SyncData.Query CreateQueryObject()
        {
            return new SyncData.Query();
        }

        public SyncData.Office CreateOfficeObject()
        {
            return new SyncData.Office();
        }

        public SyncData.ShipmentConsignmentAddress CreateShipmentConsignmentAddress()
        {
            // Shipment.GetConnectedConsignmentShipments later filters records of this type by
            // their CAR_SHI_Id_Consignment_From and CAR_SHI_Id_Consignment_To ids.
            return new ShipmentConsignmentAddress();
        }

        #endregion
    }
}
