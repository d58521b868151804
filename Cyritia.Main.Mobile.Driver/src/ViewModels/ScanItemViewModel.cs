/*
 * Wraps a list of scan records and exposes the first record as flat, display-ready properties for
 * the scan rows to bind to. Most properties read the locally stored Shipment or Package first,
 * then fall back to the OnlineDeliveryOrPackage result, and give an empty string when neither
 * exists. Every property is computed on read and has no change notification of its own.
 * UpdateScanData refreshes all of them at once and announces the item by message.
 * MergePackageIntoMainScanData swaps in a newer package result, and SameShipmentScan decides
 * whether two items refer to the same shipment.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.Messaging;
using Cyritia.Main.Mobile.Driver.CoreFunctionality;
using static Cyritia.Main.Mobile.Driver.CoreFunctionality.Util.Enums;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.Scanning;
using Cyritia.Main.Mobile.Driver.DataMobile;
using Cyritia.Main.Mobile.Driver.Messages;
using Cyritia.Main.Mobile.SyncData;
using ScanResult = Cyritia.Main.Mobile.Driver.CoreFunctionality.Util.Enums.ScanResult;

namespace Cyritia.Main.Mobile.Driver.ViewModels;

public class ScanItemViewModel : BaseViewModel
{
    /// <summary>
    /// Results counted as failures by ScanResultFailure. Pending is included, so a scan still
    /// waiting for its answer counts as failed. FoundOne, FoundMisplaced and Duplicate are absent,
    /// so they count as successes.
    /// </summary>
    public static readonly List<ScanResult> FailureResults = new()
    {
        ScanResult.FoundMultiple,
        ScanResult.FoundNone,
        ScanResult.TimedOut,
        ScanResult.Pending,
        ScanResult.Error,
        ScanResult.Empty
    };

    /// <summary>
    /// True when there is no scan record at all, so an empty list behaves like a failed scan.
    /// </summary>
    public bool ScanResultFailure => ScanData == null || FailureResults.Contains(ScanData.Result);

    /// <summary>
    /// When ScanData is null the left side is already true and short-circuits, so the
    /// null-forgiving access on the right is only reached with a record present. Load-carrier scans
    /// disable undo even when they succeed.
    /// </summary>
    public bool UndoDisabled => ScanResultFailure || ScanData!.ScanDirectionType == ScanDirectionType.LoadCarrier;

    private string _scanText;

    public string ScanText
    {
        get => _scanText;
        set => SetProperty(ref _scanText, value);
    }

    /// <summary>
    /// Pending, FoundMisplaced, FoundOne and Duplicate take named colors from application
    /// resources, and the failure results share one fixed orange. A null ScanData makes the switch
    /// input null, which matches no constant and lands on the discard arm (OrangeAlt), as does any
    /// unlisted result.
    /// </summary>
    public Color BackgroundColor => ScanData?.Result switch
    {
        ScanResult.Pending => Application.Current!.Resources["Black"] as Color,
        ScanResult.FoundMisplaced => Application.Current!.Resources["White"] as Color,
        ScanResult.FoundOne => Application.Current!.Resources["Gray0"] as Color,
        ScanResult.Duplicate => Application.Current!.Resources["YellowLogo"] as Color,
        ScanResult.Empty or ScanResult.FoundNone or ScanResult.TimedOut or ScanResult.Error => Util.CyritiaColors.Orange,
        ScanResult.FoundMultiple => Util.CyritiaColors.Purple,
        _ => Util.CyritiaColors.OrangeAlt
    };

    /// <summary>
    /// Returns the list itself, not a copy, so changes made through it are seen by every computed
    /// property here.
    /// </summary>
    public List<ScanData> ScanDataList => _scanDataList;
    /// <summary>
    /// Only the first record drives the display properties. It is null for an empty list, which is
    /// why almost every property uses null-conditional access.
    /// </summary>
    public ScanData? ScanData => _scanDataList.FirstOrDefault();
    /// <summary>
    /// The scan rows' design binds under "ViewModel." (RenderSettings' default path start).
    /// </summary>
    public ScanItemViewModel ViewModel => this;
    /// <summary>
    /// Mirrors ScanText. SetProperty notifies only for ScanText, so bindings to this name refresh
    /// through UpdateScanData.
    /// </summary>
    public string SCANINPUT => ScanText;
    /// <summary>
    /// Shipment wins over the online result when both exist. The other text properties follow the
    /// same order.
    /// </summary>
    public string FREIGHTBILL => ScanData?.Shipment is not null
        ? ScanData.Shipment.SHI_FreightBill
        : ScanData?.OnlineDeliveryOrPackage != null
            ? ScanData.OnlineDeliveryOrPackage.DEL_FreightBill
            : "";
    /// <summary>
    /// Here the local Package, not the Shipment, is checked first. A shipment scan without a
    /// package record therefore shows the online package id.
    /// </summary>
    public string PACKAGEID => ScanData?.Package is not null
        ? ScanData.Package.SPA_PackageId
        : ScanData?.OnlineDeliveryOrPackage != null
            ? ScanData.OnlineDeliveryOrPackage.PAC_PackageId
            : "";

    /// <summary>
    /// Unlike the other properties, this looks at every record in the list, not just the first.
    /// Packages are grouped by PAC_Id, and an id counts once if any copy is scanned here. Example:
    /// record A holds ids 5 (unscanned) and 7 (scanned), and record B holds id 5 (scanned); ids 5
    /// and 7 both count, giving 2.
    /// </summary>
    public int OnlineScannedPackages
    {
        get
        {
            var packages = ScanDataList.Where(sd => sd.OnlineDeliveryOrPackage != null)
                .SelectMany(sd => sd.OnlineDeliveryOrPackage!.Packages).ToList();
            var count = 0;
            foreach (var id in packages.Select(pac => pac.PAC_Id).Distinct())
            {
                if (packages.Any(pac => pac.PAC_Id == id && pac.IsScannedHere))
                {
                    count++;
                }
            }
            
            return count;
        }
    }

    /// <summary>
    /// Shipments use CompletedPackages. Online results give "scanned/total", where the numerator
    /// comes from OnlineScannedPackages across all records and the total is the first record's
    /// package count. Two scanned of three gives "2/3". A missing or zero count gives an empty
    /// string.
    /// </summary>
    public string PACKAGECOUNT
    {
        get
        {
            if (ScanData?.Shipment != null)
            {
                // PackageScans holds the package ids already scanned for this shipment.
                return CompletedPackages(ScanData.PackageScans);
            }

            if (ScanData != null)
            {
                // The property pattern binds the count only when it is non-null and positive.
                if (ScanData.OnlineDeliveryOrPackage?.Packages?.Count is { } pacCount and > 0)
                {
                    return OnlineScannedPackages + "/" + pacCount;
                }
            }

            return "";
        }
    }

    /// <summary>
    /// An explicit positive SHI_Packages takes priority, and zero or less falls back to the
    /// calculated count. With no record the result is 0.
    /// </summary>
    public int PACKAGES
    {
        get
        {
            var result = 0;
            if (ScanData?.Shipment != null)
            {
                if (ScanData.Shipment.SHI_Packages > 0)
                {
                    result = ScanData.Shipment.SHI_Packages;
                }
                else
                {
                    result = ScanData.Shipment.SHI_CalculatedPackages;
                }
            }
            else if (ScanData?.OnlineDeliveryOrPackage != null)
            {
                result = ScanData.OnlineDeliveryOrPackage.Packages.Count;
            }

            return result;
        }
    }


    /// <summary>
    /// The from and to address fields below all use the shipment's AddressFrom or AddressTo first
    /// and the online result's flattened fields second.
    /// </summary>
    public string ADDRESSFROM => ScanData?.Shipment is not null
        ? ScanData.Shipment.AddressFrom.ADR_AddrLine1
        : ScanData?.OnlineDeliveryOrPackage != null
            ? ScanData.OnlineDeliveryOrPackage.ADR_AddrLine1From
            : "";

    public string STREETFROM => ScanData?.Shipment is not null
        ? ScanData.Shipment.AddressFrom.ADR_Street
        : ScanData?.OnlineDeliveryOrPackage != null
            ? ScanData.OnlineDeliveryOrPackage.ADR_StreetFrom
            : "";

    public string STREETNOFROM => ScanData?.Shipment is not null
        ? ScanData.Shipment.AddressFrom.ADR_StreetNo
        : ScanData?.OnlineDeliveryOrPackage != null
            ? ScanData.OnlineDeliveryOrPackage.ADR_StreetNoFrom
            : "";

    public string ZIPCODEFROM => ScanData?.Shipment is not null
        ? ScanData.Shipment.AddressFrom.ADR_ZipCode
        : ScanData?.OnlineDeliveryOrPackage != null
            ? ScanData.OnlineDeliveryOrPackage.ADR_ZipCodeFrom
            : "";

    public string CITYFROM => ScanData?.Shipment is not null
        ? ScanData.Shipment.AddressFrom.ADR_City
        : ScanData?.OnlineDeliveryOrPackage != null
            ? ScanData.OnlineDeliveryOrPackage.ADR_CityFrom
            : "";

    public string ADDRESSTO => ScanData?.Shipment is not null
        ? ScanData.Shipment.AddressTo.ADR_AddrLine1
        : ScanData?.OnlineDeliveryOrPackage != null
            ? ScanData.OnlineDeliveryOrPackage.ADR_AddrLine1To
            : "";

    public string STREETTO => ScanData?.Shipment is not null
        ? ScanData.Shipment.AddressTo.ADR_Street
        : ScanData?.OnlineDeliveryOrPackage != null
            ? ScanData.OnlineDeliveryOrPackage.ADR_StreetTo
            : "";

    public string STREETNOTO => ScanData?.Shipment is not null
        ? ScanData.Shipment.AddressTo.ADR_StreetNo
        : ScanData?.OnlineDeliveryOrPackage != null
            ? ScanData.OnlineDeliveryOrPackage.ADR_StreetNoTo
            : "";

    public string ZIPCODETO => ScanData?.Shipment is not null
        ? ScanData.Shipment.AddressTo.ADR_ZipCode
        : ScanData?.OnlineDeliveryOrPackage != null
            ? ScanData.OnlineDeliveryOrPackage.ADR_ZipCodeTo
            : "";

    public string CITYTO => ScanData?.Shipment is not null
        ? ScanData.Shipment.AddressTo.ADR_City
        : ScanData?.OnlineDeliveryOrPackage != null
            ? ScanData.OnlineDeliveryOrPackage.ADR_CityTo
            : "";

    /// <summary>
    /// Each part carries its own leading symbol and spacing, so STATUS is a plain concatenation.
    /// </summary>
    public string STATUS_SCANTYPE => SCANTYPE;
    public string STATUS_DIRECTION => DIRECTION;
    public string STATUS_RESULT => RESULT;
    public string STATUS => SCANTYPE + DIRECTION + RESULT;

    /// <summary>
    /// The localization key is built from the enum name. For example, ScanType.Package looks up
    /// "Scan_Text_Status_Type_Package".
    /// </summary>
    public string SCANTYPE
    {
        get
        {
            if (ScanData == null)
            {
                return string.Empty;
            }

            return "⦿ " + Util.GetLocalized("Scan_Text_Status_Type_" + ScanData.ScanType);
        }
    }

    public string DIRECTION
    {
        get
        {
            if (ScanData == null)
            {
                return string.Empty;
            }

            // Same key scheme as SCANTYPE, using the scan direction's enum name.
            return "   ⇄ " + Util.GetLocalized("Scan_Text_Status_Direction_" + ScanData.ScanDirectionType);
        }
    }

    public string RESULT
    {
        get
        {
            if (ScanData == null)
            {
                return string.Empty;
            }

            // Same key scheme, using the ScanResult name, so every result value needs its own
            // localized entry.
            return "   ⥤ " + Util.GetLocalized("Scan_Text_Status_Result_" + ScanData.Result);
        }
    }

    /// <summary>
    /// False when there is no record. PACKAGE uses it to decide whether unscanned packages are
    /// flagged.
    /// </summary>
    public bool ISPACKAGESCAN => ScanData is { ScanType: ScanType.Package };

    public string CUSTOMER => ScanData?.Shipment is not null
        ? ScanData.Shipment.SHI_Customer
        : ScanData?.OnlineDeliveryOrPackage != null
            ? ScanData.OnlineDeliveryOrPackage.CUS_CustomerName
            : "";

    public string CUSTOMERNUMBER => ScanData?.Shipment is not null
        ? ScanData.Shipment.SHI_CustomerNumber
        : ScanData?.OnlineDeliveryOrPackage != null
            ? ScanData.OnlineDeliveryOrPackage.CUS_CustomerNumber
            : "";

    /// <summary>
    /// Unlike its neighbors, this falls back to localized "unknown" text rather than an empty
    /// string. SameShipmentScan compares this value, so two items without shipment or online data
    /// match on it.
    /// </summary>
    public string ORDERID => ScanData?.Shipment is not null
        ? ScanData.Shipment.SHI_DEL_Id
        : ScanData?.OnlineDeliveryOrPackage != null
            ? ScanData.OnlineDeliveryOrPackage.DEL_Id.ToString()
            : Util.GetLocalized("Scan_Text_Unknown");

    public string SENDERREFERENCE => ScanData?.Shipment is not null
        ? ScanData.Shipment.SHI_SenderReference
        : ScanData?.OnlineDeliveryOrPackage != null
            ? ScanData.OnlineDeliveryOrPackage.DEL_SenderReference
            : "";

    public string RECEIVERREFERENCE => ScanData?.Shipment is not null
        ? ScanData.Shipment.SHI_ReceiverReference
        : ScanData?.OnlineDeliveryOrPackage != null
            ? ScanData.OnlineDeliveryOrPackage.DEL_ReceiverReference
            : "";

    /// <summary>
    /// The phone numbers come from DeliveryAddressTo and DeliveryAddressFrom, not from the
    /// AddressTo and AddressFrom used by the address fields.
    /// </summary>
    public string DELIVERYPHONETO => ScanData?.Shipment is not null
        ? ScanData.Shipment.DeliveryAddressTo.ADR_Phone
        : ScanData?.OnlineDeliveryOrPackage != null
            ? ScanData.OnlineDeliveryOrPackage.ADR_PhoneTo
            : "";

    public string DELIVERYPHONEFROM => ScanData?.Shipment is not null
        ? ScanData.Shipment.DeliveryAddressFrom.ADR_Phone
        : ScanData?.OnlineDeliveryOrPackage != null
            ? ScanData.OnlineDeliveryOrPackage.ADR_PhoneFrom
            : "";

    /// <summary>
    /// An explicit shipment value wins over the calculated one. If a shipment exists but both are
    /// null, the online branch is skipped and "0" is returned. AREA, LOADMETER and WEIGHT follow
    /// the same order.
    /// </summary>
    public string VOLUME
    {
        get
        {
            if (ScanData?.Shipment != null)
            {
                if (ScanData.Shipment.SHI_Volume.HasValue)
                {
                    return Util.GetDecimalString(ScanData.Shipment.SHI_Volume.Value);
                }
                else if (ScanData.Shipment.SHI_CalculatedVolume.HasValue)
                {
                    return Util.GetDecimalString(ScanData.Shipment.SHI_CalculatedVolume.Value);
                }
            }
            else if (ScanData?.OnlineDeliveryOrPackage != null)
            {
                return Util.GetDecimalString(ScanData.OnlineDeliveryOrPackage.DEL_CalculatedVolume);
            }

            return "0";
        }
    }


    /// <summary>
    /// Same precedence as VOLUME: explicit area, then calculated area, then the online calculated
    /// area, else "0".
    /// </summary>
    public string AREA
    {
        get
        {
            if (ScanData?.Shipment != null)
            {
                if (ScanData.Shipment.SHI_Area.HasValue)
                {
                    return Util.GetDecimalString(ScanData.Shipment.SHI_Area.Value);
                }
                else if (ScanData.Shipment.SHI_CalculatedArea.HasValue)
                {
                    return Util.GetDecimalString(ScanData.Shipment.SHI_CalculatedArea.Value);
                }
            }
            else if (ScanData?.OnlineDeliveryOrPackage != null)
            {
                return Util.GetDecimalString(ScanData.OnlineDeliveryOrPackage.DEL_CalculatedArea);
            }

            return "0";
        }
    }

    /// <summary>
    /// Same precedence as VOLUME, applied to load meters.
    /// </summary>
    public string LOADMETER
    {
        get
        {
            if (ScanData?.Shipment != null)
            {
                if (ScanData.Shipment.SHI_LoadMeter.HasValue)
                {
                    return Util.GetDecimalString(ScanData.Shipment.SHI_LoadMeter.Value);
                }
                else if (ScanData.Shipment.SHI_CalculatedLoadMeter.HasValue)
                {
                    return Util.GetDecimalString(ScanData.Shipment.SHI_CalculatedLoadMeter.Value);
                }
            }
            else if (ScanData?.OnlineDeliveryOrPackage != null)
            {
                return Util.GetDecimalString(ScanData.OnlineDeliveryOrPackage.DEL_CalculatedLoadMeter);
            }

            return "0";
        }
    }

    /// <summary>
    /// Same precedence as VOLUME, applied to weight.
    /// </summary>
    public string WEIGHT
    {
        get
        {
            if (ScanData?.Shipment != null)
            {
                if (ScanData.Shipment.SHI_Weight.HasValue)
                {
                    return Util.GetDecimalString(ScanData.Shipment.SHI_Weight.Value);
                }
                else if (ScanData.Shipment.SHI_CalculatedWeight.HasValue)
                {
                    return Util.GetDecimalString(ScanData.Shipment.SHI_CalculatedWeight.Value);
                }
            }
            else if (ScanData?.OnlineDeliveryOrPackage != null)
            {
                return Util.GetDecimalString(ScanData.OnlineDeliveryOrPackage.DEL_CalculatedWeight);
            }

            return "0";
        }
    }

    /// <summary>
    /// The package measures below branch on the local Package and fall back to the online result.
    /// Unlike the shipment totals, they return an empty string, not "0", when neither exists.
    /// </summary>
    public string PACKAGEWEIGHT => ScanData?.Package != null
        ? Util.GetDecimalString(ScanData.Package.SPA_Weight)
        : ScanData?.OnlineDeliveryOrPackage is not null
            ? Util.GetDecimalString(ScanData.OnlineDeliveryOrPackage.PAC_Weight)
            : "";

    public string PACKAGELOADMETER => ScanData?.Package != null
        ? Util.GetDecimalString(ScanData.Package.SPA_LoadMeter)
        : ScanData?.OnlineDeliveryOrPackage is not null
            ? Util.GetDecimalString(ScanData.OnlineDeliveryOrPackage.PAC_LoadMeter)
            : "";

    public string PACKAGEDEPTH => ScanData?.Package != null
        ? Util.GetDecimalString(ScanData.Package.SPA_Depth)
        : ScanData?.OnlineDeliveryOrPackage is not null
            ? Util.GetDecimalString(ScanData.OnlineDeliveryOrPackage.PAC_Depth)
            : "";

    public string PACKAGEWIDTH => ScanData?.Package != null
        ? Util.GetDecimalString(ScanData.Package.SPA_Width)
        : ScanData?.OnlineDeliveryOrPackage is not null
            ? Util.GetDecimalString(ScanData.OnlineDeliveryOrPackage.PAC_Width)
            : "";

    public string PACKAGEHEIGHT => ScanData?.Package != null
        ? Util.GetDecimalString(ScanData.Package.SPA_Height)
        : ScanData?.OnlineDeliveryOrPackage is not null
            ? Util.GetDecimalString(ScanData.OnlineDeliveryOrPackage.PAC_Height)
            : "";

    /// <summary>
    /// Quantity is shown with plain ToString, not the decimal formatter the other package measures
    /// use.
    /// </summary>
    public string PACKAGEQUANTITY => ScanData?.Package != null
        ? ScanData.Package.SPA_Quantity.ToString()
        : ScanData?.OnlineDeliveryOrPackage is not null
            ? ScanData.OnlineDeliveryOrPackage.PAC_Quantity.ToString()
            : "";

    public string PACKAGEVOLUME => ScanData?.Package != null
        ? Util.GetDecimalString(ScanData.Package.SPA_Volume)
        : ScanData?.OnlineDeliveryOrPackage is not null
            ? Util.GetDecimalString(ScanData.OnlineDeliveryOrPackage.PAC_Volume)
            : "";

    public string PACKAGEAREA => ScanData?.Package != null
        ? Util.GetDecimalString(ScanData.Package.SPA_Area)
        : ScanData?.OnlineDeliveryOrPackage is not null
            ? Util.GetDecimalString(ScanData.OnlineDeliveryOrPackage.PAC_Area)
            : "";

    /// <summary>
    /// Only shipment records carry a stop index; online-only results show nothing.
    /// </summary>
    public string ADDRESSINDEX => ScanData?.Shipment is { } ? ScanData.StopXOfTotal : "";

    /// <summary>
    /// True only when an online result exists and reports that another resource blocks it.
    /// </summary>
    public bool OTHERRESORUCEBLOCKING => ScanData?.OnlineDeliveryOrPackage != null &&
                                         ScanData.OnlineDeliveryOrPackage.OtherResourceBlocking;

    /// <summary>
    /// A warning is suppressed whenever blocking applies, so at most one of the two flags is true.
    /// </summary>
    public bool OTHERRESOURCEWARNING => ScanData?.OnlineDeliveryOrPackage != null &&
                                        (ScanData.OnlineDeliveryOrPackage.OtherResourceWarning &&
                                         !OTHERRESORUCEBLOCKING);

    /// <summary>
    /// The crediting resource is shown only when one of the two flags above is set.
    /// </summary>
    public string OTHERRESOURCERESOURCE
    {
        get
        {
            if (ScanData?.OnlineDeliveryOrPackage != null)
            {
                if (OTHERRESORUCEBLOCKING || OTHERRESOURCEWARNING)
                {
                    return ScanData.OnlineDeliveryOrPackage.CreditedToOtherResourceResource;
                }
            }

            return "";
        }
    }

    /// <summary>
    /// Builds a fresh collection on every read. For package scans, a shipment package is flagged
    /// when no online package with the same id is scanned here, and an online package is flagged
    /// when it is not scanned here. When no online result exists, the shipment-package expression
    /// is null, so Flagged is null rather than true. Other scan types never flag.
    /// </summary>
    public ObservableCollection<PackageViewModel> PACKAGE
    {
        get
        {
            var packages = new List<PackageViewModel>();
            if (ISPACKAGESCAN)
            {
                if (ScanData?.Shipment?.ShipmentPackage is not null &&
                    ScanData.Shipment.ShipmentPackage.Count > 0)
                {
                    ScanData.Shipment.ShipmentPackage.ForEach(sp =>
                        packages.Add(new PackageViewModel(sp, ScanData?.OnlineDeliveryOrPackage)
                        {
                            Flagged = !ScanData?.OnlineDeliveryOrPackage?.Packages.Any(x =>
                                x.PAC_Id == sp.SPA_Id && x.IsScannedHere)
                        })
                    );
                }
                else
                {
                    ScanData?.OnlineDeliveryOrPackage?.Packages?.ForEach(srdp => packages.Add(new PackageViewModel(srdp)
                    {
                        Flagged = !srdp.IsScannedHere
                    }));
                }
            }
            else
            {
                if (ScanData?.Shipment?.ShipmentPackage is not null &&
                    ScanData.Shipment.ShipmentPackage.Count > 0)
                {
                    ScanData.Shipment.ShipmentPackage.ForEach(sp =>
                        packages.Add(new PackageViewModel(sp, ScanData?.OnlineDeliveryOrPackage)
                        {
                            Flagged = false
                        })
                    );
                }
                else
                {
                    ScanData?.OnlineDeliveryOrPackage?.Packages?.ForEach(srdp => packages.Add(new PackageViewModel(srdp)
                    {
                        Flagged = false
                    }));
                }
            }

            // Packages whose PAC_Id is 0 are dropped before the collection is built.
            return new ObservableCollection<PackageViewModel>(packages.Where(pac => pac.PAC_Id != 0));
        }
    }

    /// <summary>
    /// Returns an empty list, not null, when there is no online result.
    /// </summary>
    public List<ScanResultDeliveryPackage> UnscannedPackages =>
        ScanData?.OnlineDeliveryOrPackage?.Packages.Where(pac => !pac.IsScannedHere).ToList() ??
        new List<ScanResultDeliveryPackage>();

    /// <summary>
    /// Dates use the fixed yyyy-MM-dd pattern, so they do not follow the device culture.
    /// </summary>
    public string SHIPMENTDATE => ScanData?.Shipment?.SHI_ShipmentDate.ToString("yyyy-MM-dd") ?? "";

    public string ORDERDATE => ScanData?.Shipment?.SHI_OrderDate.ToString("yyyy-MM-dd") ?? "";

    /// <summary>
    /// Gives null, not an empty string, when there is no shipment.
    /// </summary>
    public string SHIPMENTID => ScanData?.Shipment?.SHI_Id.ToString();

    /// <summary>
    /// Can also be null when the shipment exists but has no current or next status.
    /// </summary>
    public string CURRENTSTATUS => ScanData?.Shipment is not null ? ScanData.Shipment.CurrentStatus?.SHS_Name : "";
    public string NEXTSTATUS => ScanData?.Shipment is not null ? ScanData.Shipment.NextStatus?.SHS_Name : "";

    public string ROUTENAME => ScanData?.Shipment is not null ? ScanData.Shipment.SHI_ROU_Name : "";

    public string CUSTOMERREFERENCEMOBILEPHONE =>
        ScanData?.Shipment is not null ? ScanData.Shipment.SHI_CustomerReferenceMobilePhone : "";

    public string CUSTOMERREFERENCEPHONE =>
        ScanData?.Shipment is not null ? ScanData.Shipment.SHI_CustomerReferencePhone : "";

    private List<ScanData> _scanDataList = new();

    /// <summary>
    /// If ShipmentPackage is non-null, its count is used even when it is 0, and the online packages
    /// are not consulted. When both counts are null, the lifted comparison null &gt; 0 is false.
    /// </summary>
    public bool PACKAGEROWSEXIST =>
        (ScanData?.Shipment?.ShipmentPackage?.Count ?? ScanData?.OnlineDeliveryOrPackage?.Packages?.Count) > 0;

    /// <summary>
    /// True with no record. Otherwise, when the online result is null, its LCA_Id comparison
    /// becomes null != 0, which is true. So a record without online data shows this unless the scan
    /// direction is LoadCarrier.
    /// </summary>
    public bool LOADCARRIER => ScanData == null ||
                               (ScanData.OnlineDeliveryOrPackage?.LCA_Id != 0 &&
                                ScanData.ScanDirectionType != ScanDirectionType.LoadCarrier);

    /// <summary>
    /// Counts only for FoundOne or FoundMisplaced scans on a shipment whose calculated package
    /// count is non-zero. Completed counts shipment packages whose SPA_Id is in the scanned ids.
    /// The total is the shipment package count, or the online package count when ShipmentPackage is
    /// null. Example: four shipment packages with scanned ids [3, 9], where only 3 belongs to the
    /// shipment, gives "1/4".
    /// </summary>
    private string CompletedPackages(List<int> scannedPackageIds)
    {
        var unit = Util.GetLocalized("Design_Package");
        if (ScanData.Result != ScanResult.FoundOne && ScanData.Result != ScanResult.FoundMisplaced)
        {
            return "";
        }

        if (ScanData.Shipment is null || ScanData.Shipment?.SHI_CalculatedPackages == 0)
        {
            return "";
        }

        int? completedPackages = ScanData.Shipment.ShipmentPackage?
            .Count(x => scannedPackageIds.Contains(x.SPA_Id));
        // The null-forgiving fallback is only reached when ShipmentPackage is null, and it then
        // depends on an online result being present.
        var nrOfPackages = ScanData.Shipment.ShipmentPackage?.Count
                           ?? ScanData.OnlineDeliveryOrPackage!.Packages.Count;

        if (nrOfPackages == 0)
        {
            return "";
        }


        // A null completed count, from a null ShipmentPackage, is shown as 0.
        return $"{completedPackages.GetValueOrDefault()}/{nrOfPackages}";
    }

    public void UpdateScanData()
    {
        // An empty property name tells binding that every property changed. This is how the
        // computed properties here, which raise no notifications of their own, get refreshed. It
        // runs before the message so receivers see the refreshed state.
        OnPropertyChanged("");
        WeakReferenceMessenger.Default.Send(new RefreshScanItemMessage(this));
    }

    /// <summary>
    /// Requires both ScanData and its online result to be non-null. It replaces the first package
    /// with the same PAC_Id in place and does nothing when no such id exists; it never adds
    /// packages. It raises no change notification, so bound views see the new package after
    /// UpdateScanData.
    /// </summary>
    public void MergePackageIntoMainScanData(ScanResultDeliveryPackage scanResultDeliveryPackage)
    {
        var pac = ScanData!.OnlineDeliveryOrPackage!.Packages.FirstOrDefault(x => x.PAC_Id == scanResultDeliveryPackage.PAC_Id);
        
        if (pac is not null)
        {
            ScanData.OnlineDeliveryOrPackage.Packages[ScanData.OnlineDeliveryOrPackage.Packages.IndexOf(pac)] =
                scanResultDeliveryPackage;
        }
    }

    /// <summary>
    /// Two items count as the same shipment when ORDERID, SHI_Id and SHI_ExternalId all agree. Load
    /// carriers are compared only when the argument's LCA_Id is positive, so swapping the two items
    /// can change the answer when only one of them has a load carrier.
    /// </summary>
    public bool SameShipmentScan(ScanItemViewModel scanItem)
    {
        // A missing record on either side never matches, even when both are missing.
        if (ScanData == null)
        {
            return false;
        }

        if (scanItem?.ScanData == null)
        {
            return false;
        }

        if (scanItem.ORDERID != ORDERID)
        {
            return false;
        }


        if (scanItem.ScanData.SHI_Id != ScanData.SHI_Id)
        {
            return false;
        }

        if (scanItem.ScanData.SHI_ExternalId != ScanData.SHI_ExternalId)
        {
            return false;
        }

        if (scanItem.ScanData?.OnlineDeliveryOrPackage?.LCA_Id > 0)
        {
            if (scanItem.ScanData?.OnlineDeliveryOrPackage?.LCA_Id != ScanData?.OnlineDeliveryOrPackage?.LCA_Id)
            {
                return false;
            }
        }

        return true;
    }
}
