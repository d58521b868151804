/*
 * Applies values received from a sync to a shipment one property at a time, and walks the
 * shipment's addresses and child collections to collect or clear their pending change records.
 * DeserializeV2 maps a numeric property id to one field, mostly by a direct cast of the boxed
 * value. A few ids act as commands that empty a child list, and one records a revoked-to-unrevoked
 * transition. ClearChanges and GetChanges share one traversal: the base object first, then the
 * four address references, then each child collection in a fixed order. Both skip a delivery
 * address that is the same object as the matching pickup or drop address, so a shared address is
 * visited only once.
 */
using System.Collections.Generic;
using System.Linq;

namespace Cyritia.Main.Mobile.SyncData;

public partial class Shipment : SyncBase
{
    /// <summary>
    /// Called once per incoming property with its number and boxed value. Each case writes exactly
    /// one member, or runs one clear command. The runtime type of data must match the cast in its
    /// case: unboxing needs the exact boxed type, so an int id sent as a boxed long, or a decimal
    /// sent as a boxed double, throws InvalidCastException.
    /// </summary>
    protected override void DeserializeV2(int propertyNumber, object data, DeviceInformation os) {
        // A null value leaves the current field untouched, so this path can never reset a property
        // to null. For the same reason, the nullable casts further down always receive a non-null
        // value.
        if (data == null) { return; }
        // The raw int is converted to the enum without validation. A number that matches no case
        // falls out of the switch, so unknown properties are ignored rather than rejected.
        switch ((PropertyNumbers)propertyNumber) {
            // All id fields in this run are unboxed as Int32. A value boxed as any other integer
            // type fails the cast even if it would fit.
            case PropertyNumbers.SHI_DEL_Id_Consignment: SHI_DEL_Id_Consignment = (int)data; break;
            case PropertyNumbers.SHI_ADR_Id_From: SHI_ADR_Id_From = (int)data; break;
            case PropertyNumbers.SHI_ADR_Id_To: SHI_ADR_Id_To = (int)data; break;
            case PropertyNumbers.SHI_ADR_Id_DeliveryFrom: SHI_ADR_Id_DeliveryFrom = (int)data; break;
            case PropertyNumbers.SHI_ADR_Id_DeliveryTo: SHI_ADR_Id_DeliveryTo = (int)data; break;
            case PropertyNumbers.SHI_SMT_Id: SHI_SMT_Id = (int)data; break;
            case PropertyNumbers.SHI_RES_OFF_Id: SHI_RES_OFF_Id = (int)data; break;
            case PropertyNumbers.SHI_RES_Id: SHI_RES_Id = (int)data; break;
            case PropertyNumbers.SHI_VHC_OFF_Id: SHI_VHC_OFF_Id = (int)data; break;
            case PropertyNumbers.SHI_VHC_Id: SHI_VHC_Id = (int)data; break;
            case PropertyNumbers.SHI_VHC_Id_Trailer: SHI_VHC_Id_Trailer = (int)data; break;
            case PropertyNumbers.SHI_SHS_Id: SHI_SHS_Id = (int)data; break;
            case PropertyNumbers.SHI_TFR_Id: SHI_TFR_Id = (int)data; break;
            case PropertyNumbers.SHI_TRA_Id: SHI_TRA_Id = (int)data; break;
            case PropertyNumbers.DEL_TRA_Id: DEL_TRA_Id = (int)data; break;
            // Strings use a reference cast, so any non-string value throws InvalidCastException.
            // An empty string is stored as it arrives.
            case PropertyNumbers.SHI_TRA_Name: SHI_TRA_Name = (string)data; break;
            case PropertyNumbers.DEL_TRA_Name: DEL_TRA_Name = (string)data; break;
            case PropertyNumbers.SHI_TRA_Code: SHI_TRA_Code = (string)data; break;
            case PropertyNumbers.DEL_TRA_Code: DEL_TRA_Code = (string)data; break;
            case PropertyNumbers.SHI_AddressIndexFrom: SHI_AddressIndexFrom = (int)data; break;
            case PropertyNumbers.SHI_AddressIndexTo: SHI_AddressIndexTo = (int)data; break;
            // Date and time values go through NewDateIfNull rather than a direct cast, so their
            // conversion is governed by that helper. The helper is still never handed null,
            // because of the early return above.
            case PropertyNumbers.SHI_OrderDate: SHI_OrderDate = NewDateIfNull(data); break;
            case PropertyNumbers.SHI_ShipmentDate: SHI_ShipmentDate = NewDateIfNull(data); break;
            case PropertyNumbers.SHI_EarliestPickupTime: SHI_EarliestPickupTime = NewDateIfNull(data); break;
            case PropertyNumbers.SHI_LatestPickupTime: SHI_LatestPickupTime = NewDateIfNull(data); break;
            case PropertyNumbers.SHI_EarliestDeliveryTime: SHI_EarliestDeliveryTime = NewDateIfNull(data); break;
            case PropertyNumbers.SHI_LatestDeliveryTime: SHI_LatestDeliveryTime = NewDateIfNull(data); break;
            case PropertyNumbers.SHI_EstimatedPickupTime: SHI_EstimatedPickupTime = NewDateIfNull(data); break;
            case PropertyNumbers.SHI_EstimatedDeliveryTime: SHI_EstimatedDeliveryTime = NewDateIfNull(data); break;
            case PropertyNumbers.SHI_AutomaticEstimatedPickupTime: SHI_AutomaticEstimatedPickupTime = NewDateIfNull(data); break;
            case PropertyNumbers.SHI_AutomaticEstimatedDeliveryTime: SHI_AutomaticEstimatedDeliveryTime = NewDateIfNull(data); break;
            case PropertyNumbers.SHI_LastDepartureScanTime: SHI_LastDepartureScanTime = NewDateIfNull(data); break;
            case PropertyNumbers.SHI_LatestDeliveryDateTime: SHI_LatestDeliveryDateTime = NewDateIfNull(data); break;
            // These id fields are interleaved with the date fields they sit beside, but each one
            // is a plain Int32 unbox. They are independent of NewDateIfNull.
            case PropertyNumbers.SHI_LatestDeliveryDateTTY_Id: SHI_LatestDeliveryDateTTY_Id = (int)data; break;
            case PropertyNumbers.SHI_LatestDeliveryTimeTTY_Id: SHI_LatestDeliveryTimeTTY_Id = (int)data; break;
            case PropertyNumbers.SHI_EarliestDeliveryDateTime: SHI_EarliestDeliveryDateTime = NewDateIfNull(data); break;
            case PropertyNumbers.SHI_EarliestDeliveryDateTTY_Id: SHI_EarliestDeliveryDateTTY_Id = (int)data; break;
            case PropertyNumbers.SHI_EarliestDeliveryTimeTTY_Id: SHI_EarliestDeliveryTimeTTY_Id = (int)data; break;
            case PropertyNumbers.SHI_LatestPickUpDateTime: SHI_LatestPickUpDateTime = NewDateIfNull(data); break;
            case PropertyNumbers.SHI_LatestPickUpDateTTY_Id: SHI_LatestPickUpDateTTY_Id = (int)data; break;
            case PropertyNumbers.SHI_LatestPickUpTimeTTY_Id: SHI_LatestPickUpTimeTTY_Id = (int)data; break;
            case PropertyNumbers.SHI_EarliestPickUpDateTime: SHI_EarliestPickUpDateTime = NewDateIfNull(data); break;
            case PropertyNumbers.SHI_EarliestPickUpDateTTY_Id: SHI_EarliestPickUpDateTTY_Id = (int)data; break;
            case PropertyNumbers.SHI_EarliestPickUpTimeTTY_Id: SHI_EarliestPickUpTimeTTY_Id = (int)data; break;
            // Customer, service and project texts are copied as they arrive. A later message for
            // the same property number simply overwrites the earlier value.
            case PropertyNumbers.SHI_Customer: SHI_Customer = (string)data; break;
            case PropertyNumbers.SHI_CustomerId: SHI_CustomerId = (string)data; break;
            case PropertyNumbers.SHI_CustomerCode: SHI_CustomerCode = (string)data; break;
            case PropertyNumbers.SHI_CustomerReference: SHI_CustomerReference = (string)data; break;
            case PropertyNumbers.SHI_CustomerReferencePhone: SHI_CustomerReferencePhone = (string)data; break;
            case PropertyNumbers.SHI_CustomerReferenceMobilePhone: SHI_CustomerReferenceMobilePhone = (string)data; break;
            case PropertyNumbers.SHI_ServiceType: SHI_ServiceType = (string)data; break;
            case PropertyNumbers.SHI_ServiceTypeCode: SHI_ServiceTypeCode = (string)data; break;
            case PropertyNumbers.SHI_VehicleType: SHI_VehicleType = (string)data; break;
            case PropertyNumbers.SHI_VehicleTypeCode: SHI_VehicleTypeCode = (string)data; break;
            case PropertyNumbers.SHI_ProjectCode: SHI_ProjectCode = (string)data; break;
            case PropertyNumbers.SHI_Products: SHI_Products = (string)data; break;
            case PropertyNumbers.SHI_FreightBill: SHI_FreightBill = (string)data; break;
            case PropertyNumbers.SHI_ProjectNumber: SHI_ProjectNumber = (string)data; break;
            case PropertyNumbers.SHI_CustomerProject: SHI_CustomerProject = (string)data; break;
            case PropertyNumbers.SHI_CustomerProjectCode: SHI_CustomerProjectCode = (string)data; break;
            case PropertyNumbers.SHI_CustomerProjectDescr: SHI_CustomerProjectDescr = (string)data; break;
            case PropertyNumbers.SHI_GoodsType: SHI_GoodsType = (string)data; break;
            case PropertyNumbers.SHI_SenderReference: SHI_SenderReference = (string)data; break;
            case PropertyNumbers.SHI_ReceiverReference: SHI_ReceiverReference = (string)data; break;
            case PropertyNumbers.SHI_TimeFailureComment: SHI_TimeFailureComment = (string)data; break;
            // Decimal fields require a boxed System.Decimal. An integer or double arriving here
            // throws instead of converting.
            case PropertyNumbers.SHI_TimeMinutes: SHI_TimeMinutes = (decimal)data; break;
            case PropertyNumbers.SHI_DistanceKM: SHI_DistanceKM = (decimal)data; break;
            case PropertyNumbers.SHI_OdometerStart: SHI_OdometerStart = (decimal)data; break;
            case PropertyNumbers.SHI_OdometerEnd: SHI_OdometerEnd = (decimal)data; break;
            // The nullable decimal casts accept a boxed decimal and wrap it. Because null was
            // filtered out above, these fields gain a value through this path but are never
            // cleared by it.
            case PropertyNumbers.SHI_Volume: SHI_Volume = (decimal?)data; break;
            case PropertyNumbers.SHI_Area: SHI_Area = (decimal?)data; break;
            case PropertyNumbers.SHI_LoadMeter: SHI_LoadMeter = (decimal?)data; break;
            case PropertyNumbers.SHI_Weight: SHI_Weight = (decimal?)data; break;
            case PropertyNumbers.SHI_ExtraDimension1: SHI_ExtraDimension1 = (decimal?)data; break;
            case PropertyNumbers.SHI_ExtraDimension2: SHI_ExtraDimension2 = (decimal?)data; break;
            case PropertyNumbers.SHI_ExtraDimension3: SHI_ExtraDimension3 = (decimal?)data; break;
            case PropertyNumbers.SHI_ExtraDimension4: SHI_ExtraDimension4 = (decimal?)data; break;
            case PropertyNumbers.SHI_ExtraDimension5: SHI_ExtraDimension5 = (decimal?)data; break;
            case PropertyNumbers.SHI_CalculatedVolume: SHI_CalculatedVolume = (decimal?)data; break;
            case PropertyNumbers.SHI_CalculatedArea: SHI_CalculatedArea = (decimal?)data; break;
            case PropertyNumbers.SHI_CalculatedLoadMeter: SHI_CalculatedLoadMeter = (decimal?)data; break;
            case PropertyNumbers.SHI_CalculatedWeight: SHI_CalculatedWeight = (decimal?)data; break;
            case PropertyNumbers.SHI_CalculatedExtraDimension1: SHI_CalculatedExtraDimension1 = (decimal?)data; break;
            case PropertyNumbers.SHI_CalculatedExtraDimension2: SHI_CalculatedExtraDimension2 = (decimal?)data; break;
            case PropertyNumbers.SHI_CalculatedExtraDimension3: SHI_CalculatedExtraDimension3 = (decimal?)data; break;
            case PropertyNumbers.SHI_CalculatedExtraDimension4: SHI_CalculatedExtraDimension4 = (decimal?)data; break;
            case PropertyNumbers.SHI_CalculatedExtraDimension5: SHI_CalculatedExtraDimension5 = (decimal?)data; break;
            case PropertyNumbers.SHI_FuelUsageStart: SHI_FuelUsageStart = (decimal)data; break;
            case PropertyNumbers.SHI_FuelUsageEnd: SHI_FuelUsageEnd = (decimal)data; break;
            // Package counts are Int32 unboxes, like the ids. No range check is made, so negative
            // counts are stored as sent.
            case PropertyNumbers.SHI_Packages: SHI_Packages = (int)data; break;
            case PropertyNumbers.SHI_CalculatedPackages: SHI_CalculatedPackages = (int)data; break;
            case PropertyNumbers.SHI_ExtraId1: SHI_ExtraId1 = (string)data; break;
            case PropertyNumbers.SHI_ExtraId2: SHI_ExtraId2 = (string)data; break;
            case PropertyNumbers.SHI_ExtraId3: SHI_ExtraId3 = (string)data; break;
            case PropertyNumbers.SHI_ExtraId4: SHI_ExtraId4 = (string)data; break;
            case PropertyNumbers.SHI_ExtraId5: SHI_ExtraId5 = (string)data; break;
            case PropertyNumbers.SHI_DEL_ExternalId: SHI_DEL_ExternalId = (string)data; break;
            case PropertyNumbers.SHI_ExternalMessage: SHI_ExternalMessage = (string)data; break;
            case PropertyNumbers.SHI_Message: SHI_Message = (string)data; break;
            case PropertyNumbers.SHI_MessageExtra: SHI_MessageExtra = (string)data; break;
            case PropertyNumbers.SHI_SenderInstruction: SHI_SenderInstruction = (string)data; break;
            case PropertyNumbers.SHI_DriverMessage: SHI_DriverMessage = (string)data; break;
            case PropertyNumbers.SHI_ExternalId: SHI_ExternalId = (string)data; break;
            case PropertyNumbers.SHI_ConsignmentExternalId: SHI_ConsignmentExternalId = (string)data; break;
            case PropertyNumbers.SHI_ShipmentId: SHI_ShipmentId = (string)data; break;
            case PropertyNumbers.SHI_DEL_Id: SHI_DEL_Id = (string)data; break;
            case PropertyNumbers.SHI_OrderPrice: SHI_OrderPrice = (string)data; break;
            case PropertyNumbers.SHI_OrderReceiver: SHI_OrderReceiver = (string)data; break;
            case PropertyNumbers.SHI_DeliveryOptions: SHI_DeliveryOptions = (string)data; break;
            case PropertyNumbers.SHI_DeliveryOptionNames: SHI_DeliveryOptionNames = (string)data; break;
            case PropertyNumbers.SHI_CustomerPhone1: SHI_CustomerPhone1 = (string)data; break;
            case PropertyNumbers.SHI_CustomerPhone2: SHI_CustomerPhone2 = (string)data; break;
            case PropertyNumbers.SHI_CustomerNumber: SHI_CustomerNumber = (string)data; break;
            case PropertyNumbers.SHI_OrderGuid: SHI_OrderGuid = (string)data; break;
            case PropertyNumbers.SHI_ROU_Name: SHI_ROU_Name = (string)data; break;
            // Flags must arrive as boxed bool. A 0 or 1 integer throws InvalidCastException rather
            // than being read as false or true.
            case PropertyNumbers.SHI_Locked: SHI_Locked = (bool)data; break;
            case PropertyNumbers.SHI_RequireAddressUpdate: SHI_RequireAddressUpdate = (bool)data; break;
            case PropertyNumbers.SHI_IsConsignment: SHI_IsConsignment = (bool)data; break;
            case PropertyNumbers.SHI_PodNameMandatory: SHI_PodNameMandatory = (bool)data; break;
            case PropertyNumbers.SHI_PodSignatureMandatory: SHI_PodSignatureMandatory = (bool)data; break;
            case PropertyNumbers.SHI_PodPictureMandatory: SHI_PodPictureMandatory = (bool)data; break;
            case PropertyNumbers.SHI_PodRemarkMandatory: SHI_PodRemarkMandatory = (bool)data; break;
            case PropertyNumbers.SHI_PodCommentMandatory: SHI_PodCommentMandatory = (bool)data; break;
            case PropertyNumbers.SHI_PodLockMainPodType: SHI_PodLockMainPodType = (bool)data; break;
            case PropertyNumbers.SHI_AllowDeliveryNotHome: SHI_AllowDeliveryNotHome = (bool)data; break;
            case PropertyNumbers.SHI_CustomerDefaultPOT: SHI_CustomerDefaultPOT = (int)data; break;
            case PropertyNumbers.SHI_PLI_Id: SHI_PLI_Id = (int)data; break;
            case PropertyNumbers.SHI_PLI_Id_Parent: SHI_PLI_Id_Parent = (int)data; break;
            case PropertyNumbers.SAS_ShortId: SAS_ShortId = (int)data; break;
            case PropertyNumbers.SHS_Completed: SHS_Completed = (bool)data; break;
            // The old value is tested before it is overwritten, so the order of these two lines
            // matters. For example, if SAS_Revoked is true and data is false, Unrevoked becomes
            // true and SAS_Revoked then becomes false. If SAS_Revoked was already false, or data
            // is true, Unrevoked keeps whatever value it had. This case only ever sets Unrevoked
            // and never resets it.
            case PropertyNumbers.SAS_Revoked:
                if (SAS_Revoked && (bool)data == false) { Unrevoked = true; }
                SAS_Revoked = (bool)data; break;
            case PropertyNumbers.SHI_TrailerName: SHI_TrailerName = (string)data; break;
            case PropertyNumbers.SHI_TrailerRegNr: SHI_TrailerRegNr = (string)data; break;
            case PropertyNumbers.SHI_TrailerNumber: SHI_TrailerNumber = (string)data; break;
            case PropertyNumbers.SHI_TrailerSupplier: SHI_TrailerSupplier = (string)data; break;
            case PropertyNumbers.SAS_RevokedConfirmed: SAS_RevokedConfirmed = (bool)data; break;
            case PropertyNumbers.SHI_Order: SHI_Order = (int)data; break;
            // The property works as a one-shot command rather than stored state. True empties
            // _shipmentAddServiceType and immediately resets the flag to false. False leaves the
            // list alone.
            case PropertyNumbers.SHI_ClearShipmentAddServiceTypeList:
                ClearShipmentAddServiceTypeList = (bool)data;
                // Clearing happens when this property is applied. Any entries already added to the
                // list earlier in the same sequence of calls are removed as well.
                if (ClearShipmentAddServiceTypeList) { ClearShipmentAddServiceTypeList = false; _shipmentAddServiceType.Clear(); }
                break;
            // Same one-shot clear pattern, applied to _shipmentArticle.
            case PropertyNumbers.SHI_ClearShipmentArticleList:
                ClearShipmentArticleList = (bool)data;
                if (ClearShipmentArticleList) { ClearShipmentArticleList = false; _shipmentArticle.Clear(); }
                break;
            // Same one-shot clear pattern, applied to _shipmentPodSuggestion.
            case PropertyNumbers.SHI_ClearShipmentPodSuggestionList:
                ClearShipmentPodSuggestionList = (bool)data;
                if (ClearShipmentPodSuggestionList) { ClearShipmentPodSuggestionList = false; _shipmentPodSuggestion.Clear(); }
                break;
            // Same one-shot clear pattern, applied to _shipmentProject.
            case PropertyNumbers.SHI_ClearShipmentProjectList:
                ClearShipmentProjectList = (bool)data;
                if (ClearShipmentProjectList) { ClearShipmentProjectList = false; _shipmentProject.Clear(); }
                break;
            // Same one-shot clear pattern, applied to _shipmentQuery.
            case PropertyNumbers.SHI_ClearShipmentQueryList:
                ClearShipmentQueryList = (bool)data;
                if (ClearShipmentQueryList) { ClearShipmentQueryList = false; _shipmentQuery.Clear(); }
                break;
            case PropertyNumbers.SHI_CustomerForceDamageOnDelay: SHI_CustomerForceDamageOnDelay = (bool)data; break;
            case PropertyNumbers.SHI_BlockDeliveryScanningWrongShipment: SHI_BlockDeliveryScanningWrongShipment = (bool)data; break;
            case PropertyNumbers.SHI_CustomerForceDelayReasonOnDelay: SHI_CustomerForceDelayReasonOnDelay = (bool)data; break;
            case PropertyNumbers.SHI_FBO_Descr: SHI_FBO_Descr = (string)data; break;
            // This cost is a nullable decimal, while the departure and arrival values below go
            // through the date helper like the other times.
            case PropertyNumbers.SHI_FBO_Cost: SHI_FBO_Cost = (decimal?)data; break;
            case PropertyNumbers.SHI_FBO_FBT: SHI_FBO_FBT = (string)data; break;
            case PropertyNumbers.SHI_FDE_Name: SHI_FDE_Name = (string)data; break;
            case PropertyNumbers.SHI_FBO_DepartureDateTime: SHI_FBO_DepartureDateTime = NewDateIfNull(data); break;
            case PropertyNumbers.SHI_FBO_ArrivalDateTime: SHI_FBO_ArrivalDateTime = NewDateIfNull(data); break;
            case PropertyNumbers.SHI_WarnIfEarlyPickup: SHI_WarnIfEarlyPickup = (bool)data; break;
            // Unlike the other flags, this one is a nullable bool. It is still only ever given
            // true or false here, since null never reaches the switch.
            case PropertyNumbers.SHI_ServiceTypeAllowAddPackage: SHI_ServiceTypeAllowAddPackage = (bool?)data; break;
            case PropertyNumbers.DEL_CNT_CreateNewAddresses: DEL_CNT_CreateNewAddresses = (bool)data; break;
            case PropertyNumbers.DEL_CNT_ConsignmentShipmentsShareUpdate: DEL_CNT_ConsignmentShipmentsShareUpdate = (bool)data; break;
            case PropertyNumbers.DEL_CNT_Id: DEL_CNT_Id = (int)data; break;
        }
    }

    /// <summary>
    /// The base call always resets this object's own change state. Only when recursive is true are
    /// the addresses and every child collection reset too, each with the same type and recursive
    /// arguments, so the reset cascades down the whole tree.
    /// </summary>
    public override void ClearChanges(TypeOfClearChanges type, bool recursive) {
        base.ClearChanges(type, recursive);
        if (recursive) {
            // Each address reference may be null, and a null address is skipped rather than
            // dereferenced.
            if (_addressFrom != null) {
                _addressFrom.ClearChanges(type, recursive);
            }
            if (_addressTo != null) {
                _addressTo.ClearChanges(type, recursive);
            }
            // A delivery address that compares equal to the pickup address is skipped, because it
            // was already cleared on the line above. Without this check, a shared address object
            // would be processed twice.
            if (_deliveryAddressFrom != null && _deliveryAddressFrom != _addressFrom) {
                _deliveryAddressFrom.ClearChanges(type, recursive);
            }
            // Same check against _addressTo, for the drop side.
            if (_deliveryAddressTo != null && _deliveryAddressTo != _addressTo) {
                _deliveryAddressTo.ClearChanges(type, recursive);
            }
            // The collections are enumerated directly here, whereas GetChanges first copies
            // ObjectItems into an array. The order of these loops matches the order used in
            // GetChanges.
            foreach (var item in _shipmentAddService) { item.ClearChanges(type, recursive); }
            foreach (var item in _shipmentDamage) { item.ClearChanges(type, recursive); }
            foreach (var item in _shipmentStatusLog) { item.ClearChanges(type, recursive); }
            foreach (var item in _shipmentChange) { item.ClearChanges(type, recursive); }
            foreach (var item in _shipmentAttachment) { item.ClearChanges(type, recursive); }
            foreach (var item in _shipmentPackage) { item.ClearChanges(type, recursive); }
            foreach (var item in _shipmentContainerItem) { item.ClearChanges(type, recursive); }
            foreach (var item in _shipmentLooseItem) { item.ClearChanges(type, recursive); }
            foreach (var item in _shipmentLock) { item.ClearChanges(type, recursive); }
            foreach (var item in _shipmentPod) { item.ClearChanges(type, recursive); }
            foreach (var item in _shipmentPriceItem) { item.ClearChanges(type, recursive); }
            // _shipmentAddServiceType, _shipmentArticle, _shipmentPodSuggestion, _shipmentProject
            // and _shipmentQuery are the lists that DeserializeV2 can empty. After such a clear,
            // they contribute nothing to this walk.
            foreach (var item in _shipmentAddServiceType) { item.ClearChanges(type, recursive); }
            foreach (var item in _shipmentArticle) { item.ClearChanges(type, recursive); }
            foreach (var item in _shipmentPodType) { item.ClearChanges(type, recursive); }
            foreach (var item in _shipmentPodSuggestion) { item.ClearChanges(type, recursive); }
            foreach (var item in _shipmentStatus) { item.ClearChanges(type, recursive); }
            foreach (var item in _shipmentProject) { item.ClearChanges(type, recursive); }
            foreach (var item in _shipmentQuery) { item.ClearChanges(type, recursive); }
            foreach (var item in _shipmentConsignmentAddress) { item.ClearChanges(type, recursive); }
        }
    }

    /// <summary>
    /// Builds a new list, starting with this object's own changes from the base. When recursive is
    /// true, it appends the changes of the addresses and children in the same fixed order that
    /// ClearChanges uses. For example, if _deliveryAddressFrom is the same object as _addressFrom
    /// and one package has changed, the result holds the shipment's own changes, then that
    /// address's changes once, then the package's changes.
    /// </summary>
    public override List<DataChange> GetChanges(TypeOfChanges type, bool recursive) {
        // A fresh list is created on every call, so the caller owns the result and can modify it
        // without affecting the shipment.
        List<DataChange> result = [];
        result.AddRange(base.GetChanges(type, recursive));
        if (recursive) {
            // A null address contributes no entries rather than failing the call.
            if (_addressFrom != null) {
                result.AddRange(_addressFrom.GetChanges(type, recursive));
            }
            if (_addressTo != null) {
                result.AddRange(_addressTo.GetChanges(type, recursive));
            }
            // Skipping an equal delivery address keeps its changes from appearing twice in the
            // result.
            if (_deliveryAddressFrom != null && _deliveryAddressFrom != _addressFrom) {
                result.AddRange(_deliveryAddressFrom.GetChanges(type, recursive));
            }
            if (_deliveryAddressTo != null && _deliveryAddressTo != _addressTo) {
                result.AddRange(_deliveryAddressTo.GetChanges(type, recursive));
            }
            // ToArray takes a snapshot of ObjectItems. The loop therefore runs over a fixed copy,
            // and a change to the collection during the walk does not disturb the enumeration.
            foreach (var item in _shipmentAddService.ObjectItems.ToArray()) { result.AddRange(item.GetChanges(type, recursive)); }
            foreach (var item in _shipmentDamage.ObjectItems.ToArray()) { result.AddRange(item.GetChanges(type, recursive)); }
            foreach (var item in _shipmentStatusLog.ObjectItems.ToArray()) { result.AddRange(item.GetChanges(type, recursive)); }
            foreach (var item in _shipmentChange.ObjectItems.ToArray()) { result.AddRange(item.GetChanges(type, recursive)); }
            foreach (var item in _shipmentAttachment.ObjectItems.ToArray()) { result.AddRange(item.GetChanges(type, recursive)); }
            foreach (var item in _shipmentPackage.ObjectItems.ToArray()) { result.AddRange(item.GetChanges(type, recursive)); }
            foreach (var item in _shipmentContainerItem.ObjectItems.ToArray()) { result.AddRange(item.GetChanges(type, recursive)); }
            foreach (var item in _shipmentLooseItem.ObjectItems.ToArray()) { result.AddRange(item.GetChanges(type, recursive)); }
            foreach (var item in _shipmentLock.ObjectItems.ToArray()) { result.AddRange(item.GetChanges(type, recursive)); }
            foreach (var item in _shipmentPod.ObjectItems.ToArray()) { result.AddRange(item.GetChanges(type, recursive)); }
            foreach (var item in _shipmentPriceItem.ObjectItems.ToArray()) { result.AddRange(item.GetChanges(type, recursive)); }
            foreach (var item in _shipmentAddServiceType.ObjectItems.ToArray()) { result.AddRange(item.GetChanges(type, recursive)); }
            foreach (var item in _shipmentArticle.ObjectItems.ToArray()) { result.AddRange(item.GetChanges(type, recursive)); }
            foreach (var item in _shipmentPodType.ObjectItems.ToArray()) { result.AddRange(item.GetChanges(type, recursive)); }
            foreach (var item in _shipmentPodSuggestion.ObjectItems.ToArray()) { result.AddRange(item.GetChanges(type, recursive)); }
            foreach (var item in _shipmentStatus.ObjectItems.ToArray()) { result.AddRange(item.GetChanges(type, recursive)); }
            foreach (var item in _shipmentProject.ObjectItems.ToArray()) { result.AddRange(item.GetChanges(type, recursive)); }
            foreach (var item in _shipmentQuery.ObjectItems.ToArray()) { result.AddRange(item.GetChanges(type, recursive)); }
            // Consignment addresses come last, so their changes always follow those of every other
            // child collection.
            foreach (var item in _shipmentConsignmentAddress.ObjectItems.ToArray()) { result.AddRange(item.GetChanges(type, recursive)); }
        }
        // The list is empty when neither the shipment nor, for a recursive call, any of its
        // addresses or children report changes.
        return result;
    }
}
