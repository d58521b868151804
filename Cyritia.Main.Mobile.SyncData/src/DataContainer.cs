/*
 * Keeps the device's in-memory copy of the sync tables as keyed ObjectLists, split into a dynamic
 * group (shipments, scans, positions, logs, messages) and a fixed group of reference data (hubs,
 * damage types, vehicles, customers, settings and more). SerializeV2 writes these rows into a
 * BinarySerializer, picking groups by SerializeMethod, and always ends with a trailer of sync
 * times from SerializeV2EndData. Deserializing runs through two overridden hooks:
 * DeserializeV2GetOrCreateChildObject finds or creates each incoming row by key, and
 * DeserializeV2AddChildObject puts new rows into the right list. Scans held in the pending lists
 * are attached once their shipment or package arrives. The file methods wrap serialization for
 * on-disk snapshots, and Clear empties a group and resets that group's previous sync time.
 */
using Cyritia.Main.AdjustedTime;

using System;
using System.Collections.Generic;
using System.Linq;
using Cyritia.Main.Mobile.Server;

namespace Cyritia.Main.Mobile.SyncData
{
    /*
     * IMPORTANT:
     * If you add or remove objects/tables that are sent to and from ACD, 
     * and those objects/tables have a possibility of being sent when NOT
     * connected to an ACD (for instance a phone to phone send)
     * 
     * then you must modify the 'Clear' function to clear the data correctly
     */

    public class DataContainer : SyncBase
    {
        #region Constants

        /// <summary>
        /// The numbers are explicit, so Permission, Order and Name keep 0, 1 and 2 even if the
        /// members are reordered.
        /// </summary>
        public enum PropertySettingType { Permission = 0, Order = 1, Name = 2 };

        #endregion Constants

        #region Member Variables

        /// <summary>
        /// Null means no earlier sync for that group. The instance SerializeV2 overloads read these
        /// times, DeserializeV2 writes them when updatePreviousSyncTimes is true, and Clear resets
        /// each one together with its data group.
        /// </summary>
        protected DateTime? _previousDynamicSyncTime;
        protected DateTime? _previousFixedSyncTime;
        /// <summary>
        /// Each list is keyed, so DeserializeV2GetOrCreateChildObject can look up an incoming row
        /// by tableData.Key and return the instance already held.
        /// </summary>
        protected ObjectList<Shipment> _shipments;
        protected ObjectList<FreeTextMessage> _freeTextMessages;
        protected ObjectList<Position> _positions;
        protected ObjectList<LogData> _logData;
        protected ObjectList<ResourceStatusLog> _resourceStatusLog;
        protected ObjectList<UnknownPackageScan> _unknownPackageScans;
        protected ObjectList<UnknownShipmentScan> _unknownShipmentScans;
        protected ObjectList<ShipmentScan> _shipmentScans;
        protected ObjectList<ShipmentPackageScan> _shipmentPackageScans;
        protected ObjectList<ShipmentPod> _scanPods;
        protected ObjectList<TimeFailureExplanation> _timeFailureExplanations;
        protected ObjectList<ScanDamage> _scanDamages;
        protected ObjectList<ScanQueryAnswer> _scanQueryAnswers;
        protected ObjectList<ShipmentChange> _shipmentChanges;
        protected ObjectList<ShipmentCustomer> _shipmentCustomers;
        /// <summary>
        /// Read only by GetCustomerImageWithId; none of the serialize, deserialize, change-tracking
        /// or Clear paths in this class touch this list.
        /// </summary>
        protected ObjectList<Image> _customerImages;
        /// <summary>
        /// From here to _timeFailureReasons, apart from _addServiceTypes, these lists form the
        /// fixed group. SerializeV2 writes them only for FromServer, File and FileDiff, passing
        /// includeAllFixed, and Clear(fixedData) empties them.
        /// </summary>
        protected ObjectList<DefaultStatusType> _defaultStatusTypeList;
        protected ObjectList<Hub> _hubs;
        protected ObjectList<MaterialSite> _materialSites;
        protected ObjectList<MaterialSitePriceCollectionCalculation> _materialSitePriceCollectionCalculations;
        protected ObjectList<DefaultPodType> _defaultPodTypes;
        protected ObjectList<DefaultDamageType> _defaultDamageTypes;
        protected ObjectList<DamageEvent> _damageEvents;
        protected ObjectList<DamageReason> _damageReasons;
        protected ObjectList<DamageTypeEvent> _damageTypeEvents;
        protected ObjectList<DamageEventReason> _damageEventReasons;
        protected ObjectList<Vehicle> _vehicles;
        protected ObjectList<Resource> _resources;
        protected ObjectList<Customer> _customers;
        protected ObjectList<ShipmentAddServiceType> _addServiceTypes;
        protected ObjectList<Query> _queries;
        protected ObjectList<Setting> _settings;
        protected ObjectList<Office> _offices;
        protected ObjectList<LooseItemType> _looseItemTypes;
        protected ObjectList<TimeFailureReason> _timeFailureReasons;
        /// <summary>
        /// Created lazily by the LatestResourceStatusLog getter, and replaced when
        /// DeserializeV2AddChildObject adds a new outgoing ResourceStatusLog.
        /// </summary>
        protected ResourceStatusLog _latestResourceStatusLog;
        /// <summary>
        /// Nothing in this class adds to these lists. ConnectPendingShipmentScans drains them,
        /// moving each scan whose external id matches an arriving shipment.
        /// </summary>
        public List<ShipmentScan> PendingShipmentScans = new List<ShipmentScan>();
        /// <summary>
        /// Drained by ConnectPendingPackageScans, which matches a scan to a package by external id.
        /// </summary>
        public List<ShipmentPackageScan> PendingPackageScans = new List<ShipmentPackageScan>();

        #endregion Member Variables

        #region Constructor

        /// <summary>
        /// Creates the lists empty, so the properties, Clear and the serialization loops start on
        /// lists with no rows. LatestPosition, the latest status log and both previous sync times
        /// start null.
        /// </summary>
        public DataContainer()
        {
            _shipments = new ObjectList<Shipment>();
            _shipmentCustomers = new ObjectList<ShipmentCustomer>();
            _freeTextMessages = new ObjectList<FreeTextMessage>();
            _shipmentChanges = new ObjectList<ShipmentChange>();
            _timeFailureExplanations = new ObjectList<TimeFailureExplanation>();
            _positions = new ObjectList<Position>();
            _logData = new ObjectList<LogData>();
            _resourceStatusLog = new ObjectList<ResourceStatusLog>();
            _unknownPackageScans = new ObjectList<UnknownPackageScan>();
            _unknownShipmentScans = new ObjectList<UnknownShipmentScan>();
            _shipmentScans = new ObjectList<ShipmentScan>();
            _shipmentPackageScans = new ObjectList<ShipmentPackageScan>();
            _scanPods = new ObjectList<ShipmentPod>();
            _scanDamages = new ObjectList<ScanDamage>();
            _scanQueryAnswers = new ObjectList<ScanQueryAnswer>();
            _customerImages = new ObjectList<Image>();
            _defaultStatusTypeList = new ObjectList<DefaultStatusType>();
            _hubs = new ObjectList<Hub>();
            _materialSites = new ObjectList<MaterialSite>();
            _materialSitePriceCollectionCalculations = new ObjectList<MaterialSitePriceCollectionCalculation>();
            _defaultPodTypes = new ObjectList<DefaultPodType>();
            _defaultDamageTypes = new ObjectList<DefaultDamageType>();
            _damageEvents = new ObjectList<DamageEvent>();
            _damageReasons = new ObjectList<DamageReason>();
            _damageTypeEvents = new ObjectList<DamageTypeEvent>();
            _damageEventReasons = new ObjectList<DamageEventReason>();
            _vehicles = new ObjectList<Vehicle>();
            _resources = new ObjectList<Resource>();
            _customers = new ObjectList<Customer>();
            _settings = new ObjectList<Setting>();
            _queries = new ObjectList<Query>();
            _offices = new ObjectList<Office>();
            _looseItemTypes = new ObjectList<LooseItemType>();
            _timeFailureReasons = new ObjectList<TimeFailureReason>();
            _timeFailureExplanations = new ObjectList<TimeFailureExplanation>();
        }

        #endregion Constructor

        #region Properties

        // Required
        /// <summary>Returns base Table name from SyncBase</summary>
        public override Tables Table { get { return Tables.None; } }

        /// <summary>
        /// Never returns null. On the first read with nothing set, it builds a placeholder log with
        /// status None and stores it, so later reads return that same instance until the setter
        /// replaces it.
        /// </summary>
        public ResourceStatusLog LatestResourceStatusLog
        {
            get
            {
                if( _latestResourceStatusLog == null )
                {
                    _latestResourceStatusLog = new ResourceStatusLog();
                    // The namespace-qualified name is needed here because, inside this class, the
                    // simple name ResourceStatusLog binds to the list property in an expression,
                    // not to the type.
                    _latestResourceStatusLog.RSL_RST_Id = Cyritia.Main.Mobile.SyncData.ResourceStatusLog.RST_ResourceStatusType.None;
                }

                return _latestResourceStatusLog;
            }
            set
            {
                _latestResourceStatusLog = value;
                // Only the setter raises the notification; creating the placeholder in the getter
                // does not.
                OnPropertyChanged( "LatestResourceStatusLog" );
            }
        }

        /// <summary>
        /// Plain accessors with no change notification. DeserializeV2 and Clear write the backing
        /// fields directly, so they do not pass through here either.
        /// </summary>
        public DateTime? PreviousDynamicSyncTime
        {
            get { return _previousDynamicSyncTime; }
            set { _previousDynamicSyncTime = value; }
        }

        public DateTime? PreviousFixedSyncTime
        {
            get { return _previousFixedSyncTime; }
            set { _previousFixedSyncTime = value; }
        }

        /// <summary>
        /// These getter-only properties hand out the live lists, so callers that add or remove rows
        /// change this container's contents directly.
        /// </summary>
        public ObjectList<Shipment> Shipments { get { return _shipments; } }

        public ObjectList<FreeTextMessage> FreeTextMessages { get { return _freeTextMessages; } }

        public ObjectList<ShipmentChange> ShipmentChanges { get { return _shipmentChanges; } }

        public ObjectList<ShipmentCustomer> ShipmentCustomers { get { return _shipmentCustomers; } }

        public ObjectList<TimeFailureExplanation> TimeFailureExplanations { get { return _timeFailureExplanations; } }

        public ObjectList<ScanDamage> ScanDamages { get { return _scanDamages; } }

        public ObjectList<ScanQueryAnswer> ScanQueryAnswers { get { return _scanQueryAnswers; } }
        
        /// <summary>
        /// Kept apart from the Positions list: adding to, removing from or clearing Positions never
        /// changes this value.
        /// </summary>
        public Position LatestPosition { get; set; } 
        public ObjectList<Position> Positions { get { return _positions; } }

        public ObjectList<LogData> LogData { get { return _logData; } }

        /// <summary>
        /// This property shares its name with the ResourceStatusLog type, which is why type
        /// references in expressions elsewhere in the class must be qualified.
        /// </summary>
        public ObjectList<ResourceStatusLog> ResourceStatusLog { get { return _resourceStatusLog; } }

        public ObjectList<UnknownPackageScan> UnknownPackageScans { get { return _unknownPackageScans; } }

        public ObjectList<UnknownShipmentScan> UnknownShipmentScans { get { return _unknownShipmentScans; } }

        public ObjectList<ShipmentScan> ShipmentScans { get { return _shipmentScans; } }
        public ObjectList<ShipmentPackageScan> ShipmentPackageScans { get { return _shipmentPackageScans; } }

        public ObjectList<ShipmentPod> ScanPods { get { return _scanPods; } }

        public ObjectList<Image> CustomerImages { get { return _customerImages; } }

        public ObjectList<DefaultStatusType> DefaultStatusTypes { get { return _defaultStatusTypeList; } }

        public ObjectList<Hub> Hubs { get { return _hubs; } }

        public ObjectList<MaterialSite> MaterialSites { get { return _materialSites; } }

        public ObjectList<MaterialSitePriceCollectionCalculation> MaterialSitePriceCollectionCalculations { get { return _materialSitePriceCollectionCalculations; } }

        public ObjectList<DefaultPodType> DefaultPodTypes { get { return _defaultPodTypes; } }

        public ObjectList<DefaultDamageType> DefaultDamageTypes { get { return _defaultDamageTypes; } }

        public ObjectList<DamageEvent> DamageEvents { get { return _damageEvents; } }

        public ObjectList<DamageReason> DamageReasons { get { return _damageReasons; } }

        public ObjectList<DamageTypeEvent> DamageTypeEvents { get { return _damageTypeEvents; } }

        public ObjectList<DamageEventReason> DamageEventReasons { get { return _damageEventReasons; } }

        public ObjectList<LooseItemType> LooseItemTypes { get { return _looseItemTypes; } }

        public ObjectList<TimeFailureReason> TimeFailureReasons { get { return _timeFailureReasons; } }
        
        public ObjectList<Customer> Customers { get { return _customers; } }

        public ObjectList<Vehicle> Vehicles { get { return _vehicles; } }

        public ObjectList<Resource> Resources { get { return _resources; } }

        public ObjectList<Setting> Settings { get { return _settings; } }
        
        public ObjectList<Office> Offices { get { return _offices; } }

        public ObjectList<Query> Queries { get { return _queries; } }

        #endregion Properties

        #region Serialization

        /// <summary>
        /// Builds a payload with no table rows, only the trailer written by SerializeV2EndData from
        /// the given times and device. It produces the same output as SerializeV2TimesOnly for the
        /// same arguments. Unlike the instance overloads further down, the caller supplies the
        /// times.
        /// </summary>
        public static BinarySerializer SerializeV2DontSendData( DateTime? dynamicSyncTime, DateTime? fixedSyncTime, DeviceInformation os )
        {
            BinarySerializer serializer = new BinarySerializer();
            SerializeV2EndData( serializer, dynamicSyncTime, fixedSyncTime, os );
            return serializer;
        }

        /// <summary>
        /// Times-only payload: a fresh serializer that holds just the sync-time trailer. The
        /// instance overloads below delegate here with the stored previous times.
        /// </summary>
        public static BinarySerializer SerializeV2TimesOnly(DateTime? dynamicSyncTime, DateTime? fixedSyncTime, DeviceInformation os)
        {
            BinarySerializer serializer = new BinarySerializer();
            SerializeV2EndData(serializer, dynamicSyncTime, fixedSyncTime, os);
            return serializer;
        }

        /// <summary>
        /// Writes rows in a fixed order: shipments, shipment customers, free-text messages and
        /// shipment changes, then positions and log data (not for FileDiff), then status logs,
        /// unknown scans, package scans, shipment scans, pods, time-failure explanations, scan
        /// damages and query answers. For FromServer, File and FileDiff only, it then writes the
        /// reference tables, and last the sync-time trailer. Dynamic rows receive includeAllDynamic
        /// and reference rows receive includeAllFixed.
        /// </summary>
        public BinarySerializer SerializeV2(bool includeAllDynamic, bool includeAllFixed, SerializeMethod method, DateTime? dynamicSyncTime, DateTime ? fixedSyncTime, DeviceInformation os)
        {
            DebugInfo.WriteLine(DebugInfo.Sources.DataContainer, "Entering DataContainer.SerializeV2");
            DebugInfo.WriteLine(DebugInfo.Sources.DataContainer, "Include dynamic: " + includeAllDynamic.ToString() + ", include fixed: " + includeAllFixed.ToString() + ", method: " + method.ToString());

            BinarySerializer serializer = new BinarySerializer();

            // The dynamic lists are copied into locals before the loops run, so each loop walks a
            // snapshot taken at this point. The reference lists further down are iterated
            // directly.
            List<Shipment> shipments = new List<Shipment>();
            List<ShipmentCustomer> shipmentCustomers = new List<ShipmentCustomer>();
            List<FreeTextMessage> freeTextMessages = new List<FreeTextMessage>();
            List<ShipmentChange> shipmentChanges = new List<ShipmentChange>();
            List<TimeFailureExplanation> timeFailureExplanations = new List<TimeFailureExplanation>();
            List<ScanDamage> scanDamages = new List<ScanDamage>();
            List<ScanQueryAnswer> scanQueryAnswers = new List<ScanQueryAnswer>();
            List<Position> positions = new List<Position>();
            List<LogData> logData = new List<LogData>();
            List<ResourceStatusLog> resourceStatusLog = new List<ResourceStatusLog>();
            List<UnknownPackageScan> unknownPackageScans = new List<UnknownPackageScan>();
            List<UnknownShipmentScan> unknownShipmentScans = new List<UnknownShipmentScan>();
            List<ShipmentScan> shipmentScan = new List<ShipmentScan>();
            List<ShipmentPackageScan> shipmentPackageScans = new List<ShipmentPackageScan>();
            List<ShipmentPod> scanPods = new List<ShipmentPod>();

            shipments.AddRange(_shipments);
            shipmentCustomers.AddRange(_shipmentCustomers);
            freeTextMessages.AddRange(_freeTextMessages);
            shipmentChanges.AddRange(_shipmentChanges);
            timeFailureExplanations.AddRange(_timeFailureExplanations);
            scanDamages.AddRange(_scanDamages);
            scanQueryAnswers.AddRange(_scanQueryAnswers);
            positions.AddRange(_positions);
            logData.AddRange(_logData);
            resourceStatusLog.AddRange(_resourceStatusLog);
            unknownPackageScans.AddRange(_unknownPackageScans);
            unknownShipmentScans.AddRange(_unknownShipmentScans);
            shipmentScan.AddRange(_shipmentScans);
            shipmentPackageScans.AddRange(_shipmentPackageScans);
            scanPods.AddRange(_scanPods);

            foreach (Shipment shipment in shipments)
            {
                // Only the shipment loop checks for null entries; each of the other loops calls
                // SerializeV2 on every element of its snapshot.
                if (shipment != null)
                {
                    // Shipment takes both include flags, with method after them, while every other
                    // row type takes method first and then a single flag.
                    shipment.SerializeV2(serializer, includeAllDynamic, includeAllFixed, method, os);
                }
            }

            foreach (ShipmentCustomer shipmentCustomer in shipmentCustomers)
            {
                // Shipment customers go out right after shipments. Changing the order of these
                // loops changes the layout of the output stream.
                shipmentCustomer.SerializeV2(serializer, method, includeAllDynamic, os);
            }

            foreach (FreeTextMessage ftm in freeTextMessages)
            {
                ftm.SerializeV2(serializer, method, includeAllDynamic, os);
            }

            foreach (ShipmentChange shc in shipmentChanges)
            {
                shc.SerializeV2(serializer, method, includeAllDynamic, os);
            }

            // FileDiff output leaves out positions and log data, so a diff file never carries
            // them. File, FromServer and every other method write both lists.
            if ((method != SerializeMethod.FileDiff))
            {
                foreach (Position pos in positions)
                {
                    pos.SerializeV2(serializer, method, includeAllDynamic, os);
                }

                foreach (LogData ldata in logData)
                {
                    ldata.SerializeV2(serializer, method, includeAllDynamic, os);
                }
            }

            // Status logs are written for every method, FileDiff included.
            foreach (ResourceStatusLog rsl in resourceStatusLog)
            {
                rsl.SerializeV2(serializer, method, includeAllDynamic, os);
            }

            foreach (UnknownPackageScan ups in unknownPackageScans)
            {
                ups.SerializeV2(serializer, method, includeAllDynamic, os);
            }

            foreach (UnknownShipmentScan uss in unknownShipmentScans)
            {
                uss.SerializeV2(serializer, method, includeAllDynamic, os);
            }

            // Package scans go out ahead of shipment scans, the reverse of the field and list-copy
            // order above.
            foreach (ShipmentPackageScan sps in shipmentPackageScans)
            {
                sps.SerializeV2(serializer, method, includeAllDynamic, os);
            }

            foreach (ShipmentScan sss in shipmentScan)
            {
                sss.SerializeV2(serializer, method, includeAllDynamic, os);
            }

            foreach (ShipmentPod spo in scanPods)
            {
                spo.SerializeV2(serializer, method, includeAllDynamic, os);
            }

            // Time-failure explanations, scan damages and query answers come last among the
            // dynamic rows, after the pods.
            foreach (TimeFailureExplanation tfe in timeFailureExplanations)
            {
                 tfe.SerializeV2(serializer, method, includeAllDynamic, os);
            }

            foreach (ScanDamage scd in scanDamages)
            {
                scd.SerializeV2(serializer, method, includeAllDynamic, os);
            }

            foreach (ScanQueryAnswer sqa in scanQueryAnswers)
            {
                sqa.SerializeV2(serializer, method, includeAllDynamic, os);
            }
            //if we're restoring an old handheld version onto a new one, we will have to add the following objects into the db manually after the first merge, since they don't come from ACD.
            //This is because a new handheld version needs an empty database with recreated tables for this call to work, then an additional update copying over these missing values
            //because the Deserialize call fails on the missing id fields otherwise. Additionally, this kind of restore can't be run on the servers because the later portion of this copy
            //must be done on an already restored database. I also do not recommend replacing your current database with a restore of settings if you are on an updated offline phone.
            //As far as the data involved there, it will cause an ops lock potentially or just generally a mess because customer ids, office ids, and resource ids will be all wrong.
            if ((method == SerializeMethod.FromServer) || (method == SerializeMethod.File) || (method == SerializeMethod.FileDiff))
            {

                // Reference tables are written only for the three methods in the condition above;
                // any other SerializeMethod gives a stream with no reference rows. These loops
                // read the live lists rather than snapshots.
                foreach (DefaultStatusType defaultStatus in _defaultStatusTypeList)
                {
                    defaultStatus.SerializeV2(serializer, method, includeAllFixed, os);
                }

                foreach (Hub hub in _hubs)
                {
                    hub.SerializeV2(serializer, method, includeAllFixed, os);
                }

                foreach (MaterialSite materialSite in _materialSites)
                {
                    materialSite.SerializeV2(serializer, method, includeAllFixed, os);
                }

                foreach (var materialSitePriceCollectionCalculation in _materialSitePriceCollectionCalculations)
                {
                    materialSitePriceCollectionCalculation.SerializeV2(serializer, method, includeAllFixed, os);
                }

                foreach (DefaultPodType defaultPodType in _defaultPodTypes)
                {
                    defaultPodType.SerializeV2(serializer, method, includeAllFixed, os);
                }

                foreach (DefaultDamageType defaultDamageType in _defaultDamageTypes)
                {
                    defaultDamageType.SerializeV2(serializer, method, includeAllFixed, os);
                }

                foreach (DamageEvent damageEvent in _damageEvents)
                {
                    damageEvent.SerializeV2(serializer, method, includeAllFixed, os);
                }

                foreach (DamageReason damageReason in _damageReasons)
                {
                    damageReason.SerializeV2(serializer, method, includeAllFixed, os);
                }

                foreach (DamageTypeEvent damageTypeEvent in _damageTypeEvents)
                {
                    damageTypeEvent.SerializeV2(serializer, method, includeAllFixed, os);
                }

                foreach (DamageEventReason damageEventReason in _damageEventReasons)
                {
                    damageEventReason.SerializeV2(serializer, method, includeAllFixed, os);
                }

                foreach (LooseItemType looseItemType in _looseItemTypes)
                {
                    looseItemType.SerializeV2(serializer, method, includeAllFixed, os);
                }

                foreach (TimeFailureReason timeFailureReason in _timeFailureReasons)
                {
                    timeFailureReason.SerializeV2(serializer, method, includeAllFixed, os);
                }

                foreach (Vehicle vehicle in _vehicles)
                {
                    vehicle.SerializeV2(serializer, method, includeAllFixed, os);
                }

                foreach (Resource resource in _resources)
                {
                    resource.SerializeV2(serializer, method, includeAllFixed, os);
                }

                // Customers, queries, offices and settings close the reference block, in that
                // order.
                foreach (Customer cust in _customers)
                {   
                        cust.SerializeV2(serializer, method, includeAllFixed, os);
                }

                foreach (Query query in _queries)
                {
                    query.SerializeV2(serializer, method, includeAllFixed, os);
                }

                foreach (Office office in _offices)
                {
                    office.SerializeV2(serializer, method, includeAllFixed, os);
                }
                /* Settings are not serialized for early 1.0 app builds, since those would set the query switches off
                * on next sync and break the offline switch function. */
                if (!(os.Os == DeviceOperatingSystem.Android && os.Major == 1 && os.Minor == 0 && os.Build < 31 ) && !(os.Os == DeviceOperatingSystem.iOS && os.Major == 1 && os.Minor == 0 && os.Build < 1 ))
                    foreach (Setting o in _settings)
                {
                    // The unbraced if controls the whole foreach, so a device that is Android 1.0
                    // with build below 31, or iOS 1.0 with build 0, gets no setting rows at all.
                    // For example, Android 1.0.30 gets none, while Android 1.0.31 and Android
                    // 1.1.0 get them all.
                    o.SerializeV2(serializer, method, includeAllFixed, os);
                }
            }


            // The trailer comes after every row; it is also the only content of the times-only
            // payloads.
            SerializeV2EndData(serializer, dynamicSyncTime, fixedSyncTime, os);
            return serializer;
        }

        #region Deserialization

       
        /// <summary>
        /// Ignores any property value addressed to the container itself; the container takes in
        /// only child rows, through the two hooks below.
        /// </summary>
        protected override void DeserializeV2(int propertyNumber, Object data, DeviceInformation os )
        {
        }

        /// <summary>
        /// Decides what happens to a deserialized row. A shipment gets its own checks and otherwise
        /// returns true. For any other type, a row already held returns true; a new row is appended
        /// to the list for its type, marked Exists, and the method returns false. Types matching no
        /// branch also return false.
        /// </summary>
        protected override bool DeserializeV2AddChildObject(TableData tableData, SyncBase syncObject, SerializeMethod method, List<SyncBase> changes )
        {
            if( syncObject is Shipment )
            {
                Shipment shipment = syncObject as Shipment;
                if( method == SerializeMethod.FromServer )
                {
                    // From the server, a shipment with no status entries, or with an SHI_DEL_Id
                    // that is null, blank or "0", is refused with false before pending scans are
                    // attached and before it is added. For example, SHI_DEL_Id "0" with two status
                    // entries is still refused.
                    if( shipment.ShipmentStatus.Count == 0 || string.IsNullOrWhiteSpace( shipment.SHI_DEL_Id ) || shipment.SHI_DEL_Id == "0" )
                    {
                        return false;
                    }
                }

                if( method == SerializeMethod.FromServer )
                {
                    // Pending shipment scans are attached only for server data; a file load does
                    // not attach them.
                    ConnectPendingShipmentScans( shipment );
                }

                // A shipment found by the lookup is already the instance in _shipments, so only a
                // new one is added. Exists is then set so tableData matches the list.
                if( !tableData.Exists )
                {
                    _shipments.Add( shipment );
                    tableData.Exists = true;
                }

                // The package data arrives before the shipment data, so we can connect them here
                foreach( SyncBase syncPackage in changes )
                {
                    // Every ShipmentPackage in this batch's changes is offered, not only the
                    // packages of this shipment; matching is by external id alone.
                    ShipmentPackage package = syncPackage as ShipmentPackage;

                    if( package != null )
                    {
                        ConnectPendingPackageScans( package );
                    }
                }

                // Shipments return true whether they were just added or already held.
                return true;
            }

            // The remaining objects are always sent in their entirety if they have been changed, so there is no point in changing them
            // This can't change, because clients cannot send anything back on a file move
            if( tableData.Exists )
            {
                // A row found by DeserializeV2GetOrCreateChildObject is the list's own instance,
                // so nothing is appended. For example, a Hub held under the same key returns true
                // here and _hubs keeps its size.
                return true;
            }

            // Each type test below is a separate if, not else-if. A row matches its own type's
            // branch, is appended there, and the method still ends with false.
            if( syncObject is FreeTextMessage )
            {
                _freeTextMessages.Add( syncObject as FreeTextMessage );
                tableData.Exists = true;
            }

            if( syncObject is ShipmentCustomer )
            {
                _shipmentCustomers.Add( syncObject as ShipmentCustomer );
                tableData.Exists = true;
            }

            if( syncObject is ShipmentChange )
            {
                _shipmentChanges.Add( syncObject as ShipmentChange );
                tableData.Exists = true;
            }

            if( syncObject is TimeFailureExplanation )
            {
                _timeFailureExplanations.Add( syncObject as TimeFailureExplanation );
                tableData.Exists = true;
            }

            if( syncObject is ScanDamage )
            {
                _scanDamages.Add( syncObject as ScanDamage );
                tableData.Exists = true;
            }

            if( syncObject is ScanQueryAnswer )
            {
                _scanQueryAnswers.Add( syncObject as ScanQueryAnswer );
                tableData.Exists = true;
            }

            if( syncObject is Position )
            {
                _positions.Add( syncObject as Position );
                tableData.Exists = true;
            }

            if( syncObject is LogData )
            {
                _logData.Add( syncObject as LogData );
                tableData.Exists = true;
            }

            if( syncObject is ResourceStatusLog )
            {
                _resourceStatusLog.Add( syncObject as ResourceStatusLog );
                tableData.Exists = true;
                // A new status log becomes LatestResourceStatusLog only when RSL_Outgoing is set,
                // and the setter raises the change notification. A log that already existed has
                // returned at the Exists check above and never reaches this line.
                if( ( syncObject as ResourceStatusLog ).RSL_Outgoing )
                    LatestResourceStatusLog = (syncObject as ResourceStatusLog);
            }

            if( syncObject is UnknownPackageScan )
            {
                _unknownPackageScans.Add( syncObject as UnknownPackageScan );
                tableData.Exists = true;
            }

            if( syncObject is UnknownShipmentScan )
            {
                _unknownShipmentScans.Add( syncObject as UnknownShipmentScan );
                tableData.Exists = true;
            }

            if( syncObject is ShipmentScan )
            {
                _shipmentScans.Add( syncObject as ShipmentScan );
                tableData.Exists = true;
            }

            if( syncObject is ShipmentPackageScan )
            {
                _shipmentPackageScans.Add( syncObject as ShipmentPackageScan );
                tableData.Exists = true;
            }

            if( syncObject is ShipmentPod )
            {
                _scanPods.Add( syncObject as ShipmentPod );
                tableData.Exists = true;
            }


            if( syncObject is DefaultStatusType )
            {
                _defaultStatusTypeList.Add( syncObject as DefaultStatusType );
                tableData.Exists = true;
            }

            if( syncObject is Hub )
            {
                _hubs.Add( syncObject as Hub );
                tableData.Exists = true;
            }

            if( syncObject is MaterialSite )
            {
                _materialSites.Add( syncObject as MaterialSite );
                tableData.Exists = true;
            }
            
            if ( syncObject is MaterialSitePriceCollectionCalculation )
            {
                _materialSitePriceCollectionCalculations.Add( syncObject as MaterialSitePriceCollectionCalculation );
                tableData.Exists = true;
            }

            if( syncObject is DefaultPodType )
            {
                _defaultPodTypes.Add( syncObject as DefaultPodType );
                tableData.Exists = true;
            }

            if( syncObject is DefaultDamageType )
            {
                _defaultDamageTypes.Add( syncObject as DefaultDamageType );
                tableData.Exists = true;
            }

            if( syncObject is DamageEvent )
            {
                _damageEvents.Add( syncObject as DamageEvent );
                tableData.Exists = true;
            }

            if( syncObject is DamageReason )
            {
                _damageReasons.Add( syncObject as DamageReason );
                tableData.Exists = true;
            }

            if( syncObject is DamageTypeEvent )
            {
                _damageTypeEvents.Add( syncObject as DamageTypeEvent );
                tableData.Exists = true;
            }

            if( syncObject is DamageEventReason )
            {
                _damageEventReasons.Add( syncObject as DamageEventReason );
                tableData.Exists = true;
            }

            if( syncObject is LooseItemType )
            {
                _looseItemTypes.Add( syncObject as LooseItemType );
                tableData.Exists = true;
            }

            if( syncObject is TimeFailureReason )
            {
                _timeFailureReasons.Add( syncObject as TimeFailureReason );
                tableData.Exists = true;
            }

            if( syncObject is Vehicle )
            {
                _vehicles.Add( syncObject as Vehicle );
                tableData.Exists = true;
            }

            if( syncObject is Resource )
            {
                _resources.Add( syncObject as Resource );
                tableData.Exists = true;
            }

            if( syncObject is Customer )
            {
                _customers.Add( syncObject as Customer );
                tableData.Exists = true;
            }

            if( syncObject is Setting )
            {
                _settings.Add( syncObject as Setting );
                tableData.Exists = true;
            }

            if( syncObject is Office )
            {
                _offices.Add( syncObject as Office );
                tableData.Exists = true;
            }

            if( syncObject is Query )
            {
                _queries.Add( syncObject as Query );
                tableData.Exists = true;
            }

            // New rows that are not shipments, and rows of types not listed above, all end here.
            return false;
        }

        /// <summary>
        /// For the row's table, returns the held object under tableData.Key with Exists set to
        /// true. Otherwise it returns a fresh object from ObjectCreator.InjectedObjectOrDefault,
        /// with its identity set from the key and Exists set to false. The fresh object is not
        /// added to any list here; DeserializeV2AddChildObject does that. Tables not handled below
        /// give null.
        /// </summary>
        protected override SyncBase DeserializeV2GetOrCreateChildObject(TableData tableData, int ACD_OFF_Id, int ACD_Id)
        {
            switch ( tableData.Table )
            {
                case Tables.Shipment:
                    if (_shipments.Contains(tableData.Key))
                    {
                        tableData.Exists = true;
                        Shipment shipment = (Shipment)_shipments[tableData.Key];
                        // A held shipment whose SHI_Id is 0 has its ShipmentPackage collection
                        // emptied before it is returned, so packages from this stream are not
                        // mixed with the ones it held. A shipment with any other SHI_Id keeps its
                        // packages.
                        if (shipment.SHI_Id == 0)
                        {
                            shipment.ShipmentPackage.Clear();
                        }
                        return shipment;
                    }
                    // Exists must be reset on the miss path, because the same tableData flag
                    // decides in DeserializeV2AddChildObject whether the new shipment is appended.
                    tableData.Exists = false;
                    Shipment newShipment = ObjectCreator.InjectedObjectOrDefault.CreateShipmentObject();
                    // Only shipments created from incoming data get this flag set; a held shipment
                    // returned above keeps whatever value it already had.
                    newShipment.NewIncomingShipment = true;
                    newShipment.SetIdentityFromKey(tableData.Key);
                    // Office and account ids come from the caller's ACD_OFF_Id and ACD_Id;
                    // LoadFromFile passes 0 for both.
                    newShipment.SHI_ACD_OFF_Id = ACD_OFF_Id;
                    newShipment.SHI_ACD_Id = ACD_Id;
                    return newShipment;

                case Tables.FreeTextMessage:
                    if (_freeTextMessages.Contains(tableData.Key))
                    {
                        tableData.Exists = true;
                        return (FreeTextMessage)_freeTextMessages[tableData.Key];
                    }
                    tableData.Exists = false;
                    FreeTextMessage newFreeTextMessage = ObjectCreator.InjectedObjectOrDefault.CreateFreeTextMessageObject();
                    newFreeTextMessage.SetIdentityFromKey(tableData.Key);
                    newFreeTextMessage.FTM_ACD_OFF_Id = ACD_OFF_Id;
                    newFreeTextMessage.FTM_ACD_Id = ACD_Id;
                    return newFreeTextMessage;

                case Tables.ShipmentCustomer:
                    if (_shipmentCustomers.Contains(tableData.Key))
                    {
                        tableData.Exists = true;
                        return (ShipmentCustomer)_shipmentCustomers[tableData.Key];
                    }
                    tableData.Exists = false;
                    ShipmentCustomer newShipmentCustomer = ObjectCreator.InjectedObjectOrDefault.CreateShipmentCustomerObject();
                    newShipmentCustomer.SetIdentityFromKey(tableData.Key);
                    newShipmentCustomer.CUS_ACD_OFF_Id = ACD_OFF_Id;
                    newShipmentCustomer.CUS_ACD_Id = ACD_Id;
                    return newShipmentCustomer;
                    
                case Tables.ShipmentChange:
                    if (_shipmentChanges.Contains(tableData.Key))
                    {
                        tableData.Exists = true;
                        return (ShipmentChange)_shipmentChanges[tableData.Key];
                    }
                    tableData.Exists = false;
                    ShipmentChange newShipmentChange = ObjectCreator.InjectedObjectOrDefault.CreateShipmentChangeObject();
                    newShipmentChange.SetIdentityFromKey(tableData.Key);
                    newShipmentChange.SCH_ACD_OFF_Id = ACD_OFF_Id;
                    newShipmentChange.SCH_ACD_Id = ACD_Id;
                    return newShipmentChange;

                case Tables.TimeFailureExplanation:
                    if (_timeFailureExplanations.Contains(tableData.Key))
                    {
                        tableData.Exists = true;
                        return (TimeFailureExplanation)_timeFailureExplanations[tableData.Key];
                    }
                    tableData.Exists = false;
                    // Time-failure explanations, scan damages and query answers get only their
                    // identity from the key; no ACD ids are set on them, unlike the other dynamic
                    // rows.
                    TimeFailureExplanation newTimeFailureExplanation = ObjectCreator.InjectedObjectOrDefault.CreateTimeFailureExplanationObject();
                    newTimeFailureExplanation.SetIdentityFromKey(tableData.Key);
                    return newTimeFailureExplanation;

                case Tables.ScanDamage:
                    if (_scanDamages.Contains(tableData.Key))
                    {
                        tableData.Exists = true;
                        return (ScanDamage)_scanDamages[tableData.Key];
                    }
                    tableData.Exists = false;
                    ScanDamage newScanDamage = ObjectCreator.InjectedObjectOrDefault.CreateScanDamageObject();
                    newScanDamage.SetIdentityFromKey(tableData.Key);
                    return newScanDamage;

                case Tables.ScanQueryAnswer:
                    if (_scanQueryAnswers.Contains(tableData.Key))
                    {
                        tableData.Exists = true;
                        return (ScanQueryAnswer)_scanQueryAnswers[tableData.Key];
                    }
                    tableData.Exists = false;
                    ScanQueryAnswer newScanQueryAnswer = ObjectCreator.InjectedObjectOrDefault.CreateScanQueryAnswerObject();
                    newScanQueryAnswer.SetIdentityFromKey(tableData.Key);
                    return newScanQueryAnswer;

                case Tables.Position:
                    if (_positions.Contains(tableData.Key))
                    {
                        tableData.Exists = true;
                        return (Position)_positions[tableData.Key];
                    }
                    tableData.Exists = false;
                    Position newPosition = ObjectCreator.InjectedObjectOrDefault.CreatePositionObject();
                    newPosition.SetIdentityFromKey(tableData.Key);
                    newPosition.POS_ACD_OFF_Id = ACD_OFF_Id;
                    newPosition.POS_ACD_Id = ACD_Id;
                    return newPosition;

                case Tables.LogData:
                    if (_logData.Contains(tableData.Key))
                    {
                        tableData.Exists = true;
                        return (LogData)_logData[tableData.Key];
                    }
                    tableData.Exists = false;
                    LogData newLogData = ObjectCreator.InjectedObjectOrDefault.CreateLogDataObject();
                    newLogData.SetIdentityFromKey(tableData.Key);
                    newLogData.LDA_ACD_OFF_Id = ACD_OFF_Id;
                    newLogData.LDA_ACD_Id = ACD_Id;
                    return newLogData;

                case Tables.ResourceStatusLog:
                    if (_resourceStatusLog.Contains(tableData.Key))
                    {
                        tableData.Exists = true;
                        return (ResourceStatusLog)_resourceStatusLog[tableData.Key];
                    }
                    tableData.Exists = false;
                    ResourceStatusLog newResourceStatusLog = ObjectCreator.InjectedObjectOrDefault.CreateResourceStatusLogObject();
                    newResourceStatusLog.SetIdentityFromKey(tableData.Key);
                    newResourceStatusLog.RSL_ACD_OFF_Id = ACD_OFF_Id;
                    newResourceStatusLog.RSL_ACD_Id = ACD_Id;
                    return newResourceStatusLog;

                case Tables.UnknownPackageScan:
                    if (_unknownPackageScans.Contains(tableData.Key))
                    {
                        tableData.Exists = true;
                        return (UnknownPackageScan)_unknownPackageScans[tableData.Key];
                    }
                    tableData.Exists = false;
                    UnknownPackageScan newUnknownPackageScan = ObjectCreator.InjectedObjectOrDefault.CreateUnknownPackageScanObject();
                    newUnknownPackageScan.SetIdentityFromKey(tableData.Key);
                    newUnknownPackageScan.UPS_ACD_OFF_Id = ACD_OFF_Id;
                    newUnknownPackageScan.UPS_ACD_Id = ACD_Id;
                    return newUnknownPackageScan;

                case Tables.UnknownShipmentScan:
                    if (_unknownShipmentScans.Contains(tableData.Key))
                    {
                        tableData.Exists = true;
                        return (UnknownShipmentScan)_unknownShipmentScans[tableData.Key];
                    }
                    tableData.Exists = false;
                    UnknownShipmentScan newUnknownShipmentScan = ObjectCreator.InjectedObjectOrDefault.CreateUnknownShipmentScanObject();
                    newUnknownShipmentScan.SetIdentityFromKey(tableData.Key);
                    newUnknownShipmentScan.USS_ACD_OFF_Id = ACD_OFF_Id;
                    newUnknownShipmentScan.USS_ACD_Id = ACD_Id;
                    return newUnknownShipmentScan;

                case Tables.ShipmentScan:
                    if (_shipmentScans.Contains(tableData.Key))
                    {
                        tableData.Exists = true;
                        return (ShipmentScan)_shipmentScans[tableData.Key];
                    }
                    tableData.Exists = false;
                    ShipmentScan newShipmentScan = ObjectCreator.InjectedObjectOrDefault.CreateShipmentScanObject();
                    newShipmentScan.SetIdentityFromKey(tableData.Key);
                    newShipmentScan.SHL_ACD_OFF_Id = ACD_OFF_Id;
                    newShipmentScan.SHL_ACD_Id = ACD_Id;
                    return newShipmentScan;

                case Tables.ShipmentPackageScan:
                    if (_shipmentPackageScans.Contains(tableData.Key))
                    {
                        tableData.Exists = true;
                        return (ShipmentPackageScan)_shipmentPackageScans[tableData.Key];
                    }
                    tableData.Exists = false;
                    ShipmentPackageScan newShipmentPackageScan = ObjectCreator.InjectedObjectOrDefault.CreateShipmentPackageScanObject();
                    newShipmentPackageScan.SetIdentityFromKey(tableData.Key);
                    newShipmentPackageScan.SPL_ACD_OFF_Id = ACD_OFF_Id;
                    newShipmentPackageScan.SPL_ACD_Id = ACD_Id;
                    return newShipmentPackageScan;

                case Tables.ShipmentPod:
                    if (_scanPods.Contains(tableData.Key))
                    {
                        tableData.Exists = true;
                        return (ShipmentPod)_scanPods[tableData.Key];
                    }
                    tableData.Exists = false;
                    ShipmentPod newShipmentPod = ObjectCreator.InjectedObjectOrDefault.CreateShipmentPodObject();
                    newShipmentPod.SetIdentityFromKey(tableData.Key);
                    newShipmentPod.SHP_ACD_OFF_Id = ACD_OFF_Id;
                    newShipmentPod.SHP_ACD_Id = ACD_Id;
                    return newShipmentPod;

                //The following don't have Office and Account IDs, as they come from the corresponding Customer.

                case Tables.DefaultStatusType:
                    // Reference rows follow the same find-or-create pattern but set only the
                    // identity from the key.
                    if( _defaultStatusTypeList.Contains( tableData.Key ) )
                    {
                        tableData.Exists = true;
                        return ( DefaultStatusType )_defaultStatusTypeList[ tableData.Key ];
                    }
                    tableData.Exists = false;
                    DefaultStatusType newDefaultStatusType = ObjectCreator.InjectedObjectOrDefault.CreateDefaultStatusTypeObject();
                    newDefaultStatusType.SetIdentityFromKey( tableData.Key );
                    return newDefaultStatusType;

                case Tables.Hub:
                    if( _hubs.Contains( tableData.Key ) )
                    {
                        tableData.Exists = true;
                        return ( Hub )_hubs[ tableData.Key ];
                    }
                    tableData.Exists = false;
                    Hub newHub = ObjectCreator.InjectedObjectOrDefault.CreateHubObject();
                    newHub.SetIdentityFromKey( tableData.Key );
                    return newHub;

                case Tables.MaterialSite:
                    if( _materialSites.Contains( tableData.Key ) )
                    {
                        tableData.Exists = true;
                        return ( MaterialSite )_materialSites[ tableData.Key ];
                    }
                    tableData.Exists = false;
                    MaterialSite newMaterialSite = ObjectCreator.InjectedObjectOrDefault.CreateMaterialSiteObject();
                    newMaterialSite.SetIdentityFromKey( tableData.Key );
                    return newMaterialSite;
                    
                case Tables.MaterialSitePriceCollectionCalculation:
                    if ( _materialSitePriceCollectionCalculations.Contains( tableData.Key ) )
                    {
                        tableData.Exists = true;
                        return ( MaterialSitePriceCollectionCalculation )_materialSitePriceCollectionCalculations[ tableData.Key ];
                    }
                    tableData.Exists = false;
                    MaterialSitePriceCollectionCalculation newMaterialSitePriceCollectionCalculation =
                        ObjectCreator.InjectedObjectOrDefault.CreateMaterialSitePriceCollectionCalculationObject();
                    newMaterialSitePriceCollectionCalculation.SetIdentityFromKey( tableData.Key );
                    return newMaterialSitePriceCollectionCalculation;

                case Tables.DefaultPodType:
                    if( _defaultPodTypes.Contains( tableData.Key ) )
                    {
                        tableData.Exists = true;
                        return (DefaultPodType)_defaultPodTypes[ tableData.Key ];
                    }
                    tableData.Exists = false;
                    DefaultPodType newDefaultPodType = ObjectCreator.InjectedObjectOrDefault.CreateDefaultPodTypeObject();
                    newDefaultPodType.SetIdentityFromKey( tableData.Key );
                    return newDefaultPodType;

                case Tables.DefaultDamageType:
                    if( _defaultDamageTypes.Contains( tableData.Key ) )
                    {
                        tableData.Exists = true;
                        return ( DefaultDamageType )_defaultDamageTypes[ tableData.Key ];
                    }
                    tableData.Exists = false;
                    DefaultDamageType newDefaultDamageType = ObjectCreator.InjectedObjectOrDefault.CreateDefaultDamageTypeObject();
                    newDefaultDamageType.SetIdentityFromKey( tableData.Key );
                    return newDefaultDamageType;

                case Tables.DamageEvent:
                    if( _damageEvents.Contains( tableData.Key ) )
                    {
                        tableData.Exists = true;
                        return ( DamageEvent )_damageEvents[ tableData.Key ];
                    }
                    tableData.Exists = false;
                    DamageEvent newDamageEvent = ObjectCreator.InjectedObjectOrDefault.CreateDamageEventObject();
                    newDamageEvent.SetIdentityFromKey( tableData.Key );
                    return newDamageEvent;

                case Tables.DamageEventReason:
                    if( _damageEventReasons.Contains( tableData.Key ) )
                    {
                        tableData.Exists = true;
                        return ( DamageEventReason )_damageEventReasons[ tableData.Key ];
                    }
                    tableData.Exists = false;
                    DamageEventReason newDamageEventReason = ObjectCreator.InjectedObjectOrDefault.CreateDamageEventReasonObject();
                    newDamageEventReason.SetIdentityFromKey( tableData.Key );
                    return newDamageEventReason;

                case Tables.DamageReason:
                    if( _damageReasons.Contains( tableData.Key ) )
                    {
                        tableData.Exists = true;
                        return ( DamageReason )_damageReasons[ tableData.Key ];
                    }
                    tableData.Exists = false;
                    DamageReason newDamageReason = ObjectCreator.InjectedObjectOrDefault.CreateDamageReasonObject();
                    newDamageReason.SetIdentityFromKey( tableData.Key );
                    return newDamageReason;

                case Tables.DamageTypeEvent:
                    if( _damageTypeEvents.Contains( tableData.Key ) )
                    {
                        tableData.Exists = true;
                        return ( DamageTypeEvent )_damageTypeEvents[ tableData.Key ];
                    }
                    tableData.Exists = false;
                    DamageTypeEvent newDamageTypeEvent = ObjectCreator.InjectedObjectOrDefault.CreateDamageTypeEventObject();
                    newDamageTypeEvent.SetIdentityFromKey( tableData.Key );
                    return newDamageTypeEvent;

                case Tables.LooseItemType:
                    if( _looseItemTypes.Contains( tableData.Key ) )
                    {
                        tableData.Exists = true;
                        return ( LooseItemType )_looseItemTypes[ tableData.Key ];
                    }
                    tableData.Exists = false;
                    LooseItemType newLooseItemType = ObjectCreator.InjectedObjectOrDefault.CreateLooseItemTypeObject();
                    newLooseItemType.SetIdentityFromKey( tableData.Key );
                    return newLooseItemType;

                case Tables.TimeFailureReason:
                    if( _timeFailureReasons.Contains( tableData.Key ) )
                    {
                        tableData.Exists = true;
                        return ( TimeFailureReason )_timeFailureReasons[ tableData.Key ];
                    }
                    tableData.Exists = false;
                    TimeFailureReason newTimeFailureReason = ObjectCreator.InjectedObjectOrDefault.CreateTimeFailureReasonObject();
                    newTimeFailureReason.SetIdentityFromKey( tableData.Key );
                    return newTimeFailureReason;


                case Tables.Vehicle:
                    if( _vehicles.Contains( tableData.Key ) )
                    {
                        tableData.Exists = true;
                        return ( Vehicle )_vehicles[ tableData.Key ];
                    }
                    tableData.Exists = false;
                    Vehicle newVehicle = ObjectCreator.InjectedObjectOrDefault.CreateVehicleObject();
                    newVehicle.SetIdentityFromKey( tableData.Key );
                    return newVehicle;

                case Tables.Resource:
                    if( _resources.Contains( tableData.Key ) )
                    {
                        tableData.Exists = true;
                        return ( Resource )_resources[ tableData.Key ];
                    }
                    tableData.Exists = false;
                    Resource newResource = ObjectCreator.InjectedObjectOrDefault.CreateResourceObject();
                    newResource.SetIdentityFromKey( tableData.Key );
                    return newResource;

                case Tables.Customer:
                    if( _customers.Contains( tableData.Key ) )
                    {
                        tableData.Exists = true;
                        return ( Customer )_customers[ tableData.Key ];
                    }
                    tableData.Exists = false;
                    Customer newCustomer = ObjectCreator.InjectedObjectOrDefault.CreateCustomerObject();
                    newCustomer.SetIdentityFromKey( tableData.Key );
                    return newCustomer;

                case Tables.Setting:
                    if( _settings.Contains( tableData.Key ) )
                    {
                        tableData.Exists = true;
                        return ( Setting )_settings[ tableData.Key ];
                    }
                    tableData.Exists = false;
                    Setting newSetting = ObjectCreator.InjectedObjectOrDefault.CreateSettingObject();
                    newSetting.SetIdentityFromKey( tableData.Key );
                    return newSetting;

                case Tables.Office:
                    if( _offices.Contains( tableData.Key ) )
                    {
                        tableData.Exists = true;
                        return ( Office )_offices[ tableData.Key ];
                    }
                    tableData.Exists = false;
                    Office newOffice = ObjectCreator.InjectedObjectOrDefault.CreateOfficeObject();
                    newOffice.SetIdentityFromKey( tableData.Key );
                    return newOffice;

                case Tables.Query:
                    if( _queries.Contains( tableData.Key ) )
                    {
                        tableData.Exists = true;
                        return ( Query )_queries[ tableData.Key ];
                    }
                    tableData.Exists = false;
                    Query newQuery = ObjectCreator.InjectedObjectOrDefault.CreateQueryObject();
                    newQuery.SetIdentityFromKey( tableData.Key );
                    return newQuery;

                // Any table without a list here, Tables.None included, gives null.
                default:
                    return null;
            }
        }

        #endregion Deserialization

        /// <summary>
        /// Clears this object's own tracking through the base class. When recursive, it then calls
        /// ClearChanges on each row of the dynamic lists, using snapshot copies. The reference
        /// lists are never visited, and with recursive false only the base call runs.
        /// </summary>
        public override void ClearChanges( TypeOfClearChanges type, bool recursive )
        {
            base.ClearChanges( type, recursive );

            if( recursive )
            {
                // Snapshots are taken so the loops do not enumerate the live lists while each
                // row's ClearChanges runs.
                List<Shipment> shipments = new List<Shipment>(_shipments);
                List<ShipmentCustomer> shipmentCustomers = new List<ShipmentCustomer>(_shipmentCustomers);
                List<FreeTextMessage> freeTextMessages = new List<FreeTextMessage>(_freeTextMessages);
                List<ShipmentChange> shipmentChanges = new List<ShipmentChange>(_shipmentChanges);
                List<TimeFailureExplanation> timeFailureExplanations = new List<TimeFailureExplanation>(_timeFailureExplanations);
                List<ScanDamage> scanDamages = new List<ScanDamage>(_scanDamages);
                List<ScanQueryAnswer> scanQueryAnswers = new List<ScanQueryAnswer>(_scanQueryAnswers);
                List<Position> positions = new List<Position>(_positions);
                List<LogData> logData = new List<LogData>(_logData);
                List<ResourceStatusLog> resourceStatusLog = new List<ResourceStatusLog>(_resourceStatusLog);
                List<UnknownPackageScan> unknownPackageScans = new List<UnknownPackageScan>(_unknownPackageScans);
                List<UnknownShipmentScan> unknownShipmentScans = new List<UnknownShipmentScan>(_unknownShipmentScans);
                List<ShipmentScan> shipmentScan = new List<ShipmentScan>(_shipmentScans);
                List<ShipmentPackageScan> shipmentPackageScans = new List<ShipmentPackageScan>(_shipmentPackageScans);
                List<ShipmentPod> scanPods = new List<ShipmentPod>(_scanPods);

                List<ShipmentQuery> shipmentQueries = new List<ShipmentQuery>();

                foreach( Shipment shipment in shipments )
                {
                    // Rows are passed the same type and recursive flag, so the clearing reaches
                    // their own children too.
                    shipment.ClearChanges( type, recursive );
                }

                foreach( ShipmentCustomer shipmentCustomer in shipmentCustomers )
                {
                    shipmentCustomer.ClearChanges( type, recursive );
                }

                foreach( FreeTextMessage freeTextMessage in freeTextMessages )
                {
                    freeTextMessage.ClearChanges( type, recursive );
                }

                foreach( ShipmentChange shipmentChange in shipmentChanges )
                {
                    shipmentChange.ClearChanges( type, recursive );
                }

                foreach( TimeFailureExplanation timeFailureExplanation in timeFailureExplanations )
                {
                    timeFailureExplanation.ClearChanges( type, recursive );
                }

                foreach( ScanDamage scanDamage in scanDamages )
                {
                    scanDamage.ClearChanges( type, recursive );
                }

                foreach( ScanQueryAnswer scanQueryAnswer in scanQueryAnswers )
                {
                    scanQueryAnswer.ClearChanges( type, recursive );
                }

                foreach( Position position in positions )
                {
                    position.ClearChanges( type, recursive );
                }

                foreach( LogData ldata in logData )
                {
                    ldata.ClearChanges( type, recursive );
                }

                foreach( ResourceStatusLog rsl in resourceStatusLog )
                {
                    rsl.ClearChanges( type, recursive );
                }

                foreach( UnknownPackageScan ups in unknownPackageScans )
                {
                    ups.ClearChanges( type, recursive );
                }

                foreach( UnknownShipmentScan uss in unknownShipmentScans )
                {
                    uss.ClearChanges( type, recursive );
                }

                foreach( ShipmentPackageScan sps in shipmentPackageScans )
                {
                    sps.ClearChanges( type, recursive );
                }

                foreach( ShipmentScan ss in shipmentScan )
                {
                    ss.ClearChanges( type, recursive );
                }

                foreach( ShipmentPod sp in scanPods )
                {
                    sp.ClearChanges( type, recursive );
                }

                foreach( ShipmentQuery sq in shipmentQueries )
                {
                    sq.ClearChanges( type, recursive );
                }
            }
        }

        /// <summary>
        /// Collects change records from the dynamic rows only, in list order, skipping null
        /// entries. It does not call the base class and never visits the reference lists, so with
        /// recursive false the result is an empty list.
        /// </summary>
        public override List<DataChange> GetChanges( TypeOfChanges type, bool recursive )
        {
            List<DataChange> changes = new List<DataChange>();

            // Snapshots are taken before the recursive check, so they are built even when
            // recursive is false and nothing is collected.
            List<Shipment> shipments = new List<Shipment>( _shipments );
            List<ShipmentCustomer> shipmentCustomers = new List<ShipmentCustomer>( _shipmentCustomers );
            List<FreeTextMessage> freeTextMessages = new List<FreeTextMessage>( _freeTextMessages );
            List<ShipmentChange> shipmentChanges = new List<ShipmentChange>( _shipmentChanges );
            List<TimeFailureExplanation> timeFailureExplanations = new List<TimeFailureExplanation>( _timeFailureExplanations );
            List<ScanDamage> scanDamages = new List<ScanDamage>( _scanDamages );
            List<ScanQueryAnswer> scanQueryAnswers = new List<ScanQueryAnswer>( _scanQueryAnswers );
            List<Position> positions = new List<Position>( _positions );
            List<LogData> logData = new List<LogData>( _logData );
            List<ResourceStatusLog> resourceStatusLog = new List<ResourceStatusLog>( _resourceStatusLog );
            List<UnknownPackageScan> unknownPackageScans = new List<UnknownPackageScan>( _unknownPackageScans );
            List<UnknownShipmentScan> unknownShipmentScans = new List<UnknownShipmentScan>( _unknownShipmentScans );
            List<ShipmentScan> shipmentScan = new List<ShipmentScan>( _shipmentScans );
            List<ShipmentPackageScan> shipmentPackageScans = new List<ShipmentPackageScan>( _shipmentPackageScans );
            List<ShipmentPod> scanPods = new List<ShipmentPod>( _scanPods );


            if( recursive )
            {
                foreach( Shipment shipment in shipments )
                {
                    // Each row adds its own records, with recursive passed on, so one shipment can
                    // contribute several entries.
                    if( shipment != null )
                        changes.AddRange( shipment.GetChanges( type, recursive ) );
                }

                foreach( ShipmentCustomer shipmentCustomer in shipmentCustomers )
                {
                    if( shipmentCustomer != null )
                        changes.AddRange( shipmentCustomer.GetChanges( type, recursive ) );
                }

                foreach( FreeTextMessage freeTextMessage in freeTextMessages )
                {
                    if( freeTextMessage != null )
                        changes.AddRange( freeTextMessage.GetChanges( type, recursive ) );
                }

                foreach( ShipmentChange shipmentChange in shipmentChanges )
                {
                    if( shipmentChange != null )
                        changes.AddRange( shipmentChange.GetChanges( type, recursive ) );
                }

                foreach( TimeFailureExplanation timeFailureExplanation in timeFailureExplanations )
                {
                    if( timeFailureExplanation != null )
                        changes.AddRange( timeFailureExplanation.GetChanges( type, recursive ) );
                }

                foreach( ScanDamage scanDamage in scanDamages )
                {
                    if( scanDamage != null )
                        changes.AddRange( scanDamage.GetChanges( type, recursive ) );
                }

                foreach( ScanQueryAnswer scanQueryAnswer in scanQueryAnswers )
                {
                    if( scanQueryAnswer != null )
                        changes.AddRange( scanQueryAnswer.GetChanges( type, recursive ) );
                }

                foreach( Position position in positions )
                {
                    if( position != null )
                        changes.AddRange( position.GetChanges( type, recursive ) );
                }

                foreach( LogData ldata in logData )
                {
                    if( ldata != null )
                        changes.AddRange( ldata.GetChanges( type, recursive ) );
                }

                foreach( ResourceStatusLog rsl in resourceStatusLog )
                {
                    if( rsl != null )
                        changes.AddRange( rsl.GetChanges( type, recursive ) );
                }

                foreach( UnknownPackageScan ups in unknownPackageScans )
                {
                    if( ups != null )
                        changes.AddRange( ups.GetChanges( type, recursive ) );
                }

                foreach( UnknownShipmentScan uss in unknownShipmentScans )
                {
                    if( uss != null )
                        changes.AddRange( uss.GetChanges( type, recursive ) );
                }

                foreach( ShipmentPackageScan sps in shipmentPackageScans )
                {
                    if( sps != null )
                        changes.AddRange( sps.GetChanges( type, recursive ) );
                }

                foreach( ShipmentScan ss in shipmentScan )
                {
                    if( ss != null )
                        changes.AddRange( ss.GetChanges( type, recursive ) );
                }

                foreach( ShipmentPod sp in scanPods )
                {
                    if( sp != null )
                        changes.AddRange( sp.GetChanges( type, recursive ) );
                }
            }

            return changes;
        }

        #endregion Serialization

        #region Scans Pending Shipments

        /// <summary>
        /// Moves each pending shipment scan whose ExternalShipmentId equals the shipment's
        /// SHI_ExternalId onto shipment.ShipmentScans, removes it from PendingShipmentScans, and
        /// clears the shipment's scan status cache after each move.
        /// </summary>
        public void ConnectPendingShipmentScans( Shipment shipment )
        {
            // The loop walks a copy because matching scans are removed from PendingShipmentScans
            // inside it, and removing from a List while enumerating it directly would throw.
            foreach( ShipmentScan shipmentScan in new List<ShipmentScan>( PendingShipmentScans ) )
            {
                // Every match moves. For example, two pending scans carrying the shipment's
                // external id both attach to it and both leave the pending list, while the rest
                // stay pending.
                if( shipmentScan.ExternalShipmentId == shipment.SHI_ExternalId )
                {
                    shipment.ShipmentScans.Add( shipmentScan );
                    PendingShipmentScans.Remove( shipmentScan );
                    shipment.ClearScanStatusCache( true );
                }
            }
        }

        /// <summary>
        /// Same as ConnectPendingShipmentScans for packages: matches ExternalPackageId to
        /// SPA_ExternalId, moves each match onto PackageScans, removes it from the pending list,
        /// and clears the package's scan status cache.
        /// </summary>
        public void ConnectPendingPackageScans( ShipmentPackage package )
        {
            // Iterates a copy, since matches are removed from PendingPackageScans during the loop.
            foreach( ShipmentPackageScan packageScan in new List<ShipmentPackageScan>( PendingPackageScans ) )
            {
                if( packageScan.ExternalPackageId == package.SPA_ExternalId )
                {
                    package.PackageScans.Add( packageScan );
                    PendingPackageScans.Remove( packageScan );
                    package.ClearScanStatusCache( true );
                }
            }
        }

        #endregion Scans Pending Shipments

        #region Connected Logs

        /// <summary>
        /// Removes from _positions each Position found in changes; entries of any other type are
        /// ignored, and the rest of the container is untouched.
        /// </summary>
        public void ClearPositions( List<SyncBase> changes )
        {
            foreach( SyncBase syncObject in changes )
            {
                Position position = syncObject as Position;

                if( position != null )
                {
                    _positions.Remove( position );
                }
            }
        }

        /// <summary>
        /// Same pattern for log data: only LogData entries in changes are removed from _logData.
        /// </summary>
        public void ClearLogData( List<SyncBase> changes )
        {
            foreach( SyncBase syncObject in changes )
            {
                LogData logData = syncObject as LogData;

                if( logData != null)
                {
                    _logData.Remove( logData );
                }
            }
        }

        #endregion Connected Logs

        #region File IO

        /// <summary>
        /// Empties the dynamic group, the fixed group or both, and resets the matching previous
        /// sync time to null. The next instance serialization then sends null for that time, the
        /// same as a full sync. Always returns true. LatestResourceStatusLog, LatestPosition, the
        /// pending scan lists and the customer images are left as they are.
        /// </summary>
        public bool Clear( bool dynamicData, bool fixedData )
        {
            if( dynamicData )
            {
                _freeTextMessages.Clear();
                _shipmentChanges.Clear();
                _timeFailureExplanations.Clear();
                _scanDamages.Clear();
                _scanQueryAnswers.Clear();

                _shipments.Clear();
                _shipmentCustomers.Clear();
                _positions.Clear();
                _logData.Clear();
                _resourceStatusLog.Clear();
                _unknownPackageScans.Clear();
                _unknownShipmentScans.Clear();
                _shipmentScans.Clear();
                _shipmentPackageScans.Clear();
                _scanPods.Clear();

                // Resetting the time together with the data keeps them consistent: an emptied
                // group is not reported as synced up to an earlier time.
                _previousDynamicSyncTime = null;
            }
            if( fixedData )
            {
                _defaultStatusTypeList.Clear();
                _hubs.Clear();
                _materialSites.Clear();
                _materialSitePriceCollectionCalculations.Clear();
                _defaultPodTypes.Clear();
                _defaultDamageTypes.Clear();
                _damageEventReasons.Clear();
                _damageEvents.Clear();
                _damageReasons.Clear();
                _damageTypeEvents.Clear();
                _vehicles.Clear();
                _resources.Clear();
                _customers.Clear();
                _settings.Clear();
                _offices.Clear();
                _queries.Clear();
                _looseItemTypes.Clear();
                _timeFailureReasons.Clear();

                // The fixed time is reset only when the fixed group was emptied; Clear(true,
                // false) keeps it.
                _previousFixedSyncTime = null;
            }
            return true;
        }

        /// <summary>
        /// Resets only the dynamic time and keeps all data, so the next instance serialization
        /// sends a null dynamic time.
        /// </summary>
        public void ClearPreviousDynamicSyncTime()
        {
            _previousDynamicSyncTime = null;
        }

        /// <summary>
        /// File and FileDiff serialize with both include flags set; any other method passes false
        /// for both. For example, FromServer leads to SerializeV2(false, false, FromServer, ...),
        /// and the reference tables are still written because FromServer is in the reference-table
        /// condition.
        /// </summary>
        public BinarySerializer SerializeV2( SerializeMethod method, DeviceInformation os )
        {
            if( ( method == SerializeMethod.File ) || (method == SerializeMethod.FileDiff) )
            {
                return SerializeV2( true, true, method, _previousDynamicSyncTime, _previousFixedSyncTime, os );
            }
            return SerializeV2( false, false, method, _previousDynamicSyncTime, _previousFixedSyncTime, os );
        }

        /// <summary>
        /// Builds the times-only payload from the stored previous sync times, with no table rows.
        /// </summary>
        public BinarySerializer SerializeV2DontSendData( SerializeMethod method, DeviceInformation os )
        {
            return SerializeV2TimesOnly( _previousDynamicSyncTime, _previousFixedSyncTime, os );
        }

        /// <summary>
        /// Gives the same payload as the overload above: no rows, only the trailer with the stored
        /// times.
        /// </summary>
        public BinarySerializer SerializeV2TimesOnly(SerializeMethod method, DeviceInformation os)
        {
            return SerializeV2TimesOnly(_previousDynamicSyncTime, _previousFixedSyncTime, os);
        }
        
        /// <summary>
        /// Sends null for both sync times with no rows, the same values Clear(true, true) leaves
        /// behind.
        /// </summary>
        public static BinarySerializer SerializeV2DontSendDataFullSync( DeviceInformation os )
        {
            return SerializeV2TimesOnly( null, null, os );
        }

        /// <summary>
        /// Parses the whole buffer starting at offset 0. A null result from the inner parse is
        /// passed back and leaves the stored times untouched. Otherwise, when
        /// updatePreviousSyncTimes is true, both stored times are overwritten with the parsed ones.
        /// </summary>
        public SyncTimes DeserializeV2( Byte[] data, SerializeMethod method, List<SyncBase> changes, int ACD_OFF_Id, int ACD_Id, bool updatePreviousSyncTimes, DeviceInformation os )
        {
            int offset = 0;
            // The offset goes in by ref so the inner parse can advance it; starting at 0 means
            // data must hold one complete payload from its first byte.
            SyncTimes syncTimes = DeserializeV2( data, ref offset, method, changes, ACD_OFF_Id, ACD_Id, os );

            if( syncTimes == null )
            {
                return null;
            }

            if( updatePreviousSyncTimes )
            {
                // Both times are replaced together, so a payload from a partial sync still sets
                // the fixed time to whatever value it carries.
                _previousDynamicSyncTime = syncTimes.DynamicSyncTime;
                _previousFixedSyncTime = syncTimes.FixedSyncTime;
            }

            return syncTimes;
        }

        /// <summary>
        /// Writes a full File serialization to path, replacing any existing file. Any exception is
        /// caught and reported as false, so callers see only success or failure.
        /// </summary>
        public bool SaveToFile( string path, DeviceInformation deviceInformation )
        {
            try
            {
                DebugInfo.WriteLine( DebugInfo.Sources.DataContainer, "SaveToFile" );

                // Environment.TickCount differences give elapsed milliseconds, used only for the
                // debug log lines.
                int oldTicks = Environment.TickCount;
                // I am only using the V2 format
                BinarySerializer serializer = SerializeV2( SerializeMethod.File, deviceInformation );
                
                int newTicks = Environment.TickCount;
                DebugInfo.WriteLine(DebugInfo.Sources.DataContainer, "Ticks (SaveToFile SerializeV2): " + ( newTicks - oldTicks ).ToString() );
                
                oldTicks = Environment.TickCount;


                // Delete existing file to make sure attributes are updated
                if( System.IO.File.Exists( path ) )
                {
                    // Resetting the attributes to Normal removes a read-only flag, which would
                    // otherwise make File.Delete throw and the save return false.
                    System.IO.FileInfo fileInfo = new System.IO.FileInfo( path );
                    fileInfo.Attributes = System.IO.FileAttributes.Normal;
                    System.IO.File.Delete( path );
                }

                // CreateNew throws if a file already exists at path, so the delete above must come
                // first.
                System.IO.FileStream file = new System.IO.FileStream( path, System.IO.FileMode.CreateNew, System.IO.FileAccess.Write );
                System.IO.BinaryWriter writer = new System.IO.BinaryWriter( file );

                byte[] binaryData = serializer.GetBinaryData();

                // Only the raw bytes from GetBinaryData are written, with no extra header;
                // LoadFromFile reads the whole file back as one payload.
                file.Write( binaryData, 0, binaryData.Length );
                file.Close();

                newTicks = Environment.TickCount;
                DebugInfo.WriteLine(DebugInfo.Sources.DataContainer, "Ticks (SaveToFile File Operations): " + ( newTicks - oldTicks ).ToString() );
                return true;
            }
            catch
            {
                return false;
            }
        }

        //Updated to handle a return value for used file, since another update call to the data container can follow.
        //If we erase the snapshot file, it causes the phone to fail to get data from files that doesn't exist, and then
        //waste many more minutes to perform a slow sync to gather that update that is by design stored in the ins file
        public bool SaveToFileDiff( string path, bool includeAll, ref bool fileUsed, DeviceInformation deviceInformation)
        {
            try
            {
                DebugInfo.WriteLine(DebugInfo.Sources.DataContainer, "SaveToFileDiff");

                int oldTicks = Environment.TickCount;
                // fileUsed becomes true only after a file is written. On an early return or an
                // exception it stays false.
                fileUsed = false;
                BinarySerializer serializer;
                // includeAll selects a full File serialization; otherwise FileDiff is used, which
                // leaves out positions and log data. Both routes set both include flags through
                // the SerializeV2(method, os) overload.
                if (includeAll)
                {
                    serializer = SerializeV2(SerializeMethod.File, deviceInformation);
                }
                else
                {
                    // I am only using the V2 format
                    serializer = SerializeV2(SerializeMethod.FileDiff, deviceInformation);
                }

                int newTicks = Environment.TickCount;
                DebugInfo.WriteLine(DebugInfo.Sources.DataContainer, "Ticks (SaveToFileDiff SerializeV2): " + (newTicks - oldTicks).ToString());

                //If no objects are serialized we might as well use the existing first file, so just exit.
                if (serializer.DataItemsSerialized == 0)
                {
                    // With zero rows serialized, any file already at path is left in place and
                    // fileUsed stays false, yet the call still returns true.
                    return true;
                }

                oldTicks = Environment.TickCount;

                // Delete existing file to make sure attributes are updated
                if (System.IO.File.Exists(path))
                {
                    // The attributes are reset to Normal before deleting, as in SaveToFile, so a
                    // read-only file does not make the delete throw.
                    System.IO.FileInfo fileInfo = new System.IO.FileInfo(path);
                    fileInfo.Attributes = System.IO.FileAttributes.Normal;
                    System.IO.File.Delete(path);
                }

                System.IO.FileStream file = new System.IO.FileStream(path, System.IO.FileMode.CreateNew, System.IO.FileAccess.Write);
                System.IO.BinaryWriter writer = new System.IO.BinaryWriter(file);

                byte[] binaryData = serializer.GetBinaryData();

                file.Write(binaryData, 0, binaryData.Length);
                file.Close();

                newTicks = Environment.TickCount;
                DebugInfo.WriteLine(DebugInfo.Sources.DataContainer, "Ticks (SaveToFileDiff File Operations): " + (newTicks - oldTicks).ToString());
                DebugInfo.WriteLine(DebugInfo.Sources.DataContainer, "SaveToFileDiff Done");
                // Set only after the bytes have been written and the stream closed, so true means
                // path now holds this diff.
                fileUsed = true;
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Reads the file in 1024-byte chunks into a memory stream, then deserializes it as File
        /// with 0 for both ACD ids and updates the stored sync times. Nothing is cleared first, so
        /// the rows merge into the current lists. Returns true only when parsing yields sync times;
        /// a missing file or any exception gives false.
        /// </summary>
        public bool LoadFromFile( string path, DeviceInformation deviceInformation )
        {
            DebugInfo.WriteLine( DebugInfo.Sources.DataContainer, "LoadFromFile" );

            List<SyncBase> changes = new List<SyncBase>();

            try
            {
                if( System.IO.File.Exists( path ) )
                {
                    System.IO.BinaryReader reader = new System.IO.BinaryReader( new System.IO.FileStream( path, System.IO.FileMode.Open ) );

                    byte[] buffer = new byte[ 1024 ];

                    // The memory stream starts at 32768 bytes of capacity and grows as needed, so
                    // larger files still load whole.
                    using( System.IO.MemoryStream memoryStream = new System.IO.MemoryStream( 32768 ) )
                    {
                        while( true )
                        {
                            // Read returns 0 at end of file. The loop leaves only through the
                            // return inside this block or through an exception.
                            int bytes = reader.Read( buffer, 0, buffer.Length );

                            if( bytes <= 0 ) // If we are at end of file
                            {
                                reader.Close();

                                // Passing true for updatePreviousSyncTimes makes the file's times
                                // the stored previous sync times.
                                SyncTimes syncTimes = DeserializeV2( memoryStream.ToArray(), SerializeMethod.File, changes, 0, 0, true, deviceInformation );

                                foreach( SyncBase syncs in changes )
                                {
                                    Shipment shipment = syncs as Shipment;

                                    if( shipment != null )
                                    {
                                        // Shipments touched by the load have their caches cleared,
                                        // so no value cached before the load is reused.
                                        shipment.ClearCache();
                                    }
                                }

                                // Rows already merged stay in the lists even when this returns
                                // false.
                                if( syncTimes != null )
                                {
                                    return true;
                                }

                                return false;
                            }

                            memoryStream.Write( buffer, 0, bytes );
                        }
                    }
                }

                // A missing file returns false without touching the container.
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true when no file exists or the delete succeeds. A delete that throws, for
        /// example on a read-only file, gives false; unlike the save methods, this one does not
        /// reset attributes first.
        /// </summary>
        public static bool DeleteDataContainerFile( string path )
        {
            try
            {
                if( System.IO.File.Exists( path ) )
                {
                    System.IO.File.Delete( path );
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        #endregion File IO
        /// <summary>
        /// Required empty definition
        /// </summary>
        public override void AdjustTimes(long ticks)
        {
            //Semi-critical: We only use hard coded datetime in resource log
        }

        #region Images

        /// <summary>
        /// Gets image data by corresponding ID
        /// </summary>
        /// <param name="IMG_Id">Key needed to retrieve image</param>
        /// <returns></returns>
        public Image GetCustomerImageWithId( int IMG_Id )
        {
            // The null-conditional operator returns null when the list itself is null, as well as
            // when no image has the id. When several images share the id, the first in list order
            // is returned.
            return _customerImages?.FirstOrDefault(image => image.IMG_Id == IMG_Id);
        }
        #endregion
    }
}
