/*
 * Wraps one synced shipment as a bindable view model. Its read-only properties turn the shipment,
 * its pickup and delivery addresses, and its child collections (packages, damages, loose items,
 * PODs, price items, extra services) into display strings, counts, flags and colors. Every getter
 * reads the shipment live, so each value is computed on read and none is stored. The constructor
 * attaches DataUpdated to the shipment's change event, and to both address events when both
 * addresses exist. DataUpdated then raises property-change notifications and, when an Item is
 * attached, sends an ItemChangedMessage. The _isConsignment flag chooses which address pair the
 * side widget colors inspect.
 */
using System;
using System.Linq;
using Microsoft.Maui.Controls;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Maui.Graphics;
using MvvmHelpers;
using Cyritia.Main.Mobile.Driver.DataMobile;
using Cyritia.Main.Mobile.Driver.Models;
using Cyritia.Main.Mobile.SyncData;
using Cyritia.Main.Mobile.Driver.Messages;
using CommunityToolkit.Mvvm.Messaging;
using Cyritia.Main.Mobile.Driver.CoreFunctionality;
using Shipment = Cyritia.Main.Mobile.Driver.DataMobile.Shipment;
using ShipmentCustomer = Cyritia.Main.Mobile.SyncData.ShipmentCustomer;

namespace Cyritia.Main.Mobile.Driver.ViewModels;

public class ShipmentViewModel : BaseViewModel
{
  #region TTY_TimeType

  /// <summary>
  /// The members carry no explicit values, so they number from Fallback = 0 up to AutoDispatchTime
  /// = 4 in declaration order. Inserting or reordering entries changes those numbers for anything
  /// that stores or compares them as integers.
  /// </summary>
  public enum TTY_TimeType
  {
    Fallback,
    ManualEdit,
    OpeningHours,
    ServiceTypeTime,
    AutoDispatchTime
  }

  #endregion TTY_TimeType

  /// <summary>
  /// Set once by the constructor. When true, the from/to widget colors read DeliveryAddressFrom and
  /// DeliveryAddressTo instead of AddressFrom and AddressTo.
  /// </summary>
  protected bool _isConsignment;

  public Shipment Shipment { get; set; }
  public ShipmentCustomer Customer { get; set; }
  /// <summary>
  /// Optional. When null, DataUpdated skips GetAddressIndexBase and sends no ItemChangedMessage.
  /// </summary>
  public Item Item { get; set; }
  /// <summary>
  /// Copied from the shipment once, in the constructor. DataUpdated does not refresh it, so a later
  /// change on the shipment does not show here.
  /// </summary>
  public int XXX_Id { get; set; }


  /// <summary>
  /// The shipment must be non-null, because its event and members are used at once. The handlers
  /// are attached before CalculateCurrentStatusAddressType runs. The address handlers are attached
  /// only when both AddressFrom and AddressTo exist: if either is missing, neither address is
  /// watched and only shipment-level changes reach DataUpdated.
  /// </summary>
  public ShipmentViewModel(Shipment shi, Item item = null, bool isConsignment = false)
  {
    Shipment = shi;
    // Through this handler, and the address handlers below, the shipment holds a reference to this
    // view model for as long as the subscription stands. This class removes none of them.
    Shipment.DataUpdated += DataUpdated;

    if (shi.AddressFrom != null && shi.AddressTo != null)
    {
      shi.AddressFrom.DataUpdated += DataUpdated;
      shi.AddressTo.DataUpdated += DataUpdated;
    }

    Item = item;
    XXX_Id = Shipment.XXX_Id;
    _isConsignment = isConsignment;
    // Runs once at construction, after the handlers are attached. DataUpdated repeats it whenever
    // SHI_AddressIndexFrom or SHI_AddressIndexTo changes.
    Shipment.CalculateCurrentStatusAddressType();
  }

  /// <summary>
  /// Handles change events from the shipment and, when subscribed, from its two addresses, matching
  /// on e.PropertyName only and never on the sender. A status change (CurrentStatus, NextStatus or
  /// SHI_SHS_Id) raises the status-related names. An address-index change recomputes the status
  /// address type and the item's index base. The two groups test different names, so one event
  /// sends at most one ItemChangedMessage. Whatever the property, the method ends by raising a
  /// change for every property.
  /// </summary>
  public void DataUpdated(object sender, SyncBaseDataChangedEventArgs e)
  {
    if (e.PropertyName == nameof(Shipment.CurrentStatus) || e.PropertyName == nameof(Shipment.NextStatus) ||
        e.PropertyName == nameof(Shipment.SHI_SHS_Id))
    {
      OnPropertyChanged(nameof(CURRENTSTATUS));
      OnPropertyChanged(nameof(CURRENTSTATUSTIME));
      OnPropertyChanged(nameof(NEXTSTATUS));
      OnPropertyChanged(nameof(ADDRESSINDEXNEXT));
      // These two names are raised as literal strings, so a rename of the bound names is not
      // caught at compile time, unlike the nameof calls above.
      OnPropertyChanged("ConsignmentShipments");
      OnPropertyChanged("OriginalShipments");

      if (Item != null)
      {
        // The message carries the attached Item, not this view model. WeakReferenceMessenger holds
        // recipients weakly, so a collected listener simply receives nothing.
        WeakReferenceMessenger.Default.Send(new ItemChangedMessage(Item));
      }
    }

    if (e.PropertyName == nameof(Shipment.SHI_AddressIndexFrom) ||
        e.PropertyName == nameof(Shipment.SHI_AddressIndexTo))
    {
      // Recomputed before Item.GetAddressIndexBase runs and before the message is sent, so
      // listeners reacting to ItemChangedMessage see the shipment after the recalculation.
      Shipment.CalculateCurrentStatusAddressType();
      Item?.GetAddressIndexBase();

      if (Item != null)
      {
        WeakReferenceMessenger.Default.Send(new ItemChangedMessage(Item));
      }
    }

    // An empty property name tells bindings that all properties changed. Every getter here is then
    // re-evaluated after each event, even one about an unrelated field, including the collection
    // getters that build fresh lists. This call repeats the targeted notifications above.
    OnPropertyChanged(string.Empty);
  }

  public int? ADDRESSINDEXFROM
  {
    get => Shipment.SHI_AddressIndexFrom;
  }
  public int? ADDRESSINDEXTO
  {
    get => Shipment.SHI_AddressIndexTo;
  }
  /// <summary>
  /// Read from the shipment each time and not cached here. DataUpdated raises this name when the
  /// status changes.
  /// </summary>
  public int? ADDRESSINDEXNEXT
  {
    get => Shipment.CurrentStatusAddressIndex;
  }

  public string ADDRESS3FROM
  {
    get => Shipment.AddressFrom?.ADR_AddrLine3;
  }

  public string ADDRESS2FROM
  {
    get => Shipment.AddressFrom?.ADR_AddrLine2;
  }

  public string ADDRESS2TO
  {
    get => Shipment.AddressTo?.ADR_AddrLine2;
  }

  public string ADDRESS3TO
  {
    get => Shipment.AddressTo?.ADR_AddrLine3;
  }

  public string ADDRESSFROM
  {
    get => Shipment.AddressFrom?.ADR_AddrLine1;
  }

  public string ADDRESSINFOFROM
  {
    get => Shipment.AddressFrom?.ADR_Info;
  }

  public string ADDRESSINFOTO
  {
    get => Shipment.AddressTo?.ADR_Info;
  }

  public string ADDRESSTO
  {
    get => Shipment.AddressTo?.ADR_AddrLine1;
  }

  /// <summary>
  /// Counts every extra service entry, active or not, while ADDSERVICE lists only the active ones.
  /// With two entries, one of them inactive, this returns 2 and ADDSERVICE holds 1.
  /// </summary>
  public int ADDSERVICECOUNT
  {
    get => Shipment.ShipmentAddService.Count;
  }

  /// <summary>
  /// Builds a new collection on every read, wrapping each active service, so a binding that
  /// re-reads after a notification gets a fresh instance. Returns null only when the shipment or
  /// its service collection is null.
  /// </summary>
  public ObservableRangeCollection<AddServiceViewModel> ADDSERVICE
  {
    get
    {
      if (Shipment != null && Shipment.ShipmentAddService != null)
      {
        var list = new ObservableRangeCollection<AddServiceViewModel>();

        foreach (var x in Shipment.ShipmentAddService.ObjectItems)
        {
          if (x.SHA_Active)
          {
            list.Add(new AddServiceViewModel(x));
          }
        }

        return list;
      }

      return null;
    }
  }

  public bool ALLOWDELIVERYNOTHOME
  {
    get => Shipment.SHI_AllowDeliveryNotHome;
  }
  /// <summary>
  /// A manually set SHI_Area wins over SHI_CalculatedArea, and a missing calculated value falls
  /// back to 0. With SHI_Area null and a calculated 12.5, the string comes from 12.5; with both
  /// null it comes from 0. EXTRADIMENSION1 to 5 follow the same rule.
  /// </summary>
  public string AREA
  {
    get => Shipment.SHI_Area != null
      ? GetDecimalString((decimal)Shipment.SHI_Area)
      : GetDecimalString(Shipment.SHI_CalculatedArea ?? 0);
  }

  public string CITYFROM
  {
    get => Shipment.AddressFrom?.ADR_City;
  }

  public string CITYTO
  {
    get => Shipment.AddressTo?.ADR_City;
  }

  public string COMMA
  {
    get => ",";
  }

  public string COMPANYFROM
  {
    get => Shipment.AddressFrom?.ADR_Company;
  }

  public string COMPANYTO
  {
    get => Shipment.AddressTo?.ADR_Company;
  }

  /// <summary>
  /// Revoked takes precedence: a revoked shipment shows the localized revoked text even when
  /// CurrentStatus is set. With neither set, it returns an empty string, never null.
  /// </summary>
  public string CURRENTSTATUS
  {
    get
    {
      var currentStatus = "";
      if (Shipment.SAS_Revoked)
        currentStatus = Cyritia.Main.Mobile.Driver.CoreFunctionality.Util.GetLocalized("Common_Revoked");
      else if (Shipment.CurrentStatus != null)
      {
        currentStatus = Shipment.CurrentStatus.SHS_Name;
      }

      // Append an extra space if device is Android and a pod is available
      // This is to ensure that the shipment status doesn't overlap the POD button
      if (Microsoft.Maui.Devices.DeviceInfo.Platform == DevicePlatform.Android)
      {
        // The space is added only on Android, only when the shipment has at least one POD
        // (INDICATORPOD non-empty), and only when EnabledProperties holds an INDICATORPOD entry
        // that is true. A missing entry counts as disabled.
        if (!string.IsNullOrEmpty(INDICATORPOD))
        {
          if (EnabledProperties?.ContainsKey("INDICATORPOD") == true && EnabledProperties["INDICATORPOD"])
          {
            currentStatus = currentStatus + " ";
          }
        }
      }

      return currentStatus;
    }
  }

  /// <summary>
  /// Reads the last entry of ShipmentStatusLog, so the result depends on that collection's order,
  /// and only when a current status exists. A log time of 14:05:30 yields "14:05". No log entry, a
  /// null time or DateTime's default value gives the localized unknown-time text.
  /// </summary>
  public string CURRENTSTATUSTIME
  {
    get
    {
      if (Shipment.CurrentStatus != null)
      {
        var log = Shipment.ShipmentStatusLog.LastOrDefault();

        var status = log?.SSL_LogTime;

        if (status != null && status != default(DateTime))
        {
          return ((DateTime)status).ToString("HH:mm");
        }
      }

      return Cyritia.Main.Mobile.Driver.CoreFunctionality.Util.GetLocalized("Shipment_StatusTimeUnknown");
    }
  }

  public string CUSTOMER
  {
    get => Shipment.SHI_Customer;
  }
  public string CUSTOMERCODE
  {
    get => Shipment.SHI_CustomerCode;
  }
  public string CUSTOMERNUMBER
  {
    get => Shipment.SHI_CustomerNumber;
  }
  public string CUSTOMERPROJECT
  {
    get => Shipment.SHI_CustomerProject;
  }
  public string CUSTOMERREFERENCE
  {
    get => Shipment.SHI_CustomerReference;
  }
  public string CUSTOMERREFERENCEMOBILEPHONE
  {
    get => Shipment.SHI_CustomerReferenceMobilePhone;
  }
  public string CUSTOMERREFERENCEPHONE
  {
    get => Shipment.SHI_CustomerReferencePhone;
  }

  /// <summary>
  /// Counts damages available in mobile whether or not they are active, while DAMAGE also requires
  /// DAM_Active. Three mobile-visible damages, one of them inactive, give 3 here and 2 in DAMAGE.
  /// </summary>
  public int DAMAGECOUNT
  {
    get => Shipment.ShipmentDamage.Count(x => x.DAM_DAT_AvailableInMobile);
  }

  public ObservableRangeCollection<DamageViewModel> DAMAGE
  {
    get
    {
      if (Shipment != null && Shipment.ShipmentDamage != null)
      {
        // The data container is read once per call and handed to each DamageViewModel.
        var dataContainer = ServerProxy.DataContainer;
        var list = new ObservableRangeCollection<DamageViewModel>();

        foreach (var x in Shipment.ShipmentDamage.ObjectItems)
        {
          if (x.DAM_Active && x.DAM_DAT_AvailableInMobile)
          {
            list.Add(new DamageViewModel(x, dataContainer));
          }
        }

        return list;
      }

      return null;
    }
  }

  public string DELIVERYADDRESS2FROM
  {
    get => Shipment.DeliveryAddressFrom?.ADR_AddrLine2;
  }
  /// <summary>
  /// These plain DIF flags compare each delivery address field with the matching shipment address
  /// field by string inequality. A missing delivery address (null) against a filled shipment field
  /// therefore counts as different: null vs "Floor 2" gives true, null vs null gives false.
  /// </summary>
  public bool DELIVERYADDRESS2FROMDIF
  {
    get => DELIVERYADDRESS2FROM != ADDRESS2FROM;
  }

  public string DELIVERYADDRESS2TO
  {
    get => Shipment.DeliveryAddressTo?.ADR_AddrLine2;
  }
  public bool DELIVERYADDRESS2TODIF
  {
    get => DELIVERYADDRESS2TO != ADDRESS2TO;
  }

  public string DELIVERYADDRESS3FROM
  {
    get => Shipment.DeliveryAddressFrom?.ADR_AddrLine3;
  }
  public bool DELIVERYADDRESS3FROMDIF
  {
    get => DELIVERYADDRESS3FROM != ADDRESS3FROM;
  }

  public string DELIVERYADDRESS3TO
  {
    get => Shipment.DeliveryAddressTo?.ADR_AddrLine3;
  }
  public bool DELIVERYADDRESS3TODIF
  {
    get => DELIVERYADDRESS3TO != ADDRESS3TO;
  }

  public string DELIVERYADDRESSFROM
  {
    get => Shipment.DeliveryAddressFrom?.ADR_AddrLine1;
  }
  public bool DELIVERYADDRESSFROMDIF
  {
    get => DELIVERYADDRESSFROM != ADDRESSFROM;
  }

  public string DELIVERYADDRESSFROMCOMPANY
  {
    get => Shipment.DeliveryAddressFrom?.ADR_Company;
  }
  public bool DELIVERYADDRESSFROMCOMPANYDIF
  {
    get => DELIVERYADDRESSFROMCOMPANY != COMPANYFROM;
  }

  public string DELIVERYADDRESSINFOFROM
  {
    get => Shipment.DeliveryAddressFrom?.ADR_Info;
  }
  public bool DELIVERYADDRESSINFOFROMDIF
  {
    get => DELIVERYADDRESSINFOFROM != ADDRESSINFOFROM;
  }

  public string DELIVERYADDRESSINFOTO
  {
    get => Shipment.DeliveryAddressTo?.ADR_Info;
  }
  public bool DELIVERYADDRESSINFOTODIF
  {
    get => DELIVERYADDRESSINFOTO != ADDRESSINFOTO;
  }

  public string DELIVERYADDRESSTO
  {
    get => Shipment.DeliveryAddressTo?.ADR_AddrLine1;
  }
  public bool DELIVERYADDRESSTODIF
  {
    get => DELIVERYADDRESSTO != ADDRESSTO;
  }

  public string DELIVERYADDRESSTOCOMPANY
  {
    get => Shipment.DeliveryAddressTo?.ADR_Company;
  }
  public bool DELIVERYADDRESSTOCOMPANYDIF
  {
    get => DELIVERYADDRESSTOCOMPANY != COMPANYTO;
  }

  public string DELIVERYCITYFROM
  {
    get => Shipment.DeliveryAddressFrom?.ADR_City;
  }
  public bool DELIVERYCITYFROMDIF
  {
    get => DELIVERYCITYFROM != CITYFROM;
  }

  public string DELIVERYCITYTO
  {
    get => Shipment.DeliveryAddressTo?.ADR_City;
  }
  public bool DELIVERYCITYTODIF
  {
    get => DELIVERYCITYTO != CITYTO;
  }

  /// <summary>
  /// The date and the time are gated by separate type ids over the same SHI_LatestDeliveryDateTime.
  /// With the date id set and the time id 0, this returns the culture's short date and DELIVERYTIME
  /// returns empty. LATESTDELIVERYDATE gives the same result.
  /// </summary>
  public string DELIVERYDATE
  {
    get
    {
      if (Shipment.SHI_LatestDeliveryDateTTY_Id != 0)
      {
        return Shipment.SHI_LatestDeliveryDateTime.ToShortDateString();
      }

      return string.Empty;
    }
  }
  public string DELIVERYTIME
  {
    get
    {
      if (Shipment.SHI_LatestDeliveryTimeTTY_Id != 0)
      {
        return Shipment.SHI_LatestDeliveryDateTime.ToString("HH:mm");
      }

      return string.Empty;
    }
  }

  public string DELIVERYDRIVERMESSAGEFROM
  {
    get => Shipment.DeliveryAddressFrom?.ADR_DriverMessage;
  }
  /// <summary>
  /// This group of DIF flags also requires the delivery value to be non-blank, so a missing or
  /// whitespace delivery value never reports a difference: null vs "Ring twice" gives false, while
  /// "Gate" vs "Ring twice" gives true. The entre code, fax, phone, street, street number, zip and
  /// zone flags follow the same rule.
  /// </summary>
  public bool DELIVERYDRIVERMESSAGEFROMDIF
  {
    get => DELIVERYDRIVERMESSAGEFROM != DRIVERMESSAGEFROM && !string.IsNullOrWhiteSpace(DELIVERYDRIVERMESSAGEFROM);
  }

  public string DELIVERYDRIVERMESSAGETO
  {
    get => Shipment.DeliveryAddressTo?.ADR_DriverMessage;
  }
  public bool DELIVERYDRIVERMESSAGETODIF
  {
    get => DELIVERYDRIVERMESSAGETO != DRIVERMESSAGETO && !string.IsNullOrWhiteSpace(DELIVERYDRIVERMESSAGETO);
  }

  public string DELIVERYENTRECODEFROM
  {
    get => Shipment.DeliveryAddressFrom?.ADR_EntreCode;
  }
  public bool DELIVERYENTRECODEFROMDIF
  {
    get => DELIVERYENTRECODEFROM != ENTRECODEFROM && !string.IsNullOrWhiteSpace(DELIVERYENTRECODEFROM);
  }

  public string DELIVERYENTRECODETO
  {
    get => Shipment.DeliveryAddressTo?.ADR_EntreCode;
  }
  public bool DELIVERYENTRECODETODIF
  {
    get => DELIVERYENTRECODETO != ENTRECODETO && !string.IsNullOrWhiteSpace(DELIVERYENTRECODETO);
  }

  public string DELIVERYFAXFROM
  {
    get => Shipment.DeliveryAddressFrom?.ADR_Fax;
  }
  public bool DELIVERYFAXFROMDIF
  {
    get => DELIVERYFAXFROM != FAXFROM && !string.IsNullOrWhiteSpace(DELIVERYFAXFROM);
  }

  public string DELIVERYFAXTO
  {
    get => Shipment.DeliveryAddressTo?.ADR_Fax;
  }
  public bool DELIVERYFAXTODIF
  {
    get => DELIVERYFAXTO != FAXTO && !string.IsNullOrWhiteSpace(DELIVERYFAXTO);
  }

  public string DELIVERYOPTIONS
  {
    get => Shipment.SHI_DeliveryOptions;
  }

  public string DELIVERYPHONEFROM
  {
    get => Shipment.DeliveryAddressFrom?.ADR_Phone;
  }
  public bool DELIVERYPHONEFROMDIF
  {
    get => DELIVERYPHONEFROM != PHONEFROM && !string.IsNullOrWhiteSpace(DELIVERYPHONEFROM);
  }

  public string DELIVERYPHONETO
  {
    get => Shipment.DeliveryAddressTo?.ADR_Phone;
  }
  public bool DELIVERYPHONETODIF
  {
    get => DELIVERYPHONETO != PHONETO && !string.IsNullOrWhiteSpace(DELIVERYPHONETO);
  }

  public string DELIVERYSTREETFROM
  {
    get => Shipment.DeliveryAddressFrom?.ADR_Street;
  }
  public bool DELIVERYSTREETFROMDIF
  {
    get => DELIVERYSTREETFROM != STREETFROM && !string.IsNullOrWhiteSpace(DELIVERYSTREETFROM);
  }

  public string DELIVERYSTREETNOFROM
  {
    get => Shipment.DeliveryAddressFrom?.ADR_StreetNo;
  }
  public bool DELIVERYSTREETNOFROMDIF
  {
    get => DELIVERYSTREETNOFROM != STREETNOFROM && !string.IsNullOrWhiteSpace(DELIVERYSTREETNOFROM);
  }

  public string DELIVERYSTREETNOTO
  {
    get => Shipment.DeliveryAddressTo?.ADR_StreetNo;
  }
  public bool DELIVERYSTREETNOTODIF
  {
    get => DELIVERYSTREETNOTO != STREETNOTO && !string.IsNullOrWhiteSpace(DELIVERYSTREETNOTO);
  }

  public string DELIVERYSTREETTO
  {
    get => Shipment.DeliveryAddressTo?.ADR_Street;
  }
  public bool DELIVERYSTREETTODIF
  {
    get => DELIVERYSTREETTO != STREETTO && !string.IsNullOrWhiteSpace(DELIVERYSTREETTO);
  }

  public string DELIVERYZIPCODEFROM
  {
    get => Shipment.DeliveryAddressFrom?.ADR_ZipCode;
  }
  public bool DELIVERYZIPCODEFROMDIF
  {
    get => DELIVERYZIPCODEFROM != ZIPCODEFROM && !string.IsNullOrWhiteSpace(DELIVERYZIPCODEFROM);
  }

  public string DELIVERYZIPCODETO
  {
    get => Shipment.DeliveryAddressTo?.ADR_ZipCode;
  }
  public bool DELIVERYZIPCODETODIF
  {
    get => DELIVERYZIPCODETO != ZIPCODETO && !string.IsNullOrWhiteSpace(DELIVERYZIPCODETO);
  }

  public string DELIVERYZONEFROM
  {
    get => Shipment.DeliveryAddressFrom?.ADR_Zone;
  }
  public bool DELIVERYZONEFROMDIF
  {
    get => DELIVERYZONEFROM != ZONEFROM && !string.IsNullOrWhiteSpace(DELIVERYZONEFROM);
  }

  public string DELIVERYZONETO
  {
    get => Shipment.DeliveryAddressTo?.ADR_Zone;
  }
  public bool DELIVERYZONETODIF
  {
    get => DELIVERYZONETO != ZONETO && !string.IsNullOrWhiteSpace(DELIVERYZONETO);
  }

  public string DISTANCEKM
  {
    get => GetDecimalString(Shipment.SHI_DistanceKM);
  }

  public string DRIVERMESSAGE
  {
    get => Shipment.SHI_DriverMessage;
  }
  public string DRIVERMESSAGEFROM
  {
    get => Shipment.AddressFrom?.ADR_DriverMessage;
  }
  public string DRIVERMESSAGETO
  {
    get => Shipment.AddressTo?.ADR_DriverMessage;
  }

  /// <summary>
  /// An id of 0 marks that part as unset. ToShortDateString follows the current culture, whereas
  /// the estimated and ferry dates below use a fixed yyyy-MM-dd pattern.
  /// </summary>
  public string EARLIESTDELIVERYDATE
  {
    get
    {
      if (Shipment.SHI_EarliestDeliveryDateTTY_Id != 0)
      {
        return Shipment.SHI_EarliestDeliveryDateTime.ToShortDateString();
      }

      return string.Empty;
    }
  }
  public string EARLIESTDELIVERYTIME
  {
    get
    {
      if (Shipment.SHI_EarliestDeliveryTimeTTY_Id != 0)
      {
        return Shipment.SHI_EarliestDeliveryDateTime.ToString("HH:mm");
      }

      return string.Empty;
    }
  }

  /// <summary>
  /// Earliest and latest pickup each have their own date id and time id, gated like the delivery
  /// pair.
  /// </summary>
  public string EARLIESTPICKUPDATE
  {
    get
    {
      if (Shipment.SHI_EarliestPickUpDateTTY_Id != 0)
      {
        return Shipment.SHI_EarliestPickUpDateTime.ToShortDateString();
      }

      return string.Empty;
    }
  }
  public string EARLIESTPICKUPTIME
  {
    get
    {
      if (Shipment.SHI_EarliestPickUpTimeTTY_Id != 0)
      {
        return Shipment.SHI_EarliestPickUpDateTime.ToString("HH:mm");
      }

      return string.Empty;
    }
  }

  public string ENTRECODEFROM
  {
    get => Shipment.AddressFrom?.ADR_EntreCode;
  }
  public string ENTRECODETO
  {
    get => Shipment.AddressTo?.ADR_EntreCode;
  }

  public string EXTERNALID
  {
    get => Shipment.SHI_ExternalId;
  }
  public string DELEXTERNALID
  {
    get => Shipment.SHI_DEL_ExternalId;
  }
  public string EXTERNALMESSAGE
  {
    get => Shipment.SHI_ExternalMessage;
  }

  public string EXTRADIMENSION1
  {
    get => Shipment.SHI_ExtraDimension1 != null
      ? GetDecimalString((decimal)Shipment.SHI_ExtraDimension1)
      : GetDecimalString(Shipment.SHI_CalculatedExtraDimension1 ?? 0);
  }
  public string EXTRADIMENSION2
  {
    get => Shipment.SHI_ExtraDimension2 != null
      ? GetDecimalString((decimal)Shipment.SHI_ExtraDimension2)
      : GetDecimalString(Shipment.SHI_CalculatedExtraDimension2 ?? 0);
  }
  public string EXTRADIMENSION3
  {
    get => Shipment.SHI_ExtraDimension3 != null
      ? GetDecimalString((decimal)Shipment.SHI_ExtraDimension3)
      : GetDecimalString(Shipment.SHI_CalculatedExtraDimension3 ?? 0);
  }
  public string EXTRADIMENSION4
  {
    get => Shipment.SHI_ExtraDimension4 != null
      ? GetDecimalString((decimal)Shipment.SHI_ExtraDimension4)
      : GetDecimalString(Shipment.SHI_CalculatedExtraDimension4 ?? 0);
  }
  public string EXTRADIMENSION5
  {
    get => Shipment.SHI_ExtraDimension5 != null
      ? GetDecimalString((decimal)Shipment.SHI_ExtraDimension5)
      : GetDecimalString(Shipment.SHI_CalculatedExtraDimension5 ?? 0);
  }
  public string EXTRAID1
  {
    get => Shipment.SHI_ExtraId1;
  }
  public string EXTRAID2
  {
    get => Shipment.SHI_ExtraId2;
  }
  public string EXTRAID3
  {
    get => Shipment.SHI_ExtraId3;
  }
  public string EXTRAID4
  {
    get => Shipment.SHI_ExtraId4;
  }
  public string EXTRAID5
  {
    get => Shipment.SHI_ExtraId5;
  }

  public string FAXFROM
  {
    get => Shipment.AddressFrom?.ADR_Fax;
  }
  public string FAXTO
  {
    get => Shipment.AddressTo?.ADR_Fax;
  }

  public string FREIGHTBILL
  {
    get => Shipment.SHI_FreightBill;
  }

  public string GOODSTYPE
  {
    get => Shipment.SHI_GoodsType;
  }

  public string LATESTDELIVERYDATE
  {
    get
    {
      if (Shipment.SHI_LatestDeliveryDateTTY_Id != 0)
      {
        return Shipment.SHI_LatestDeliveryDateTime.ToShortDateString();
      }

      return string.Empty;
    }
  }
  public string LATESTDELIVERYTIME
  {
    get
    {
      if (Shipment.SHI_LatestDeliveryTimeTTY_Id != 0)
      {
        return Shipment.SHI_LatestDeliveryDateTime.ToString("HH:mm");
      }

      return string.Empty;
    }
  }

  public string LATESTPICKUPDATE
  {
    get
    {
      if (Shipment.SHI_LatestPickUpDateTTY_Id != 0)
      {
        return Shipment.SHI_LatestPickUpDateTime.ToShortDateString();
      }

      return string.Empty;
    }
  }
  public string LATESTPICKUPTIME
  {
    get
    {
      if (Shipment.SHI_LatestPickUpTimeTTY_Id != 0)
      {
        return Shipment.SHI_LatestPickUpDateTime.ToString("HH:mm");
      }

      return string.Empty;
    }
  }

  /// <summary>
  /// Formats the first non-null of the manual load meter, the calculated load meter and 0. VOLUME
  /// and WEIGHT use the same chain.
  /// </summary>
  public string LOADMETER
  {
    get => GetDecimalString(Shipment.SHI_LoadMeter ?? Shipment.SHI_CalculatedLoadMeter ?? 0);
  }

  public string MESSAGE
  {
    get => Shipment.SHI_Message;
  }
  public string MESSAGEEXTRA
  {
    get => Shipment.SHI_MessageExtra;
  }

  public string NEXTSTATUS
  {
    get => Shipment.NextStatus?.SHS_Name;
  }

  public string ORDERDATE
  {
    // DateTime's default value is treated as no date and shown as empty.
    get => Shipment.SHI_OrderDate != default(DateTime) ? Shipment.SHI_OrderDate.ToShortDateString() : string.Empty;
  }
  public string ORDERID
  {
    get => Shipment.SHI_DEL_Id;
  }
  public string ORDERPRICE
  {
    get => Shipment.SHI_OrderPrice;
  }
  public string ORDERRECEIVER
  {
    get => Shipment.SHI_OrderReceiver;
  }

  /// <summary>
  /// Any value of 0 or below falls back to the calculated count. SHI_Packages 0 with a calculated 4
  /// gives 4; SHI_Packages 3 gives 3 whatever the calculated value is.
  /// </summary>
  public int PACKAGES
  {
    get => Shipment.SHI_Packages > 0 ? Shipment.SHI_Packages : Shipment.SHI_CalculatedPackages;
  }
  public int PACKAGESTOTAL
  {
    get => Shipment.ShipmentPackage.Count;
  }

  /// <summary>
  /// Sums SPA_Quantity over packages that are neither revoked, abandoned nor rejected, while
  /// PACKAGESTOTAL counts every package row. Rows with quantities 3 and 2 plus a revoked 5 give 5
  /// here and 3 there. Rejection is checked against ServerProxy.DataContainer for each package.
  /// </summary>
  public int PACKAGECOUNT
  {
    get => Shipment.ShipmentPackage
      .Where(pac => !pac.SPA_Revoked
      && !pac.SPA_Abandoned
      && !pac.SPA_SCA_Rejected(ServerProxy.DataContainer))
      .Sum(pac => pac.SPA_Quantity);
  }
  /// <summary>
  /// Keeps packages that are neither revoked nor abandoned. Unlike PACKAGECOUNT it does not check
  /// rejection, so a rejected package still appears in this list.
  /// </summary>
  public ObservableRangeCollection<PackageViewModel> PACKAGE
  {
    get
    {
      if (Shipment != null && Shipment.ShipmentPackage != null)
      {
        var list = new ObservableRangeCollection<PackageViewModel>();

        foreach (var x in Shipment.ShipmentPackage.ObjectItems.Where(x => !x.SPA_Revoked))
        {
          if (!x.SPA_Abandoned && !x.SPA_Revoked)
          {
            list.Add(new PackageViewModel(x));
          }
        }

        return list;
      }

      return null;
    }
  }

  public int LOOSEITEMCOUNT
  {
    get => Shipment.ShipmentLooseItem.Count;
  }
  /// <summary>
  /// Every loose item appears in the list. Items that are active or have a name are wrapped as they
  /// are; only inactive, unnamed ones get their type resolved from the data container and passed
  /// in.
  /// </summary>
  public ObservableRangeCollection<LooseItemViewModel> LOOSEITEM
  {
    get
    {
      if (Shipment != null && Shipment.ShipmentLooseItem != null)
      {
        var list = new ObservableRangeCollection<LooseItemViewModel>();

        foreach (var x in Shipment.ShipmentLooseItem.ObjectItems)
        {
          if (x.DLB_Active || !string.IsNullOrEmpty(x.LIT_Name))
          {
            list.Add(new LooseItemViewModel(x));
          }
          else
          {
            list.Add(new LooseItemViewModel(x, x.LIT_Type(ServerProxy.DataContainer)));
          }
        }

        return list;
      }

      return null;
    }
  }

  public string PHONEFROM
  {
    get => Shipment.AddressFrom?.ADR_Phone;
  }
  public string PHONETO
  {
    get => Shipment.AddressTo?.ADR_Phone;
  }

  /// <summary>
  /// Gated on SHI_LatestPickupTime being non-default rather than on a type id, so it shows whenever
  /// that timestamp is set.
  /// </summary>
  public string PICKUPDATE
  {
    get => Shipment.SHI_LatestPickupTime != default(DateTime) ? Shipment.SHI_LatestPickupTime.ToShortDateString() : string.Empty;
  }
  public string PICKUPTIME
  {
    get => Shipment.SHI_LatestPickupTime != default(DateTime) ? Shipment.SHI_LatestPickupTime.ToString("HH:mm") : string.Empty;
  }

  public int PODCOUNT
  {
    get => Shipment.ShipmentPod.Count;
  }
  /// <summary>
  /// Wraps every POD without any filter.
  /// </summary>
  public ObservableRangeCollection<PodViewModel> POD
  {
    get
    {
      if (Shipment != null && Shipment.ShipmentPod != null)
      {
        var list = new ObservableRangeCollection<PodViewModel>();

        foreach (var x in Shipment.ShipmentPod.ObjectItems)
        {
          list.Add(new PodViewModel(x));
        }

        return list;
      }

      return null;
    }
  }

  /// <summary>
  /// Applies the same SPI_Active filter that PRICEITEM uses.
  /// </summary>
  public int PRICEITEMCOUNT
  {
    get => Shipment.ShipmentPriceItem.Where(item => item.SPI_Active).Count();
  }
  public ObservableRangeCollection<PriceItemViewModel> PRICEITEM
  {
    get
    {
      if (Shipment != null && Shipment.ShipmentPriceItem != null)
      {
        var list = new ObservableRangeCollection<PriceItemViewModel>();

        // ToList takes a snapshot first, so the loop walks that copy rather than the live
        // collection.
        foreach (var x in Shipment.ShipmentPriceItem.ObjectItems.ToList())
        {
          if (x.SPI_Active)
          {
            list.Add(new PriceItemViewModel(x));
          }
        }

        return list;
      }

      return null;
    }
  }

  /// <summary>
  /// Formatted with the invariant culture, so the text does not vary with the device's regional
  /// settings.
  /// </summary>
  public string PRODUCTS
  {
    get => Shipment.SHI_Products.ToString(CultureInfo.InvariantCulture);
  }
  public string PROJECTNUMBER
  {
    get => Shipment.SHI_ProjectNumber;
  }
  public string RECEIVERREFERENCE
  {
    get => Shipment.SHI_ReceiverReference;
  }

  /// <summary>
  /// A localized yes or no from the shipment's Scanned flag, independent of the SCANNEDPACKAGES
  /// count.
  /// </summary>
  public string SCANNED
  {
    get => Cyritia.Main.Mobile.Driver.CoreFunctionality.Util.GetLocalized(Shipment.Scanned ? "Common_Yes" : "Common_No");
  }
  /// <summary>
  /// Walks every package scan in the data container on each read, so its cost grows with the total
  /// number of scans across all shipments. With three departure scans by the current resource for
  /// this shipment, two of them on the same package, the result is "2". Arrival scans, scans by
  /// other resources and scans on other shipments' packages are skipped.
  /// </summary>
  public string SCANNEDPACKAGES
  {
    get
    {
      var scannedPackages = 0;
      var loadedPackages = new List<Key>();

      foreach (var x in ServerProxy.DataContainer.ShipmentPackageScans)
      {
        // A package is counted once per matching departure scan by the current resource
        // (PersistentData.RES_Id) for this shipment; each counted package's key is added to
        // loadedPackages, so the Contains check keeps the same package from being counted twice.
        if (x.SPL_Departure && x.SPL_RES_Id == PersistentData.RES_Id && x.ShipmentPackage != null &&
            x.ShipmentPackage.SPA_SHI_Id == Shipment.SHI_Id && !loadedPackages.Contains(x.ShipmentPackage.Key))
        {
          loadedPackages.Add(x.ShipmentPackage.Key);
          scannedPackages++;
        }
      }

      return scannedPackages.ToString();
    }
  }

  public string SENDERINSTRUCTION
  {
    get => Shipment.SHI_SenderInstruction;
  }
  public string SENDERREFERENCE
  {
    get => Shipment.SHI_SenderReference;
  }

  public string SERVICETYPE
  {
    get => Shipment.SHI_ServiceType;
  }
  public string SERVICETYPECODE
  {
    get => Shipment.SHI_ServiceTypeCode;
  }

  /// <summary>
  /// Falls back to the order date when the shipment date is unset, and to an empty string when both
  /// hold DateTime's default value.
  /// </summary>
  public string SHIPMENTDATE
  {
    get => Shipment.SHI_ShipmentDate != default(DateTime)
      ? Shipment.SHI_ShipmentDate.ToShortDateString()
      : (Shipment.SHI_OrderDate != default(DateTime))
        ? Shipment.SHI_OrderDate.ToShortDateString()
        : string.Empty;
  }
  public string SHIPMENTID
  {
    get => Shipment.SHI_ShipmentId;
  }
  /// <summary>
  /// A shipment type not listed here gives an empty string instead of a label.
  /// </summary>
  public string SHIPMENTTYPE
  {
    get
    {
      switch (Shipment.ShipmentType)
      {
        case Shipment.ShipmentTypes.PointToPoint:
          return Cyritia.Main.Mobile.Driver.CoreFunctionality.Util.GetLocalized("Common_PointToPoint");
        case Shipment.ShipmentTypes.Pickup:
          return Cyritia.Main.Mobile.Driver.CoreFunctionality.Util.GetLocalized("Common_Pickup");
        case Shipment.ShipmentTypes.LineHaul:
          return Cyritia.Main.Mobile.Driver.CoreFunctionality.Util.GetLocalized("Common_Linehaul");
        case Shipment.ShipmentTypes.Delivery:
          return Cyritia.Main.Mobile.Driver.CoreFunctionality.Util.GetLocalized("Common_Delivery");
        default:
          return string.Empty;
      }
    }
  }

  public string STREETFROM
  {
    get => Shipment.AddressFrom?.ADR_Street;
  }
  public string STREETNOFROM
  {
    get => Shipment.AddressFrom?.ADR_StreetNo;
  }
  /// <summary>
  /// String concatenation treats null as empty, so a missing address gives " " and a street without
  /// a number gives "Main ", never null.
  /// </summary>
  public string STREETCOMPLETEFROM
  {
    get => STREETFROM + " " + STREETNOFROM;
  }

  public string STREETNOTO
  {
    get => Shipment.AddressTo?.ADR_StreetNo;
  }
  public string STREETTO
  {
    get => Shipment.AddressTo?.ADR_Street;
  }
  public string STREETCOMPLETETO
  {
    get => STREETTO + " " + STREETNOTO;
  }

  public string TIMEMINUTES
  {
    get => GetDecimalString(Shipment.SHI_TimeMinutes);
  }

  public string VEHICLETYPE
  {
    get => Shipment.SHI_VehicleType;
  }
  public string VEHICLETYPECODE
  {
    get => Shipment.SHI_VehicleTypeCode;
  }

  public string VOLUME
  {
    get => GetDecimalString(Shipment.SHI_Volume ?? Shipment.SHI_CalculatedVolume ?? 0);
  }
  public string WEIGHT
  {
    get => GetDecimalString(Shipment.SHI_Weight ?? Shipment.SHI_CalculatedWeight ?? 0);
  }

  public string ZIPCODEFROM
  {
    get => Shipment.AddressFrom?.ADR_ZipCode;
  }
  public string ZIPCODETO
  {
    get => Shipment.AddressTo?.ADR_ZipCode;
  }

  public string ZONEFROM
  {
    get => Shipment.AddressFrom?.ADR_Zone;
  }
  public string ZONETO
  {
    get => Shipment.AddressTo?.ADR_Zone;
  }

  public string ROUTENAME
  {
    get => Shipment.SHI_ROU_Name;
  }

  /// <summary>
  /// A manual estimate wins over the automatic one, and each counts as unset when it equals
  /// DateTime's default value. With no manual value and an automatic estimate at 09:30, this shows
  /// "09:30"; with neither, it is empty.
  /// </summary>
  public string ESTIMATEDDELIVERYTIME
  {
    get => (Shipment.SHI_EstimatedDeliveryTime != default(DateTime))
      ? Shipment.SHI_EstimatedDeliveryTime.ToString("HH:mm")
      : (Shipment.SHI_AutomaticEstimatedDeliveryTime != default(DateTime))
        ? Shipment.SHI_AutomaticEstimatedDeliveryTime.ToString("HH:mm")
        : string.Empty;
  }
  /// <summary>
  /// Same precedence as ESTIMATEDDELIVERYTIME, but with the fixed yyyy-MM-dd pattern, so the layout
  /// does not follow the device culture the way DELIVERYDATE does.
  /// </summary>
  public string ESTIMATEDDELIVERYDATE
  {
    get => (Shipment.SHI_EstimatedDeliveryTime != default(DateTime))
      ? Shipment.SHI_EstimatedDeliveryTime.ToString("yyyy-MM-dd")
      : (Shipment.SHI_AutomaticEstimatedDeliveryTime != default(DateTime))
        ? Shipment.SHI_AutomaticEstimatedDeliveryTime.ToString("yyyy-MM-dd")
        : string.Empty;
  }

  public string ESTIMATEDPICKUPTIME
  {
    get => (Shipment.SHI_EstimatedPickupTime != default(DateTime))
          ? Shipment.SHI_EstimatedPickupTime.ToString("HH:mm")
          : (Shipment.SHI_AutomaticEstimatedPickupTime != default(DateTime))
            ? Shipment.SHI_AutomaticEstimatedPickupTime.ToString("HH:mm")
            : string.Empty;
  }
  public string ESTIMATEDPICKUPDATE
  {
    get => (Shipment.SHI_EstimatedPickupTime != default(DateTime))
          ? Shipment.SHI_EstimatedPickupTime.ToString("yyyy-MM-dd")
          : (Shipment.SHI_AutomaticEstimatedPickupTime != default(DateTime))
            ? Shipment.SHI_AutomaticEstimatedPickupTime.ToString("yyyy-MM-dd")
            : string.Empty;
  }

  public bool ISPICKUPFERRY
  {
    // A missing AddressFrom counts as not ferry-adjacent. The other ferry and hub checks below
    // need their addresses.
    get => Shipment.AddressFrom?.ADR_ToFerryAdjacent == true || Shipment.AddressFrom?.ADR_FromFerryAdjacent == true;
  }
  /// <summary>
  /// Consignment counterpart of ISPICKUPFERRY: either ferry flag on the first pickup address makes
  /// it true.
  /// </summary>
  public bool ISFIRSTPICKUPFERRY
  {
    get => Shipment.DeliveryAddressFrom.ADR_ToFerryAdjacent || Shipment.DeliveryAddressFrom.ADR_FromFerryAdjacent;
  }
  /// <summary>
  /// Any hub id above zero counts as a hub; 0 or a negative id means no hub.
  /// </summary>
  public bool ISFIRSTPICKUPHUB
  {
    get => Shipment.DeliveryAddressFrom.ADR_HUB_Id > 0;
  }
  public bool ISDELIVERYFERRY
  {
    get => Shipment.AddressTo.ADR_FromFerryAdjacent || Shipment.AddressTo.ADR_ToFerryAdjacent;
  }
  public bool ISLASTDELIVERYFERRY
  {
    get => Shipment.DeliveryAddressTo.ADR_FromFerryAdjacent || Shipment.DeliveryAddressTo.ADR_ToFerryAdjacent;
  }
  public bool ISLASTDELIVERYHUB
  {
    get => Shipment.DeliveryAddressTo.ADR_HUB_Id > 0;
  }

  public string FERRYDESCRIPTION
  {
    get => Shipment.SHI_FBO_Descr;
  }
  /// <summary>
  /// A missing ferry cost is formatted as 0.
  /// </summary>
  public string FERRYCOST
  {
    get => this.GetDecimalString(Shipment.SHI_FBO_Cost ?? 0);
  }
  /// <summary>
  /// A blank code is passed through unchanged, so null stays null. Otherwise the code is appended
  /// to "Ferry_" to form the localization key.
  /// </summary>
  public string FERRYSTATUS
  {
    get => string.IsNullOrWhiteSpace(Shipment.SHI_FBO_FBT) ? Shipment.SHI_FBO_FBT :
        Cyritia.Main.Mobile.Driver.CoreFunctionality.Util.GetLocalized("Ferry_" + Shipment.SHI_FBO_FBT);
  }
  public string FERRYNAME
  {
    get => Shipment.SHI_FDE_Name;
  }
  /// <summary>
  /// Departure and arrival each split one timestamp into a yyyy-MM-dd date and an HH:mm time. Both
  /// parts are empty when the timestamp holds DateTime's default value.
  /// </summary>
  public string FERRYDEPARTUREDATE
  {
    get => Shipment.SHI_FBO_DepartureDateTime == default(DateTime) ? string.Empty : Shipment.SHI_FBO_DepartureDateTime.ToString("yyyy-MM-dd");
  }
  public string FERRYDEPARTURETIME
  {
    get => Shipment.SHI_FBO_DepartureDateTime != default(DateTime) ? Shipment.SHI_FBO_DepartureDateTime.ToString("HH:mm") : string.Empty;
  }
  public string FERRYARRIVALDATE
  {
    get => Shipment.SHI_FBO_ArrivalDateTime != default(DateTime) ? Shipment.SHI_FBO_ArrivalDateTime.ToString("yyyy-MM-dd") : string.Empty;
  }
  public string FERRYARRIVALTIME
  {
    get => Shipment.SHI_FBO_ArrivalDateTime != default(DateTime) ? Shipment.SHI_FBO_ArrivalDateTime.ToString("HH:mm") : string.Empty;
  }

  public int SHIPMENTTRAILID
  {
    get => Shipment.SHI_TRA_Id;
  }
  public string SHIPMENTTRAILNAME
  {
    get => Shipment.SHI_TRA_Name;
  }
  public string SHIPMENTTRAILCODE
  {
    get => Shipment.SHI_TRA_Code;
  }

  public int DELIVERYTRAILID
  {
    get => Shipment.DEL_TRA_Id;
  }
  public string DELIVERYTRAILNAME
  {
    get => Shipment.DEL_TRA_Name;
  }
  public string DELIVERYTRAILCODE
  {
    get => Shipment.DEL_TRA_Code;
  }

  public string DELIVERYOPTIONNAMES
  {
    get => Shipment.SHI_DeliveryOptionNames;
  }

  public string TRAILERNAME
  {
    get => Shipment.SHI_TrailerName;
  }
  public string TRAILERNUMBER
  {
    get => Shipment.SHI_TrailerNumber;
  }
  public string TRAILERREGNR
  {
    get => Shipment.SHI_TrailerRegNr;
  }
  public string TRAILERSUPPLIER
  {
    get => Shipment.SHI_TrailerSupplier;
  }

  /// <summary>
  /// Each indicator returns a glyph padded with spaces when the shipment has the matching data, and
  /// an empty string otherwise. CURRENTSTATUS relies on INDICATORPOD being empty to detect a
  /// shipment without PODs.
  /// </summary>
  public string INDICATORATTACHMENT
  {
    get => Shipment.ShipmentAttachment.Any() ? " \uF0C6" : "";
  }
  public string INDICATORIMAGEATTACHMENT
  {
    get => null;
  }
  public string INDICATORFILEATTACHMENT
  {
    get => null;
  }
  public string INDICATORDAMAGE
  {
    get => Shipment.ShipmentDamage.Any() ? " \uF111 " : "";
  }
  public string INDICATORPACKAGE
  {
    // Shows the package glyph when package rows exist or when the SHI_Packages count is positive.
    // A shipment with no rows but a count of 2 still shows it.
    get => (Shipment.ShipmentPackage.Any() || Shipment.SHI_Packages > 0) ? " \uF49E " : "";
  }
  public string INDICATORPOD
  {
    get => Shipment.ShipmentPod.Any() ? "\uF573 " : "";
  }
  public string INDICATORADDSERVICE
  {
    get => Shipment.ShipmentAddService.Any() ? " \uF02B " : "";
  }
  public string INDICATORLOOSEITEM
  {
    get => Shipment.ShipmentLooseItem.Any() ? " \uF53E " : "";
  }
  public string INDICATORPRICEITEM
  {
    get => Shipment.ShipmentPriceItem.Any() ? " $ " : "";
  }
  public string INDICATORDELIVERYNOTHOME
  {
    get => Shipment.SHI_AllowDeliveryNotHome ? "\uE509 " : "";
  }
  public string DELIVERYADDRESSHUBNAMEFROM
  {
    get => Shipment.DeliveryAddressFrom?.ADR_HUB_Name;
  }
  /// <summary>
  /// The hub name, hub text and email comparisons use the plain inequality rule, so a missing
  /// delivery value against a filled shipment value reports a difference.
  /// </summary>
  public bool DELIVERYADDRESSHUBNAMEFROMDIF
  {
    get => DELIVERYADDRESSHUBNAMEFROM != ADDRESSHUBNAMEFROM;
  }

  public string DELIVERYADDRESSHUBNAMETO
  {
    get => Shipment.DeliveryAddressTo?.ADR_HUB_Name;
  }
  public bool DELIVERYADDRESSHUBNAMETODIF
  {
    get => DELIVERYADDRESSHUBNAMETO != ADDRESSHUBNAMETO;
  }

  public string ADDRESSHUBNAMETO
  {
    get => Shipment.AddressTo?.ADR_HUB_Name;
  }
  public string ADDRESSHUBNAMEFROM
  {
    get => Shipment.AddressFrom?.ADR_HUB_Name;
  }

  public string DELIVERYADDRESSHUBTEXTTO
  {
    get => Shipment.DeliveryAddressTo?.ADR_HUB_Text;
  }
  public bool DELIVERYADDRESSHUBTEXTTODIF
  {
    get => DELIVERYADDRESSHUBTEXTTO != ADDRESSHUBTEXTTO;
  }

  public string DELIVERYADDRESSHUBTEXTFROM
  {
    get => Shipment.DeliveryAddressFrom?.ADR_HUB_Text;
  }
  public bool DELIVERYADDRESSHUBTEXTFROMDIF
  {
    get => DELIVERYADDRESSHUBTEXTFROM != ADDRESSHUBTEXTFROM;
  }

  public string ADDRESSHUBTEXTTO
  {
    get => Shipment.AddressTo?.ADR_HUB_Text;
  }
  public string ADDRESSHUBTEXTFROM
  {
    get => Shipment.AddressFrom?.ADR_HUB_Text;
  }

  public string CUSTOMERPHONE1
  {
    get => Shipment.SHI_CustomerPhone1;
  }
  public string CUSTOMERPHONE2
  {
    get => Shipment.SHI_CustomerPhone2;
  }

  public string EMAILFROM
  {
    get => Shipment.AddressFrom?.ADR_EmailAddress;
  }
  public string EMAILTO
  {
    get => Shipment.AddressTo?.ADR_EmailAddress;
  }

  public string DELIVERYEMAILFROM
  {
    get => Shipment.DeliveryAddressFrom?.ADR_EmailAddress;
  }
  public bool DELIVERYEMAILFROMDIF
  {
    get => DELIVERYEMAILFROM != EMAILFROM;
  }

  public string DELIVERYEMAILTO
  {
    get => Shipment.DeliveryAddressTo?.ADR_EmailAddress;
  }
  public bool DELIVERYEMAILTODIF
  {
    get => DELIVERYEMAILTO != EMAILTO;
  }

  #region Color

  /// <summary>
  /// Customer is declared with the synced ShipmentCustomer type. The as-cast yields null unless the
  /// instance is a DataMobile.ShipmentCustomer, and a null Customer also gives a null source.
  /// </summary>
  public ImageSource CUSTOMERLOGOTYPE
  {
    get => (Customer as DataMobile.ShipmentCustomer)?.Source;
  }

  /// <summary>
  /// Outside consignment mode, the pickup side checks AddressFrom; in consignment mode it checks
  /// DeliveryAddressFrom. In both cases a ferry-adjacent address wins over a hub (Blue before
  /// GrayNegative1_5), and anything else gives Gray2.
  /// </summary>
  public Microsoft.Maui.Graphics.Color ShipmentFromWidgetColor
  {
    get
    {
      if (!_isConsignment)
      {
        if (ISPICKUPFERRY)
        {
          return Cyritia.Main.Mobile.Driver.CoreFunctionality.Util.CyritiaColors.Blue;
        }
        else if (Shipment.AddressFrom?.ADR_HUB_Id > 0)
        {
          return Cyritia.Main.Mobile.Driver.CoreFunctionality.Util.CyritiaColors.GrayNegative1_5;
        }
      }
      else
      {
        if (ISFIRSTPICKUPFERRY)
        {
          return Cyritia.Main.Mobile.Driver.CoreFunctionality.Util.CyritiaColors.Blue;
        }
        else if (ISFIRSTPICKUPHUB)
        {
          return Cyritia.Main.Mobile.Driver.CoreFunctionality.Util.CyritiaColors.GrayNegative1_5;
        }
      }

      return Cyritia.Main.Mobile.Driver.CoreFunctionality.Util.CyritiaColors.Gray2;
    }
  }

  /// <summary>
  /// Mirrors ShipmentFromWidgetColor for the delivery end, using AddressTo outside consignment mode
  /// and DeliveryAddressTo inside it. AddressTo is dereferenced directly here, so it must be
  /// present whenever _isConsignment is false.
  /// </summary>
  public Microsoft.Maui.Graphics.Color ShipmentToWidgetColor
  {
    get
    {
      if (!_isConsignment)
      {
        if (ISDELIVERYFERRY)
        {
          return Cyritia.Main.Mobile.Driver.CoreFunctionality.Util.CyritiaColors.Blue;
        }
        else if (Shipment.AddressTo.ADR_HUB_Id > 0)
        {
          return Cyritia.Main.Mobile.Driver.CoreFunctionality.Util.CyritiaColors.GrayNegative1_5;
        }
      }
      else
      {
        if (ISLASTDELIVERYFERRY)
        {
          return Cyritia.Main.Mobile.Driver.CoreFunctionality.Util.CyritiaColors.Blue;
        }
        else if (ISLASTDELIVERYHUB)
        {
          return Cyritia.Main.Mobile.Driver.CoreFunctionality.Util.CyritiaColors.GrayNegative1_5;
        }
      }

      return Cyritia.Main.Mobile.Driver.CoreFunctionality.Util.CyritiaColors.Gray2;
    }
  }

  /// <summary>
  /// Blue only when both the pickup and the delivery address are ferry-adjacent; a ferry at one end
  /// alone keeps Gray2. This ignores _isConsignment and always reads AddressFrom and AddressTo.
  /// </summary>
  public Microsoft.Maui.Graphics.Color ShipmentWidgetColor
  {
    get
    {
      if (ISPICKUPFERRY && ISDELIVERYFERRY)
      {
        return Cyritia.Main.Mobile.Driver.CoreFunctionality.Util.CyritiaColors.Blue;
      }

      return Cyritia.Main.Mobile.Driver.CoreFunctionality.Util.CyritiaColors.Gray2;
    }
  }

  /// <summary>
  /// Takes the first element of the status color pair for the current status, passing the revoked
  /// flag along.
  /// </summary>
  public Microsoft.Maui.Graphics.Color ShadowColor
  {
    get => Cyritia.Main.Mobile.Driver.CoreFunctionality.Util.GetShipmentStatusColor(Shipment.CurrentStatus, Shipment.SAS_Revoked).Item1;
  }

  /// <summary>
  /// A locked shipment gets a gray that depends on the theme (one for dark, another for all other
  /// themes), while an unlocked one uses GrayNegative3 in every theme.
  /// </summary>
  public Microsoft.Maui.Graphics.Color BackgroundColor
  {
    get
    {
      if (Shipment.SHI_Locked)
      {
        if (App.CurrentTheme == AppTheme.Dark)
          return Cyritia.Main.Mobile.Driver.CoreFunctionality.Util.CyritiaColors.GrayNegative1_5;
        else
          return Cyritia.Main.Mobile.Driver.CoreFunctionality.Util.CyritiaColors.Gray0;
      }
      else
      {
        return Cyritia.Main.Mobile.Driver.CoreFunctionality.Util.CyritiaColors.GrayNegative3;
      }
    }
  }

  /// <summary>
  /// The area, extra dimension, distance, time, load meter, volume, weight and ferry cost strings
  /// all format through this wrapper. Changing the shared Util formatting changes all of them
  /// together.
  /// </summary>
  private string GetDecimalString(decimal value)
  {
    return Cyritia.Main.Mobile.Driver.CoreFunctionality.Util.GetDecimalString(value);
  }

  #endregion Color
}
