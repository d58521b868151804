/*
 * Combines up to three package sources (a shipment package, a scan result delivery and an online
 * scanned package) into display strings for a package view. Most properties read the shipment
 * package first, then the delivery, then the online package, falling back to null or 0 when none
 * has the value. The online package is either passed in or looked up in the delivery's package
 * list by PAC_Id when the object is built. Equality and hashing depend only on PAC_Id.
 */
using Cyritia.Main.Mobile.Driver.CoreFunctionality;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.Scanning;
using Cyritia.Main.Mobile.SyncData;

namespace Cyritia.Main.Mobile.Driver.ViewModels;

public class PackageViewModel : BaseViewModel
{
    private ShipmentPackage? _shipmentPackage;
    private ScanResultDelivery? _scanResultDelivery;
    private ScanResultDeliveryPackage? _onlinePackage;
    public ScanResultDeliveryPackage? OnlinePackage { get => _onlinePackage; }

    public PackageViewModel(ShipmentPackage shipmentPackage) =>
        _shipmentPackage = shipmentPackage;
    public PackageViewModel(ShipmentPackage shipmentPackage, ScanResultDelivery scanResultDelivery)
    {
        _shipmentPackage = shipmentPackage;
        _scanResultDelivery = scanResultDelivery;
        // This lookup calls PAC_Id, which reads the fields set above, so it must come after them.
        // _onlinePackage is still null here, so it cannot feed into its own lookup. If no package
        // matches, it stays null.
        _onlinePackage = _scanResultDelivery?.Packages.FirstOrDefault(package => package.PAC_Id == this.PAC_Id);
    }
    public PackageViewModel(ScanResultDelivery scanResultDelivery)
    {
        _scanResultDelivery = scanResultDelivery;
        // Without a shipment package, PAC_Id comes from the delivery, so the match is made on the
        // delivery's own PAC_Id.
        _onlinePackage = _scanResultDelivery?.Packages.FirstOrDefault(package => package.PAC_Id == this.PAC_Id);
    }
    /// <summary>
    /// With only an online package, the size and quantity properties are null, and PACKAGEID,
    /// OFF_Id, PAC_Id and LCA_Id come from this package.
    /// </summary>
    public PackageViewModel(ScanResultDeliveryPackage scanResultDeliveryPackage) =>
        _onlinePackage = scanResultDeliveryPackage;



    /// <summary>
    /// Uses "0.##", which keeps at most two decimals and drops trailing zeros. For example, 2.50
    /// shows as "2.5", 4.00 as "4" and 3.456 as "3.46". If neither source has a value, the result
    /// is null.
    /// </summary>
    public string? QUANTITY => (_shipmentPackage?.SPA_Quantity ?? _scanResultDelivery?.PAC_Quantity)?.ToString("0.##");
    public string? WEIGHT => (_shipmentPackage?.SPA_Weight ?? _scanResultDelivery?.PAC_Weight)?.ToString("0.##");
    public string? DEPTH => (_shipmentPackage?.SPA_Depth ?? _scanResultDelivery?.PAC_Depth)?.ToString("0.##");
    public string? WIDTH => (_shipmentPackage?.SPA_Width ?? _scanResultDelivery?.PAC_Width)?.ToString("0.##");
    public string? HEIGHT => (_shipmentPackage?.SPA_Height ?? _scanResultDelivery?.PAC_Height)?.ToString("0.##");
    public string? PACKAGEID => _shipmentPackage?.SPA_PackageId ?? _scanResultDelivery?.PAC_PackageId ?? _onlinePackage?.PAC_PackageId;
    public string? PACKAGETYPE => _shipmentPackage?.SPA_PackageType;
    /// <summary>
    /// With no shipment package, the extra dimensions read as 0 rather than null.
    /// </summary>
    public decimal EXTRADIMENSION1 => _shipmentPackage?.SPA_ExtraDimension1 ?? 0m;
    public decimal EXTRADIMENSION2 => _shipmentPackage?.SPA_ExtraDimension2 ?? 0m;
    public decimal EXTRADIMENSION3 => _shipmentPackage?.SPA_ExtraDimension3 ?? 0m;
    public decimal EXTRADIMENSION4 => _shipmentPackage?.SPA_ExtraDimension4 ?? 0m;
    public decimal EXTRADIMENSION5 => _shipmentPackage?.SPA_ExtraDimension5 ?? 0m;
    public string? EXTRAID1 => _shipmentPackage?.SPA_ExtraId1;
    public string? EXTRAID2 => _shipmentPackage?.SPA_ExtraId2;
    public string? EXTRAID3 => _shipmentPackage?.SPA_ExtraId3;
    public string? EXTRAID4 => _shipmentPackage?.SPA_ExtraId4;
    public string? EXTRAID5 => _shipmentPackage?.SPA_ExtraId5;
    public string? VOLUME => (_shipmentPackage?.SPA_Volume ?? _scanResultDelivery?.PAC_Volume)?.ToString("0.##");
    public string? AREA => (_shipmentPackage?.SPA_Area ?? _scanResultDelivery?.PAC_Area)?.ToString("0.##");
    public string? LOADMETER => (_shipmentPackage?.SPA_LoadMeter ?? _scanResultDelivery?.PAC_LoadMeter)?.ToString("0.##");
    public string? GOODSTYPE => _shipmentPackage?.SPA_GoodsType;
    /// <summary>
    /// `??` binds tighter than `?:`, so a missing online package counts as not scanned. The outer
    /// `??` only applies if the localized lookup itself returns null.
    /// </summary>
    public string? SCANNED => (_onlinePackage?.IsScannedHere ?? false ? Util.GetLocalized("Design_Yes") : Util.GetLocalized("Design_No")) ?? Util.GetLocalized("Design_No");
    public string? TEXT => _shipmentPackage?.SPA_Text;
	public string? ABANDONED => (_shipmentPackage?.SPA_Abandoned ?? false ? Util.GetLocalized("Design_Yes") : Util.GetLocalized("Design_No")) ?? Util.GetLocalized("Design_No");

    public int OFF_Id => _shipmentPackage?.OFF_Id ?? _scanResultDelivery?.OFF_Id ?? (_onlinePackage?.OFF_Id ?? 0);
    /// <summary>
    /// When no source is present this is 0, so two such instances count as equal under Equals and
    /// ==.
    /// </summary>
    public int PAC_Id => _shipmentPackage?.SPA_Id ?? _scanResultDelivery?.PAC_Id ?? (_onlinePackage?.PAC_Id ?? 0);
    public int LCA_Id => _shipmentPackage?.SPA_LCA_Id ?? _scanResultDelivery?.LCA_Id ?? (_onlinePackage?.LCA_Id ?? 0);

    public string? HUBNAME => OnlinePackage?.HubName;
    public string? RESOURCE => OnlinePackage?.Resource;
    /// <summary>
    /// Parses ScanTime with the current culture and shows it as "yyyy-MM-dd HH:mm". If parsing
    /// fails, the raw string (possibly null) is returned unchanged.
    /// </summary>
    public string? SCANTIME => DateTime.TryParse(OnlinePackage?.ScanTime, out DateTime time) ? time.ToString("yyyy-MM-dd HH:mm") : OnlinePackage?.ScanTime;
    public string? DIMENSIONSSTRING => OnlinePackage?.DimensionsString;
    public string? SCANCOMMENT => OnlinePackage?.ScanComment;
    public string? STATUS
    {
        // The checks run in order and the first match wins. A package scanned here with a scan
        // time returns before the departure checks run.
        get
        {
            // If scanned
            if (OnlinePackage?.IsScannedHere ?? false)
            {

                if (!string.IsNullOrWhiteSpace(OnlinePackage?.ScanTime))
                {
                    if (_scanResultDelivery != null)
                    {
                        // Builds the resource key from the delivery's Result by appending it to a
                        // fixed prefix. A scanned package with no delivery gets an empty status.
                        return Util.GetLocalized("Scan_Text_Status_Result_" + _scanResultDelivery.Result);
                    }
                    return "";
                }
            }
            // If there is no hub name, a departure scan reads as loaded; otherwise it reads as
            // departed from the hub.
            if ((OnlinePackage?.Departure ?? false) && !string.IsNullOrWhiteSpace(OnlinePackage?.ScanTime))
            {
                if (string.IsNullOrWhiteSpace(OnlinePackage.HubName))
                {
                    return Util.GetLocalized("Scan_Text_PackageStatus_Loaded");
                }
                else
                {
                    return Util.GetLocalized("Scan_Text_PackageStatus_Departure");
                }
            }
            // A null Departure matches neither this check nor the one above.
            if (OnlinePackage?.Departure == false && !string.IsNullOrWhiteSpace(OnlinePackage?.ScanTime))
            {
                if (string.IsNullOrWhiteSpace(OnlinePackage.HubName))
                {
                    return Util.GetLocalized("Scan_Text_PackageStatus_Delivered");
                }
                else
                {
                    return Util.GetLocalized("Scan_Text_PackageStatus_Arrival");
                }
            }
            // Reached only for a package scanned here that has no scan time.
            if ((OnlinePackage?.IsScannedHere ?? false) && string.IsNullOrWhiteSpace(OnlinePackage?.ScanTime))
            {
                return Util.GetLocalized("Scan_Text_Status_Result_FoundOne");
            }

            return "";
        }
    }

    /// <summary>
    /// A null argument or one of another type gives false; otherwise only PAC_Id is compared.
    /// </summary>
    public override bool Equals(object? obj) => (obj as PackageViewModel) is var item && item is not null && PAC_Id == item.PAC_Id;
    /// <summary>
    /// Two nulls compare equal. A null and a non-null instance compare unequal, because int?
    /// equality treats null as different from any number.
    /// </summary>
    public static bool operator ==(PackageViewModel? lhs, PackageViewModel? rhs) => lhs?.PAC_Id == rhs?.PAC_Id;
    public static bool operator !=(PackageViewModel? lhs, PackageViewModel? rhs) => !(lhs == rhs);
    /// <summary>
    /// Returns PAC_Id, which keeps hashing consistent with Equals.
    /// </summary>
    public override int GetHashCode() => PAC_Id;
}
