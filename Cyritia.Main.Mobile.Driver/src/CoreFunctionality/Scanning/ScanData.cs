/*
 * Holds the state of one scan, from the scanned text and direction through its lookup result to
 * the sync record built from it. The scan starts Pending. Once Result is set to FoundOne or
 * FoundNone, CreateSyncObjectsAndStoreLocally builds one of four records: package, unknown
 * package, shipment or unknown shipment. It links that record to local data or to the
 * DataContainer's pending lists and keeps it on this object, so a second call builds nothing. Id
 * properties fall back from local objects to online data to constructor values. The ServerProxy
 * and PersistentData services are resolved lazily and then cached.
 */
using Microsoft.Maui.Controls.Internals;

using Cyritia.Main.Mobile.Driver.DataMobile;

using static Cyritia.Main.Mobile.Driver.CoreFunctionality.Util.Enums;

namespace Cyritia.Main.Mobile.Driver.CoreFunctionality.Scanning;

public class ScanData
{
    public ScanType ScanType { get; set; }

    public ScanDirectionType ScanDirectionType { get; set; }

    /// <summary>
    /// Set only by the constructor. When true, each created record gets an external id key built
    /// from the online scan ids.
    /// </summary>
    private bool _online;

    public Enums.ScanResult Result { get; set; }

    public string ScanText { get; }

    public string ScanComment { get;}

    public bool UndoScan { get; set; }

    public bool ObjectsAddedToDataContainerForSync { get; set; }

    /// <summary>
    /// Read by AddUnknownPackageScan as the online id for its external key, and only when online.
    /// </summary>
    public int UPS_Id { get; set; }

    /// <summary>
    /// Read by AddUnknownShipmentScan as the online id for its external key, and only when online.
    /// </summary>
    public int UFS_Id { get; set; }

    /// <summary>
    /// Copied into SPL_LCA_Id of a created package scan.
    /// </summary>
    public int LCA_Id { get; set; }

    public bool Cancelled { get; set; }

    public Shipment Shipment { get; set; }

    public ShipmentPackage Package { get; set; }

    public ShipmentPackageScan ShipmentPackageScan { get; set; }

    public ShipmentScan ShipmentScan { get; set; }

    public UnknownPackageScan UnknownPackageScan { get; set; }

    public UnknownShipmentScan UnknownShipmentScan { get; set; }

    /// <summary>
    /// Only the first entry is used, as the online id in the package scan's external key.
    /// </summary>
    public List<int> OnlinePackageScans { get; set; }

    /// <summary>
    /// Only the first entry is used, as the online id in the shipment scan's external key.
    /// </summary>
    public List<int> OnlineFreightBillScans { get; set; }

    public int ServerTransferRetryCount { get; set; }

    // Online data
    public ScanResultDelivery OnlineDeliveryOrPackage { get; set; }

    /// <summary>
    /// Backing caches for the lazily resolved PersistentData and ServerProxy properties below.
    /// </summary>
    private PersistentData persistentDataCache;
    private SyncData.ServerProxy serverProxyCache;

    /// <summary>
    /// Fallbacks from the constructor, used by the id properties below when neither the local
    /// objects nor the online data supply a value.
    /// </summary>
    int _PAC_OFF_Id;
    int _PAC_Id;
    int _OFF_Id;
    string _DEL_Id;

    /// <summary>
    /// Falls back in order: the local package's OFF_Id, then the created package scan's OFF_Id,
    /// then the constructor value.
    /// </summary>
    public int PAC_OFF_Id { get => this.Package?.OFF_Id ?? ShipmentPackageScan?.OFF_Id ?? _PAC_OFF_Id; }
    /// <summary>
    /// Uses the same order as PAC_OFF_Id, reading the package's SPA_Id or the scan's SPL_SPA_Id.
    /// </summary>
    public int PAC_Id { get => this.Package?.SPA_Id ?? ShipmentPackageScan?.SPL_SPA_Id ?? _PAC_Id; }
    public List<int> PackageScans { get; set ; }
    /// <summary>
    /// Prefers the local shipment, then the online result, then the constructor value.
    /// </summary>
    public int OFF_Id { get => this.Shipment?.OFF_Id ?? OnlineDeliveryOrPackage?.OFF_Id ?? _OFF_Id; }
    /// <summary>
    /// The online DEL_Id is turned into text with ToString, so every source yields a string.
    /// </summary>
    public string DEL_Id { get => this.Shipment?.SHI_DEL_Id ?? this.OnlineDeliveryOrPackage?.DEL_Id.ToString() ?? _DEL_Id.ToString();}
    /// <summary>
    /// Empty for shipment scans or when there is no online result. Otherwise it is a key built from
    /// the online OFF_Id and PAC_Id.
    /// </summary>
    public string SPA_ExternalId { get => OnlineDeliveryOrPackage == null || ScanType == ScanType.Shipment ? "" : Util.GetKeyFromId(OnlineDeliveryOrPackage.OFF_Id, OnlineDeliveryOrPackage.PAC_Id); }
    /// <summary>
    /// With no online result, both ids default to 0 and the key is still built from them.
    /// </summary>
    public string SHI_ExternalId { get => Util.GetKeyFromId(OnlineDeliveryOrPackage?.OFF_Id ?? 0, OnlineDeliveryOrPackage?.SHI_Id ?? 0); }
    public bool ScanSynced { get; set; } = false;

    public bool PodNameAlwaysOptional { get; set; }
    public bool PodSignatureAlwaysOptional { get; set; }
    public bool PodRemarkAlwaysOptional { get; set; }
    public bool PodCommentAlwaysOptional { get; set; }
    public bool PodPictureAlwaysOptional { get; set; }
    public bool PodLockMainPodType { get; set; }
    public bool CUS_ForceDelayReasonOnDelay { get; set; }
    public bool CUS_ForceDamageOnDelay { get; set; }
    public bool PodNameMandatory { get; set; }
    public DateTime SHI_LatestDeliveryTime { get; set; }
    public int PodCustomerDefaultPodType { get; set; }
    public int SHI_Id { get; set; }
    /// <summary>
    /// Example: with the flag on, an earliest pickup at 10:00 and an adjusted time of 09:30 on a
    /// Pickup scan, this is true. At 10:30, or for any other direction, it is false. A missing
    /// earliest time comes back as DateTime.MinValue, which is never later than the current time.
    /// </summary>
    public bool ShouldShowEarlyPickupWarning { get => SHI_WarnIfEarlyPickup && SHI_EarliestPickupDateTime > ServerProxy.AdjustedTime && ScanDirectionType == ScanDirectionType.Pickup; }
    /// <summary>
    /// A local shipment takes precedence over online data. With neither present, no warning is
    /// requested.
    /// </summary>
    public bool SHI_WarnIfEarlyPickup { get => (Shipment != null ? Shipment.SHI_WarnIfEarlyPickup : OnlineDeliveryOrPackage != null ? OnlineDeliveryOrPackage.WarnIfEarlyPickup : false); }
    public DateTime SHI_EarliestPickupDateTime {
        get {
            if (Shipment != null)
            {
                // If either TTY id is zero or negative, there is no usable earliest time.
                // Returning MinValue keeps the early pickup check false.
                if (Shipment.SHI_EarliestPickUpTimeTTY_Id <= 0 || Shipment.SHI_EarliestPickUpDateTTY_Id <= 0)
                {
                    return DateTime.MinValue;
                } else
                {
                    return Shipment.SHI_EarliestPickUpDateTime;
                }
            }
            if (OnlineDeliveryOrPackage != null)
            {
                return OnlineDeliveryOrPackage.SHI_EarliestPickupDateTime;
            }
            return DateTime.MinValue;
        }
    }

    /// <summary>
    /// Gives the shipment's 1-based position in the address-sorted delivery id list, followed by
    /// the list size, as text. It returns an empty string when there is no local shipment or its id
    /// is not in the list.
    /// </summary>
    public string StopXOfTotal {
        get {
            if(Shipment != null)
            {
                int index = 0;
                var sortedDeliveryIds = ServerProxy.DataContainer.ShipmentsSortedByAddressIndex(true);
                // The list must contain SHI_DEL_Id exactly before the position is searched.
                if(sortedDeliveryIds != null && sortedDeliveryIds.Count > 0 && sortedDeliveryIds.Contains(Shipment.SHI_DEL_Id))
                {
                    // The loop runs over the whole list without stopping, so with duplicate ids
                    // the last match sets the index. Example: ids [A, B, C] with SHI_DEL_Id B give
                    // index 2 and the text 2/3.
                    for (int i = 0; i < sortedDeliveryIds.Count; i++)
                    {
                        if (sortedDeliveryIds[i].ToLowerInvariant().Equals(Shipment.SHI_DEL_Id.ToLowerInvariant()))
                        {
                            index = i + 1;
                        }
                    }
                    return index.ToString() + "/" + sortedDeliveryIds.Count.ToString();
                }
            }
            return "";
        }
    }

    private PersistentData PersistentData
    {
        // Resolved from DependencyService on first use and stored in persistentDataCache; later
        // reads reuse it.
        get { return persistentDataCache ?? (persistentDataCache = DependencyService.Get<PersistentData>()); }
    }

    private SyncData.ServerProxy ServerProxy
    {
        // Resolved once from DependencyService and then reused from serverProxyCache.
        get { return serverProxyCache ?? (serverProxyCache = DependencyService.Get<SyncData.ServerProxy>()); }
    }

    /// <summary>
    /// Result starts as Pending and ScanSynced as false. The id arguments serve only as fallbacks
    /// for when Package, Shipment or the online data don't provide them.
    /// </summary>
    public ScanData(ScanType scanType, ScanDirectionType scanDirectionType, bool online,
        string scanText, string scanComment, bool undoScan, int lCA_Id, int PAC_OFF_Id, int PAC_Id, int OFF_Id, string DEL_Id)
    {
        ScanType = scanType;
        ScanDirectionType = scanDirectionType;

        _online = online;
        ScanText = scanText;
        ScanComment = scanComment;
        UndoScan = undoScan;

        ScanSynced = false;

        ServerTransferRetryCount = 0;

        Result = Enums.ScanResult.Pending;

        LCA_Id = lCA_Id;

        _PAC_OFF_Id = PAC_OFF_Id;
        _PAC_Id = PAC_Id;
        _OFF_Id = OFF_Id;
        _DEL_Id = DEL_Id;
    }

    /// <summary>
    /// Branches on ScanType and Result. Package scans go to AddPackageScan or
    /// AddUnknownPackageScan, and every other scan type goes to the shipment variants. A Result
    /// other than FoundOne or FoundNone creates nothing.
    /// </summary>
    public bool CreateSyncObjectsAndStoreLocally(ScanHandler scanHandler, bool addObjectsToDataContainerForSync)
    {
        // The latest resource status log supplies the office, resource and vehicle ids copied into
        // the record. OFF_Id here comes from persistent data, not from this object's OFF_Id
        // property.
        var rsl = this.ServerProxy.DataContainer.LatestResourceStatusLog;
        var OFF_Id = this.PersistentData.OFF_Id;

        bool res = false;
        if (ScanType == ScanType.Package)
        {
            if (Result == Enums.ScanResult.FoundOne)
            {
                res = AddPackageScan(scanHandler, addObjectsToDataContainerForSync, OFF_Id, rsl);
            }
            else if (Result == Enums.ScanResult.FoundNone)
            {
                res = AddUnknownPackageScan(scanHandler, addObjectsToDataContainerForSync, OFF_Id, rsl);
            }
        }
        else
        {
            if (Result == Enums.ScanResult.FoundOne)
            {
                res = AddShipmentScan(scanHandler, addObjectsToDataContainerForSync, OFF_Id, rsl);
            }
            else if (Result == Enums.ScanResult.FoundNone)
            {
                res = AddUnknownShipmentScan(scanHandler, addObjectsToDataContainerForSync, OFF_Id, rsl);
            }
        }

        // Returns true only when a new record was built and also added to the DataContainer for
        // sync. A record built without being added for sync still returns false.
        return res && addObjectsToDataContainerForSync;
    }

    /// <summary>
    /// Builds the package scan record, links it to the local package or queues it as pending for an
    /// online package, and keeps it in ShipmentPackageScan.
    /// </summary>
    private bool AddPackageScan(ScanHandler scanHandler, bool addObjectsToDataContainerForSync, int OFF_Id, Cyritia.Main.Mobile.SyncData.ResourceStatusLog rsl)
    {
        // A record already exists for this scan. Returning false stops repeated calls from adding
        // duplicates.
        if (ShipmentPackageScan != null)
        {
            return false;
        }

        // Create package scan object
        var sps = new ShipmentPackageScan();

        // The as cast gives null unless Package is a SyncData.ShipmentPackage, and a null sends
        // the record down the online branch below.
        sps.ShipmentPackage = this.Package as Cyritia.Main.Mobile.SyncData.ShipmentPackage;

        sps.OFF_Id = OFF_Id;
        sps.SPL_Departure = scanHandler.IsDeparture();
        sps.SPL_Undo = UndoScan;
        sps.SPL_HUB_Id = scanHandler.HUB_Id;
        sps.SPL_RES_OFF_Id = rsl.OFF_Id;
        sps.SPL_RES_Id = rsl.RSL_RES_Id;
        sps.SPL_VHC_OFF_Id = rsl.OFF_Id;
        sps.SPL_VHC_Id = rsl.RSL_VHC_Id;
        sps.SPL_LogTime = this.ServerProxy.AdjustedTime;
        sps.AdjustedTimes = ServerProxy.AdjustedTimeExists;
        sps.SPL_Comment = this.ScanComment;
        sps.SPL_LCA_Id = LCA_Id;

        // The local package id is preferred. If neither source is non-zero, SPL_SPA_Id keeps its
        // default.
        if (this.Package != null && this.Package.SPA_Id != 0)
            sps.SPL_SPA_Id = this.Package.SPA_Id;
        else if (this.OnlineDeliveryOrPackage != null && this.OnlineDeliveryOrPackage.SPA_Id != 0)
            sps.SPL_SPA_Id = this.OnlineDeliveryOrPackage.SPA_Id;

        if (_online)
        {
            if (OnlinePackageScans != null && OnlinePackageScans.Count > 0)
                sps.SPL_ExternalId = Util.GetKeyFromId(OFF_Id, this.OnlinePackageScans[0]);
        }

        // Add package scan to package and clear its cache so that these scans are included in report
        if (sps.ShipmentPackage != null)
        {
            sps.ShipmentPackage.PackageScans.Add(sps);
            sps.ShipmentPackage.ClearScanStatusCache(true);
        }
        else if (OnlineDeliveryOrPackage != null)
        {
            // With no local package, the record carries the online package key and is added to
            // PendingPackageScans instead.
            sps.ExternalPackageId = Util.GetKeyFromId(OnlineDeliveryOrPackage.OFF_Id, OnlineDeliveryOrPackage.PAC_Id);
            
            ServerProxy.DataContainer.PendingPackageScans.Add(sps);
        }

        // Save reference to created package scan
        ShipmentPackageScan = sps;

        // Only here does the record enter the DataContainer's sync list, and
        // ObjectsAddedToDataContainerForSync records that it did.
        if (addObjectsToDataContainerForSync)
        {
            this.ObjectsAddedToDataContainerForSync = true;
            this.ServerProxy.DataContainer.ShipmentPackageScans.Add(sps);
        }

        return true;
    }

    /// <summary>
    /// Builds a record for a scanned package code that matched nothing, storing the scanned text as
    /// the package id.
    /// </summary>
    private bool AddUnknownPackageScan(ScanHandler scanHandler, bool addObjectsToDataContainerForSync, int OFF_Id, Cyritia.Main.Mobile.SyncData.ResourceStatusLog rsl)
    {
        if (UnknownPackageScan != null)
        {
            return false;
        }

        var ups = new UnknownPackageScan();

        ups.OFF_Id = OFF_Id;
        ups.UPS_Departure = scanHandler.IsDeparture();
        ups.UPS_Undo = UndoScan;
        ups.UPS_HUB_Id = scanHandler.HUB_Id;
        ups.UPS_RES_OFF_Id = rsl.OFF_Id;
        ups.UPS_RES_Id = rsl.RSL_RES_Id;
        ups.UPS_VHC_OFF_Id = rsl.OFF_Id;
        ups.UPS_VHC_Id = rsl.RSL_VHC_Id;
        
        // The departure flag ends up true if either IsDeparture or the handler's direction says
        // so; this step never resets it to false.
        if (scanHandler.ScanDirectionType == ScanDirectionType.Departure)
        {
            ups.UPS_Departure = true;
        }

        ups.UPS_PackageId = ScanText;
        ups.UPS_LogTime = this.ServerProxy.AdjustedTime;
        ups.UPS_Comment = ScanComment;
        ups.AdjustedTimes = ServerProxy.AdjustedTimeExists;

        // UPS_Id is read here, so it has to hold the online id before this runs; left unset, it is
        // 0.
        if (_online)
            ups.UPS_ExternalId = Util.GetKeyFromId(OFF_Id, this.UPS_Id);

        UnknownPackageScan = ups;

        if (addObjectsToDataContainerForSync)
        {
            this.ObjectsAddedToDataContainerForSync = true;
            this.ServerProxy.DataContainer.UnknownPackageScans.Add(ups);
        }

        return true;
    }

    /// <summary>
    /// Follows the same flow as AddPackageScan for a found shipment: it links the record to the
    /// local shipment or queues it as pending with the online shipment key.
    /// </summary>
    private bool AddShipmentScan(ScanHandler scanHandler, bool addObjectsToDataContainerForSync, int OFF_Id, Cyritia.Main.Mobile.SyncData.ResourceStatusLog rsl)
    {
        if (ShipmentScan != null)
        {
            return false;
        }

        // Create shipment scan object
        var shs = new ShipmentScan();

        // As with packages, a Shipment that isn't a SyncData.Shipment casts to null and takes the
        // online branch.
        shs.Shipment = this.Shipment as Cyritia.Main.Mobile.SyncData.Shipment;
        shs.OFF_Id = OFF_Id;
        shs.SHL_Departure = scanHandler.IsDeparture();
        shs.SHL_Undo = UndoScan;
        shs.SHL_HUB_Id = scanHandler.HUB_Id;
        shs.SHL_RES_OFF_Id = rsl.OFF_Id;
        shs.SHL_RES_Id = rsl.RSL_RES_Id;
        shs.SHL_VHC_OFF_Id = rsl.OFF_Id;
        shs.SHL_VHC_Id = rsl.RSL_VHC_Id;
        shs.SHL_LogTime = this.ServerProxy.AdjustedTime;
        shs.AdjustedTimes = ServerProxy.AdjustedTimeExists;
        shs.SHL_Comment = ScanComment;

        // SHL_SHI_Id keeps its default when there is no local shipment or its SHI_Id is 0.
        if (this.Shipment != null && this.Shipment.SHI_Id != 0)
            shs.SHL_SHI_Id = Shipment.SHI_Id;

        if (_online && OnlineFreightBillScans != null && OnlineFreightBillScans.Count > 0)
        {
            shs.SHL_ExternalId = Util.GetKeyFromId(OFF_Id, OnlineFreightBillScans[0]);
        }

        // Add shipment scan to shipment and clear its cache so that these scans are included in report
        if (shs.Shipment != null)
        {
            shs.Shipment.ShipmentScans.Add(shs);
            shs.Shipment.ClearScanStatusCache(true);
        }
        else if (OnlineDeliveryOrPackage != null) // If this is not a pickup for a local Shipment
        {
            shs.ExternalShipmentId = Util.GetKeyFromId(OnlineDeliveryOrPackage.OFF_Id, OnlineDeliveryOrPackage.SHI_Id);
            ServerProxy.DataContainer.PendingShipmentScans.Add(shs);
        }

        // Save reference to created shipment scan
        ShipmentScan = shs;

        if (addObjectsToDataContainerForSync)
        {
            this.ObjectsAddedToDataContainerForSync = true;
            this.ServerProxy.DataContainer.ShipmentScans.Add(shs);
        }

        return true;
    }

    /// <summary>
    /// The unknown shipment counterpart of AddUnknownPackageScan. The scanned text is stored as the
    /// freight bill.
    /// </summary>
    private bool AddUnknownShipmentScan(ScanHandler scanHandler, bool addObjectsToDataContainerForSync, int OFF_Id, Cyritia.Main.Mobile.SyncData.ResourceStatusLog rsl)
    {
        if (UnknownShipmentScan != null)
        {
            return false;
        }

        var uss = new UnknownShipmentScan();

        uss.OFF_Id = OFF_Id;
        uss.USS_Departure = scanHandler.IsDeparture();
        uss.USS_Undo = UndoScan;
        uss.USS_HUB_Id = scanHandler.HUB_Id;
        uss.USS_RES_OFF_Id = rsl.OFF_Id;
        uss.USS_RES_Id = rsl.RSL_RES_Id;
        uss.USS_VHC_OFF_Id = rsl.OFF_Id;
        uss.USS_VHC_Id = rsl.RSL_VHC_Id;

        // Forces the departure flag in the same way as for unknown packages.
        if (scanHandler.ScanDirectionType == ScanDirectionType.Departure)
        {
            uss.USS_Departure = true;
        }

        uss.USS_FreightBill = ScanText;
        uss.USS_Comment = ScanComment;        
        uss.USS_LogTime = this.ServerProxy.AdjustedTime;
        uss.AdjustedTimes = ServerProxy.AdjustedTimeExists;
        if (_online)
        {
            // UFS_Id is 0 unless it was set before this call.
            uss.USS_ExternalId = Util.GetKeyFromId(OFF_Id, this.UFS_Id);
        }

        UnknownShipmentScan = uss;

        if (addObjectsToDataContainerForSync)
        {
            this.ObjectsAddedToDataContainerForSync = true;
            this.ServerProxy.DataContainer.UnknownShipmentScans.Add(uss);
        }

        return true;
    }

    /// <summary>
    /// An overload taking a DataMobile.Shipment, not an override of object.Equals. It matches by
    /// reference first, then by the external shipment key.
    /// </summary>
    public bool Equals(DataMobile.Shipment shipment)
    {
        if(shipment == null)
        {
            return false;
        }

        if(this.Shipment == shipment)
        {
            return true;
        }
        
        // SHI_ExternalId is built from online data and is not empty even when that data is absent,
        // so it is compared only when online data exists.
        if(OnlineDeliveryOrPackage != null && !SHI_ExternalId.Equals("") && SHI_ExternalId.Equals(shipment.SHI_ExternalId))
        {
            return true;
        }

        return false;
    }
}
