/*
 * Data shapes for a scan response. A ScanResult holds the overall outcome, the id lists and the
 * deliveries. Each ScanResultDelivery holds address, customer, measurement and proof-of-delivery
 * flags plus its packages, and each ScanResultDeliveryPackage describes one package's scan.
 * Newtonsoft.Json fills these types from JSON, using JsonProperty names where the wire name
 * differs from the property name. The tab-separated parser fills the same properties by position
 * instead. AddressFromToCombination is computed from two address lines and has no setter.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Cyritia.Main.Mobile.Driver.CoreFunctionality.Scanning
{
    public class ScanResult
    {
        /// <summary>
        /// The lists are created here because their properties have no setter. Newtonsoft.Json adds
        /// JSON array items into these existing instances, and the text parser appends to them
        /// directly.
        /// </summary>
        public ScanResult()
        {
            PackageScanIds = new List<int>();
            FreightBillScanIds = new List<int>();
            Deliveries = new List<ScanResultDelivery>();
        }

        [JsonProperty(PropertyName = "PackageScanIds")]
        public List<int> PackageScanIds { get; }

        [JsonProperty(PropertyName = "FreightBillScanIds")]
        public List<int> FreightBillScanIds { get; }

        [JsonProperty(PropertyName = "Deliveries")]
        public List<ScanResultDelivery> Deliveries { get; }

        [JsonProperty(PropertyName = "Result")]
        public Enums.ScanResult Result { get; set; }

        /// <summary>
        /// The wire names carry a k2 prefix that the C# property names drop.
        /// </summary>
        [JsonProperty(PropertyName = "k2UPS_Id")]
        public int UPS_Id { get; set; }

        [JsonProperty(PropertyName = "k2UFS_Id")]
        public int UFS_Id { get; set; }

        [JsonProperty(PropertyName = "Undo")]
        public bool UndoScan { get; set; }

        /// <summary>
        /// These four have no JsonProperty attribute, so Newtonsoft.Json maps them by property
        /// name, matching without regard to case. The text parser sets them from a DEL row.
        /// </summary>
        public bool CUS_ForceDelayReasonOnDelay { get; set; }

        public bool CUS_ForceDamageOnDelay { get; set; }

        public int PodCustomerDefaultPODType { get; set; }

        public DateTime SHI_LatestDeliveryTime { get; set; }
    }

    public class ScanResultDelivery
    {
        public ScanResultDelivery()
        {
            // Created here so that PSS rows can append packages without a null check.
            Packages = new List<ScanResultDeliveryPackage>();
        }


        [JsonProperty(PropertyName = "k2OFF_Id")]
        public int OFF_Id { get; set; }

        [JsonProperty(PropertyName = "k2PAC_Id")]
        public int PAC_Id { get; set; }

        [JsonProperty(PropertyName = "k2DEL_Id")]
        public int DEL_Id { get; set; }

        /// <summary>
        /// K2SHI_Id and SHI_Id are two separate values, read from fields 4 and 6 of a DEL row.
        /// </summary>
        [JsonProperty(PropertyName = "k2SHI_Id")]
        public int K2SHI_Id { get; set; }

        [JsonProperty(PropertyName = "SHI_Id")]
        public int SHI_Id { get; set; }

        public int SPA_Id { get; set; }

        public Enums.ScanResult Result { get; set; }

        public List<ScanResultDeliveryPackage> Packages { get; set; }

        public string DEL_FreightBill { get; set; }

        public string PAC_PackageId { get; set; }

        public string ADR_AddrLine1To { get; set; }

        public string ADR_StreetTo { get; set; }

        public string ADR_StreetNoTo { get; set; }

        public string ADR_ZipCodeTo { get; set; }

        public string ADR_CityTo { get; set; }

        public string ADR_EntreCodeTo { get; set; }

        public string ADR_PhoneTo { get; set; }

        public string ADR_AddrLine1From { get; set; }

        public string ADR_StreetFrom { get; set; }

        public string ADR_StreetNoFrom { get; set; }

        public string ADR_ZipCodeFrom { get; set; }

        public string ADR_CityFrom { get; set; }

        public string ADR_EntreCodeFrom { get; set; }

        public string ADR_PhoneFrom { get; set; }

        public string CUS_CustomerName { get; set; }

        public string CUS_CustomerNumber { get; set; }

        public bool DEL_RequireAddressUpdate { get; set; }

        public string DEL_ReceiverReference { get; set; }

        public string DEL_SenderReference { get; set; }

        public decimal DEL_CalculatedVolume { get; set; }

        public decimal DEL_CalculatedArea { get; set; }

        public decimal DEL_CalculatedLoadMeter { get; set; }

        public decimal DEL_CalculatedWeight { get; set; }

        public decimal PAC_Weight { get; set; }

        public decimal PAC_LoadMeter { get; set; }

        public decimal PAC_Depth { get; set; }

        public decimal PAC_Width { get; set; }

        public decimal PAC_Height { get; set; }

        public int PAC_Quantity { get; set; }

        public decimal PAC_Volume { get; set; }

        public decimal PAC_Area { get; set; }

        [JsonProperty(PropertyName = "AlertMessage")]
        public string PAC_AlertMessage { get; set; }

        /// <summary>
        /// Nullable, so it stays null when the source gives no parseable value, which keeps
        /// "absent" apart from false.
        /// </summary>
        public bool? CreditedToOtherResource { get; set; }

        [JsonProperty(PropertyName = "CreditedToOtherResourceResource")]
        public string CreditedToOtherResourceResource { get; set; }

        public bool OtherResourceWarning { get; set; }

        public bool OtherResourceBlocking { get; set; }

        /// <summary>
        /// For example, a From line of "Main St 1" and a To line of "Harbour Rd 5" give "Main St 1
        /// - Harbour Rd 5". A null part is concatenated as empty, which gives " - Harbour Rd 5".
        /// </summary>
        public string AddressFromToCombination => ADR_AddrLine1From + " - " + ADR_AddrLine1To;

        public bool PodNameAlwaysOptional { get; set; }

        public bool PodSignatureAlwaysOptional { get; set; }

        public bool PodRemarkAlwaysOptional { get; set; }

        public bool PodCommentAlwaysOptional { get; set; }

        public bool PodLockMainPodType { get; set; }

        public bool PodPictureAlwaysOptional { get; set; }

        /// <summary>
        /// Filled only from the JSON key CustomerDefaultPOT. The text parser writes the default POD
        /// type to ScanResult.PodCustomerDefaultPODType instead, so this stays zero on that path.
        /// </summary>
        [JsonProperty(PropertyName = "CustomerDefaultPOT")]
        public int PodDefaultPODType { get; set; }

        /// <summary>
        /// Left null unless the source supplies it. The text parser sets it from field 56 of a DEL
        /// row.
        /// </summary>
        public List<int> QueryIds { get; set; }

        public bool WarnIfEarlyPickup { get; set; }

        public DateTime SHI_EarliestPickupDateTime { get; set; }

        /// <summary>
        /// The text parser sets the ScanResult-level CUS_ flags rather than these two, so these are
        /// filled only from JSON.
        /// </summary>
        [JsonProperty(PropertyName = "CUS_ForceDelayReasonOnDelay")]
        public bool ForceDelayReasonOnDelay { get; set; }

        [JsonProperty(PropertyName = "CUS_ForceDamageOnDelay")]
        public bool ForceDamageOnDelay { get; set; }

        /// <summary>
        /// The text parser does not set this; it writes the latest delivery time to
        /// ScanResult.SHI_LatestDeliveryTime.
        /// </summary>
        public DateTime SHI_LatestDeliveryDateTime { get; set; }

        public int LCA_Id { get; set; }
    }

    public class ScanResultDeliveryPackage
    {
        [JsonProperty("k2OFF_Id")]
        public int OFF_Id { get; set; }

        [JsonProperty("k2PAC_Id")]
        public int PAC_Id { get; set; }
        public string PAC_PackageId { get; set; }

        /// <summary>
        /// The text parser sets this from a positive third field of a PSS row.
        /// </summary>
        public bool IsScannedHere { get; set; }

        /// <summary>
        /// Kept as the raw text from the source and not parsed into a date.
        /// </summary>
        public string ScanTime { get; set; }

        public string Resource { get; set; }

        public string HubName { get; set; }

        public string DimensionsString { get; set; }

        public string ScanComment { get; set; }

        public bool Departure { get; set; }

        public int LCA_Id { get; set; }

        public int PSC_Id { get; set; }
    }
}
