/*
 * Writes one shipment and its child records into the BinarySerializer as a single table. It opens
 * the table and writes the basic table data. When the shipment reports changes, it writes each
 * field under a numeric id. It then hands the serializer to the nested addresses and child
 * collections, writes the change records and closes the table. Which child collections are written
 * depends on the SerializeMethod and on the device's OS and version. In FileDiff mode two flags
 * record what has already gone to file, so a later FileDiff pass can skip the shipment entirely.
 */
using NodaTime;

namespace Cyritia.Main.Mobile.SyncData
{
    public partial class Shipment : SyncBase
    {
        /// <summary>
        /// includeAllFixed is accepted but not read in this method. includeAllDynamic and os are
        /// passed through unchanged to every field write and every child call.
        /// </summary>
        public void SerializeV2(BinarySerializer bs, bool includeAllDynamic, bool includeAllFixed, SerializeMethod method, DeviceInformation os)
        {
            // A FileDiff pass returns before touching the serializer only when both flags are
            // already set. SerializedToFile is set at the end of the field block and
            // ChildrenSerializedToFile at the end of this method. A FileDiff pass in which
            // HasChanges was false sets only the second flag, so the next FileDiff pass still
            // writes the table.
            if (method == SerializeMethod.FileDiff && ChildrenSerializedToFile && SerializedToFile)
                return;
            // The starting position and item count are saved so the end of the method can tell
            // whether anything was counted between here and the table end, and rewind if not.
            long pos = bs.Position;
            long items = bs.DataItemsSerialized;
            SerializeV2StartTable(bs);
            SerializeV2BasicTableData(bs, includeAllDynamic);
            // Only for ToServer, and only when there are POD children, their changes are pushed up
            // into the shipment. This runs before the HasChanges check below, so the registration
            // can affect that check in the same pass.
            if (method == SerializeMethod.ToServer && _shipmentPod.Count > 0)
            {
                // Collects whether any POD record has changes. With no changed PODs nothing is
                // registered and the shipment's own change state decides alone.
                bool podHasChanges = false;
                foreach (ShipmentPod d in _shipmentPod)
                    podHasChanges |= d.HasChanges(method, includeAllDynamic);
                // Field 56 is the id under which SHI_ExternalId is written further down. The
                // current _SHI_ExternalId value is registered with it.
                if (podHasChanges)
                    RegisterChange(56, _SHI_ExternalId, "SerializeV2");
            }
            // The field block runs only when the shipment has changes for this method. Each call
            // passes a field id, the current value and a default. Defaults are 0, "", false, 9999
            // or null, and the date overloads take os instead of a default. Ids are not in
            // ascending order; the number with each value is its id, independent of where the call
            // sits.
            if (HasChanges(method, includeAllDynamic))
            {
                // The five Clear…List flags under ids 81 to 85 are written ahead of all other
                // fields, each with a default of false.
                SerializeV2Data(bs, 82, ClearShipmentAddServiceTypeList, false, includeAllDynamic);
                SerializeV2Data(bs, 83, ClearShipmentArticleList, false, includeAllDynamic);
                SerializeV2Data(bs, 81, ClearShipmentPodSuggestionList, false, includeAllDynamic);
                SerializeV2Data(bs, 84, ClearShipmentProjectList, false, includeAllDynamic);
                SerializeV2Data(bs, 85, ClearShipmentQueryList, false, includeAllDynamic);
                // Numeric foreign-key style values from here on use 0 as their default.
                SerializeV2Data(bs, 1, SHI_DEL_Id_Consignment, 0, includeAllDynamic);
                SerializeV2Data(bs, 2, SHI_ADR_Id_From, 0, includeAllDynamic);
                SerializeV2Data(bs, 3, SHI_ADR_Id_To, 0, includeAllDynamic);
                SerializeV2Data(bs, 4, SHI_ADR_Id_DeliveryFrom, 0, includeAllDynamic);
                SerializeV2Data(bs, 5, SHI_ADR_Id_DeliveryTo, 0, includeAllDynamic);
                SerializeV2Data(bs, 6, SHI_SMT_Id, 0, includeAllDynamic);
                SerializeV2Data(bs, 7, SHI_RES_OFF_Id, 0, includeAllDynamic);
                SerializeV2Data(bs, 8, SHI_RES_Id, 0, includeAllDynamic);
                SerializeV2Data(bs, 9, SHI_VHC_OFF_Id, 0, includeAllDynamic);
                SerializeV2Data(bs, 10, SHI_VHC_Id, 0, includeAllDynamic);
                SerializeV2Data(bs, 109, SHI_VHC_Id_Trailer, 0, includeAllDynamic);
                SerializeV2Data(bs, 11, SHI_SHS_Id, 0, includeAllDynamic);
                SerializeV2Data(bs, 105, SHI_TFR_Id, 0, includeAllDynamic);
                // Both address indexes use 9999 as their default rather than 0, unlike the other
                // numeric fields.
                SerializeV2Data(bs, 12, SHI_AddressIndexFrom, 9999, includeAllDynamic);
                SerializeV2Data(bs, 13, SHI_AddressIndexTo, 9999, includeAllDynamic);
                // Date and time values use an overload that takes the DeviceInformation instead of
                // a default value, so the write can depend on the target device.
                SerializeV2Data(bs, 14, SHI_OrderDate, includeAllDynamic, os);
                SerializeV2Data(bs, 15, SHI_ShipmentDate, includeAllDynamic, os);
                SerializeV2Data(bs, 16, SHI_EarliestPickupTime, includeAllDynamic, os);
                SerializeV2Data(bs, 17, SHI_LatestPickupTime, includeAllDynamic, os);
                SerializeV2Data(bs, 18, SHI_EarliestDeliveryTime, includeAllDynamic, os);
                SerializeV2Data(bs, 19, SHI_LatestDeliveryTime, includeAllDynamic, os);
                SerializeV2Data(bs, 114, SHI_EstimatedPickupTime, includeAllDynamic, os);
                SerializeV2Data(bs, 98, SHI_EstimatedDeliveryTime, includeAllDynamic, os);
                SerializeV2Data(bs, 115, SHI_AutomaticEstimatedPickupTime, includeAllDynamic, os);
                SerializeV2Data(bs, 116, SHI_AutomaticEstimatedDeliveryTime, includeAllDynamic, os);
                SerializeV2Data(bs, 102, SHI_LastDepartureScanTime, includeAllDynamic, os);
                // From id 124 the date-time values are interleaved with pairs of numeric TTY ids.
                // Each pair is written right after its date-time, for example 124 then 125 and
                // 126.
                SerializeV2Data(bs, 124, SHI_LatestDeliveryDateTime, includeAllDynamic, os);
                SerializeV2Data(bs, 125, SHI_LatestDeliveryDateTTY_Id, 0, includeAllDynamic);
                SerializeV2Data(bs, 126, SHI_LatestDeliveryTimeTTY_Id, 0, includeAllDynamic);
                SerializeV2Data(bs, 127, SHI_EarliestDeliveryDateTime, includeAllDynamic, os);
                SerializeV2Data(bs, 128, SHI_EarliestDeliveryDateTTY_Id, 0, includeAllDynamic);
                SerializeV2Data(bs, 129, SHI_EarliestDeliveryTimeTTY_Id, 0, includeAllDynamic);
                SerializeV2Data(bs, 130, SHI_LatestPickUpDateTime, includeAllDynamic, os);
                SerializeV2Data(bs, 131, SHI_LatestPickUpDateTTY_Id, 0, includeAllDynamic);
                SerializeV2Data(bs, 132, SHI_LatestPickUpTimeTTY_Id, 0, includeAllDynamic);
                SerializeV2Data(bs, 133, SHI_EarliestPickUpDateTime, includeAllDynamic, os);
                SerializeV2Data(bs, 134, SHI_EarliestPickUpDateTTY_Id, 0, includeAllDynamic);
                SerializeV2Data(bs, 135, SHI_EarliestPickUpTimeTTY_Id, 0, includeAllDynamic);
                SerializeV2Data(bs, 139, SHI_TRA_Id, 0, includeAllDynamic);
                SerializeV2Data(bs, 140, DEL_TRA_Id, 0, includeAllDynamic);
                // Text fields from here on are written with an empty-string default.
                SerializeV2Data(bs, 20, SHI_Customer, "", includeAllDynamic);
                SerializeV2Data(bs, 21, SHI_CustomerId, "", includeAllDynamic);
                SerializeV2Data(bs, 22, SHI_CustomerCode, "", includeAllDynamic);
                SerializeV2Data(bs, 73, SHI_CustomerPhone1, "", includeAllDynamic);
                SerializeV2Data(bs, 123, SHI_CustomerPhone2, "", includeAllDynamic);
                SerializeV2Data(bs, 104, SHI_CustomerNumber, "", includeAllDynamic);
                SerializeV2Data(bs, 23, SHI_CustomerReference, "", includeAllDynamic);
                SerializeV2Data(bs, 119, SHI_CustomerReferencePhone, "", includeAllDynamic);
                SerializeV2Data(bs, 120, SHI_CustomerReferenceMobilePhone, "", includeAllDynamic);
                SerializeV2Data(bs, 24, SHI_ServiceType, "", includeAllDynamic);
                SerializeV2Data(bs, 25, SHI_ServiceTypeCode, "", includeAllDynamic);
                SerializeV2Data(bs, 26, SHI_VehicleType, "", includeAllDynamic);
                SerializeV2Data(bs, 27, SHI_VehicleTypeCode, "", includeAllDynamic);
                SerializeV2Data(bs, 28, SHI_ProjectCode, "", includeAllDynamic);
                SerializeV2Data(bs, 29, SHI_Products, "", includeAllDynamic);
                SerializeV2Data(bs, 30, SHI_FreightBill, "", includeAllDynamic);
                SerializeV2Data(bs, 31, SHI_ProjectNumber, "", includeAllDynamic);
                SerializeV2Data(bs, 32, SHI_CustomerProject, "", includeAllDynamic);
                SerializeV2Data(bs, 136, SHI_CustomerProjectCode, "", includeAllDynamic);
                SerializeV2Data(bs, 97, SHI_CustomerProjectDescr, "", includeAllDynamic);
                SerializeV2Data(bs, 33, SHI_GoodsType, "", includeAllDynamic);
                SerializeV2Data(bs, 34, SHI_SenderReference, "", includeAllDynamic);
                SerializeV2Data(bs, 35, SHI_ReceiverReference, "", includeAllDynamic);
                SerializeV2Data(bs, 99, SHI_ROU_Name, "", includeAllDynamic);
                SerializeV2Data(bs, 36, SHI_TimeMinutes, 0, includeAllDynamic);
                SerializeV2Data(bs, 37, SHI_DistanceKM, 0, includeAllDynamic);
                SerializeV2Data(bs, 38, SHI_OdometerStart, 0, includeAllDynamic);
                SerializeV2Data(bs, 39, SHI_OdometerEnd, 0, includeAllDynamic);
                // These two DEL_CNT flags, ids 155 and 157, sit between the odometer and volume
                // values even though their ids are much higher.
                SerializeV2Data(bs, 155, DEL_CNT_CreateNewAddresses, false, includeAllDynamic);
                SerializeV2Data(bs, 157, DEL_CNT_ConsignmentShipmentsShareUpdate, false, includeAllDynamic);
                SerializeV2Data(bs, 40, SHI_Volume, 0, includeAllDynamic);
                SerializeV2Data(bs, 41, SHI_Area, 0, includeAllDynamic);
                SerializeV2Data(bs, 42, SHI_LoadMeter, 0, includeAllDynamic);
                SerializeV2Data(bs, 43, SHI_Weight, 0, includeAllDynamic);
                SerializeV2Data(bs, 44, SHI_ExtraDimension1, 0, includeAllDynamic);
                SerializeV2Data(bs, 45, SHI_ExtraDimension2, 0, includeAllDynamic);
                SerializeV2Data(bs, 46, SHI_ExtraDimension3, 0, includeAllDynamic);
                SerializeV2Data(bs, 47, SHI_ExtraDimension4, 0, includeAllDynamic);
                SerializeV2Data(bs, 48, SHI_ExtraDimension5, 0, includeAllDynamic);
                SerializeV2Data(bs, 87, SHI_CalculatedVolume, 0, includeAllDynamic);
                SerializeV2Data(bs, 88, SHI_CalculatedArea, 0, includeAllDynamic);
                SerializeV2Data(bs, 89, SHI_CalculatedLoadMeter, 0, includeAllDynamic);
                SerializeV2Data(bs, 90, SHI_CalculatedWeight, 0, includeAllDynamic);
                SerializeV2Data(bs, 91, SHI_CalculatedExtraDimension1, 0, includeAllDynamic);
                SerializeV2Data(bs, 92, SHI_CalculatedExtraDimension2, 0, includeAllDynamic);
                SerializeV2Data(bs, 93, SHI_CalculatedExtraDimension3, 0, includeAllDynamic);
                SerializeV2Data(bs, 94, SHI_CalculatedExtraDimension4, 0, includeAllDynamic);
                SerializeV2Data(bs, 95, SHI_CalculatedExtraDimension5, 0, includeAllDynamic);
                SerializeV2Data(bs, 49, SHI_FuelUsageStart, 0, includeAllDynamic);
                SerializeV2Data(bs, 50, SHI_FuelUsageEnd, 0, includeAllDynamic);
                SerializeV2Data(bs, 51, SHI_Packages, 0, includeAllDynamic);
                SerializeV2Data(bs, 96, SHI_CalculatedPackages, 0, includeAllDynamic);
                SerializeV2Data(bs, 68, SHI_Order, 0, includeAllDynamic);
                SerializeV2Data(bs, 75, SHI_ExtraId1, "", includeAllDynamic);
                SerializeV2Data(bs, 76, SHI_ExtraId2, "", includeAllDynamic);
                SerializeV2Data(bs, 77, SHI_ExtraId3, "", includeAllDynamic);
                SerializeV2Data(bs, 78, SHI_ExtraId4, "", includeAllDynamic);
                SerializeV2Data(bs, 79, SHI_ExtraId5, "", includeAllDynamic);
                SerializeV2Data(bs, 103, SHI_DEL_ExternalId, "", includeAllDynamic);
                SerializeV2Data(bs, 52, SHI_ExternalMessage, "", includeAllDynamic);
                SerializeV2Data(bs, 106, SHI_TimeFailureComment, "", includeAllDynamic);
                SerializeV2Data(bs, 53, SHI_Message, "", includeAllDynamic);
                SerializeV2Data(bs, 69, SHI_MessageExtra, "", includeAllDynamic);
                SerializeV2Data(bs, 54, SHI_SenderInstruction, "", includeAllDynamic);
                SerializeV2Data(bs, 55, SHI_DriverMessage, "", includeAllDynamic);
                SerializeV2Data(bs, 57, SHI_ConsignmentExternalId, "", includeAllDynamic);
                SerializeV2Data(bs, 58, SHI_ShipmentId, "", includeAllDynamic);
                SerializeV2Data(bs, 59, SHI_DEL_Id, "", includeAllDynamic);
                SerializeV2Data(bs, 70, SHI_OrderPrice, "", includeAllDynamic);
                SerializeV2Data(bs, 71, SHI_OrderReceiver, "", includeAllDynamic);
                SerializeV2Data(bs, 72, SHI_DeliveryOptions, "", includeAllDynamic);
                SerializeV2Data(bs, 122, SHI_DeliveryOptionNames, "", includeAllDynamic);
                SerializeV2Data(bs, 74, SHI_OrderGuid, "", includeAllDynamic);
                SerializeV2Data(bs, 60, SHI_Locked, false, includeAllDynamic);
                SerializeV2Data(bs, 86, SHI_RequireAddressUpdate, false, includeAllDynamic);
                SerializeV2Data(bs, 80, SHI_IsConsignment, false, includeAllDynamic);
                SerializeV2Data(bs, 61, SHI_PodNameMandatory, false, includeAllDynamic);
                SerializeV2Data(bs, 62, SHI_PodSignatureMandatory, false, includeAllDynamic);
                SerializeV2Data(bs, 117, SHI_PodPictureMandatory, false, includeAllDynamic);
                SerializeV2Data(bs, 63, SHI_PodRemarkMandatory, false, includeAllDynamic);
                SerializeV2Data(bs, 121, SHI_PodCommentMandatory, false, includeAllDynamic);
                SerializeV2Data(bs, 138, SHI_PodLockMainPodType, false, includeAllDynamic);
                SerializeV2Data(bs, 118, SHI_AllowDeliveryNotHome, false, includeAllDynamic);
                SerializeV2Data(bs, 101, SHI_CustomerDefaultPOT, 0, includeAllDynamic);
                SerializeV2Data(bs, 100, SHI_PLI_Id, 0, includeAllDynamic);
                SerializeV2Data(bs, 137, SHI_PLI_Id_Parent, 0, includeAllDynamic);
                // SHI_ExternalId is written under id 56, the same id registered as changed when
                // POD children have changes.
                SerializeV2Data(bs, 56, SHI_ExternalId, "", includeAllDynamic);
                SerializeV2Data(bs, 64, SAS_ShortId, 0, includeAllDynamic);
                SerializeV2Data(bs, 65, SHS_Completed, false, includeAllDynamic);
                SerializeV2Data(bs, 66, SAS_Revoked, false, includeAllDynamic);
                SerializeV2Data(bs, 67, SAS_RevokedConfirmed, false, includeAllDynamic);
                SerializeV2Data(bs, 108, SHI_CustomerForceDamageOnDelay, false, includeAllDynamic);
                SerializeV2Data(bs, 145, SHI_BlockDeliveryScanningWrongShipment, false, includeAllDynamic);
                SerializeV2Data(bs, 107, SHI_CustomerForceDelayReasonOnDelay, false, includeAllDynamic);
                SerializeV2Data(bs, 110, SHI_TrailerName, "", includeAllDynamic);
                SerializeV2Data(bs, 111, SHI_TrailerNumber, "", includeAllDynamic);
                SerializeV2Data(bs, 112, SHI_TrailerRegNr, "", includeAllDynamic);
                SerializeV2Data(bs, 113, SHI_TrailerSupplier, "", includeAllDynamic);
                SerializeV2Data(bs, 141, SHI_TRA_Name, "", includeAllDynamic);
                SerializeV2Data(bs, 142, DEL_TRA_Name, "", includeAllDynamic);
                SerializeV2Data(bs, 143, SHI_TRA_Code, "", includeAllDynamic);
                SerializeV2Data(bs, 144, DEL_TRA_Code, "", includeAllDynamic);
                SerializeV2Data(bs, 152, SHI_WarnIfEarlyPickup, false, includeAllDynamic);
                SerializeV2Data(bs, 146, SHI_FBO_Descr, "", includeAllDynamic);
                SerializeV2Data(bs, 147, SHI_FBO_Cost, 0, includeAllDynamic);
                SerializeV2Data(bs, 148, SHI_FBO_FBT, "", includeAllDynamic);
                SerializeV2Data(bs, 149, SHI_FDE_Name, "", includeAllDynamic);
                // The departure and arrival times for the FBO fields also go through the
                // device-aware date overload.
                SerializeV2Data(bs, 150, SHI_FBO_DepartureDateTime, includeAllDynamic, os);
                SerializeV2Data(bs, 151, SHI_FBO_ArrivalDateTime, includeAllDynamic, os);
                SerializeV2Data(bs, 154, DEL_CNT_Id, 0, includeAllDynamic);
                // This is the only field in the block written with a null default.
                SerializeV2Data(bs, 153, SHI_ServiceTypeAllowAddPackage, null, includeAllDynamic);
                // Marking the shipment's own fields as written to file happens only inside the
                // changed branch. An unchanged shipment therefore never sets SerializedToFile
                // here.
                if (method == SerializeMethod.FileDiff)
                    SerializedToFile = true;
            }
            // Each nested address writes itself into the same serializer, so its data ends up
            // inside this shipment's table. Addresses that are null are skipped.
            if (_addressFrom != null)
                _addressFrom.SerializeV2(bs, method, includeAllDynamic, os);
            if (_addressTo != null)
                _addressTo.SerializeV2(bs, method, includeAllDynamic, os);
            // The delivery addresses are written only when they are set and not equal to the
            // corresponding pickup-side address. This keeps one object shared by both roles from
            // being written twice.
            if (_deliveryAddressFrom != null && _deliveryAddressFrom != _addressFrom)
                _deliveryAddressFrom.SerializeV2(bs, method, includeAllDynamic, os);
            if (_deliveryAddressTo != null && _deliveryAddressTo != _addressTo)
                _deliveryAddressTo.SerializeV2(bs, method, includeAllDynamic, os);
            // These child collections are written for every method and whether or not the shipment
            // itself had changes. Each child's own SerializeV2 decides what it emits.
            foreach (ShipmentAddService d in _shipmentAddService)
                d.SerializeV2(bs, method, includeAllDynamic, os);
            foreach (ShipmentDamage d in _shipmentDamage)
                d.SerializeV2(bs, method, includeAllDynamic, os);
            foreach (ShipmentStatusLog d in _shipmentStatusLog)
                d.SerializeV2(bs, method, includeAllDynamic, os);
            foreach (ShipmentChange d in _shipmentChange)
                d.SerializeV2(bs, method, includeAllDynamic, os);
            foreach (Attachment d in _shipmentAttachment)
                d.SerializeV2(bs, method, includeAllDynamic, os);
            foreach (ShipmentPackage d in _shipmentPackage)
                d.SerializeV2(bs, method, includeAllDynamic, os);
            foreach (ContainerItem d in _shipmentContainerItem)
                d.SerializeV2(bs, method, includeAllDynamic, os);
            foreach (LooseItem d in _shipmentLooseItem)
                d.SerializeV2(bs, method, includeAllDynamic, os);
            foreach (Lock d in _shipmentLock)
                d.SerializeV2(bs, method, includeAllDynamic, os);
            // POD records are serialized here for every method, after the earlier ToServer loop
            // has only inspected them for changes.
            foreach (ShipmentPod d in _shipmentPod)
                d.SerializeV2(bs, method, includeAllDynamic, os);
            foreach (ShipmentPriceItem d in _shipmentPriceItem)
                d.SerializeV2(bs, method, includeAllDynamic, os);
            // Query children are skipped for two device versions only: Android 1.0 with a build
            // below 31, and iOS 1.0 build 0. For example, Android 1.0.30 fails every test in the
            // first condition and is skipped. Android 1.0.31 passes on Build >= 31, and Android
            // 2.0.5 passes on Major != 1. Any Android device passes the second condition because
            // its Os is not iOS.
            if (os.Os != DeviceOperatingSystem.Android || os.Major != 1 || os.Minor != 0 || os.Build >= 31)
                if (os.Os != DeviceOperatingSystem.iOS || os.Major != 1 || os.Minor != 0 || os.Build >= 1)
                    foreach (ShipmentQuery d in _shipmentQuery)
                        d.SerializeV2(bs, method, includeAllDynamic, os);
            // The remaining collections are written only when serializing from the server or to a
            // file. A ToServer pass skips all of them and falls straight through to the change
            // records.
            switch (method)
            {
                case SerializeMethod.FromServer:
                case SerializeMethod.File:
                case SerializeMethod.FileDiff:
                    // The add-service types, articles, POD types, POD suggestions, statuses and
                    // consignment addresses follow in a fixed order inside this case.
                    foreach (ShipmentAddServiceType d in _shipmentAddServiceType)
                        d.SerializeV2(bs, method, includeAllDynamic, os);
                    foreach (ShipmentArticle d in _shipmentArticle)
                        d.SerializeV2(bs, method, includeAllDynamic, os);
                    foreach (ShipmentPodType d in _shipmentPodType)
                        d.SerializeV2(bs, method, includeAllDynamic, os);
                    foreach (ShipmentPodSuggestion d in _shipmentPodSuggestion)
                        d.SerializeV2(bs, method, includeAllDynamic, os);
                    foreach (ShipmentStatus d in _shipmentStatus)
                        d.SerializeV2(bs, method, includeAllDynamic, os);
                    foreach (ShipmentConsignmentAddress d in _shipmentConsignmentAddress)
                        d.SerializeV2(bs, method, includeAllDynamic, os);
                    // Projects use the same Android 1.0 build 31 and iOS 1.0 build 1 gate as the
                    // queries above. An old client excluded there receives neither queries nor
                    // projects.
                    if (os.Os != DeviceOperatingSystem.Android || os.Major != 1 || os.Minor != 0 || os.Build >= 31)
                        if (os.Os != DeviceOperatingSystem.iOS || os.Major != 1 || os.Minor != 0 || os.Build >= 1)
                            foreach (ShipmentProject d in _shipmentProject)
                                d.SerializeV2(bs, method, includeAllDynamic, os);
                    break;
            }
            // Change records go out after all child tables and before the table end.
            // SerializeChanges receives the method and device information but not
            // includeAllDynamic.
            SerializeChanges(bs, method, os);
            SerializeV2EndTable(bs);
            // If the DataItemsSerialized counter did not move since the start, the position is
            // reset to where this table began. The next write to the serializer then starts at
            // that point. This covers the case where neither the fields, the children nor the
            // change records counted any item.
            if (bs.DataItemsSerialized == items)
                bs.Position = pos;
            // The children flag is set only after every child and the change records have been
            // processed in a FileDiff pass. It is set even when the shipment's own fields were
            // unchanged.
            if (method == SerializeMethod.FileDiff)
                ChildrenSerializedToFile = true;
        }
    }
}
