/*
 * Wraps one address of a shipment for display, exposing its fields as strings and flags computed
 * on each access from Address and from ShipmentFrom or ShipmentTo. Update events from the address
 * and its shipment are forwarded as property-change notifications, with status changes mapped to
 * ADDRESSCURRENTSTATUS. Consignment addresses linked to the shipment are rebuilt into child view
 * models on every read and filtered to this address by external id. Equality and hashing use only
 * the address lines, street, number, zip code and city.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Cyritia.Main.Mobile.Driver.CoreFunctionality;
using Cyritia.Main.Mobile.Driver.Models;
using Cyritia.Main.Mobile.SyncData;
using System.Collections.ObjectModel;

namespace Cyritia.Main.Mobile.Driver.ViewModels;

/// <summary>
/// Provides access to all address properties. Uses data from <see cref="SyncData.Address"/> to transform to a user friendly ViewModel structure
/// </summary>
public class AddressViewModel : BaseViewModel
{
	public ConsignmentViewModel Parent { get; set; }
	public Address Address { get; set; }
	public Shipment ShipmentFrom { get; set; }
	public Shipment ShipmentTo { get; set; }
	public AddressViewModel(Address address, bool from, ConsignmentViewModel parent) 
	{
        Address = address;
		Parent = parent;
		// Both the address and its shipment raise DataUpdated, so status changes on the shipment
		// reach this object too.
		address.DataUpdated += DataUpdated;
		address.Shipment.DataUpdated += DataUpdated;
	}

    public void DataUpdated(object sender, SyncBaseDataChangedEventArgs e)
    {
        // Status fields raise only ADDRESSCURRENTSTATUS; every other property raises a change
        // named after this method.
        if (e.PropertyName == "CurrentStatus" || e.PropertyName == "NextStatus" || e.PropertyName == "SHI_SHS_Id")
		{
			OnPropertyChanged(nameof(ADDRESSCURRENTSTATUS));
			return;
		}
		OnPropertyChanged(nameof(DataUpdated));
    }

	/// <summary>
	/// Read-only if either shipment reports so; a missing shipment counts as not read-only.
	/// </summary>
	public bool IsReadOnly => (((DataMobile.Shipment)ShipmentFrom)?.IsReadOnly ?? false) || (((DataMobile.Shipment)ShipmentTo)?.IsReadOnly ?? false);
	/// <summary>
	/// Prefers ShipmentFrom, while SHIPMENT below prefers ShipmentTo.
	/// </summary>
	private Shipment _shipment => ShipmentFrom ?? ShipmentTo;
	
    #region address information
    /// <summary>
    /// Builds a new ShipmentViewModel on every read.
    /// </summary>
    public ShipmentViewModel SHIPMENT => new ShipmentViewModel((DataMobile.Shipment)(ShipmentTo ?? ShipmentFrom), null, false);
	public bool FROM => ShipmentFrom == null;
	public string ADDRESS => Address.ADR_AddrLine1;
	public string ADDRESS2 => Address.ADR_AddrLine2;
	public string ADDRESS3 => Address.ADR_AddrLine3;
	public string COMPANY => Address.ADR_Company;
	public string STREET => Address.ADR_Street;
	public string STREETNO => Address.ADR_StreetNo;
	public string ZIPCODE => Address.ADR_ZipCode;
	public string CITY => Address.ADR_City;
	public string STATE => Address.ADR_State;
	public string ENTRECODE => Address.ADR_EntreCode;
	public string PHONE => Address.ADR_Phone;
	public string FAX => Address.ADR_Fax;
	public string ZONE => Address.ADR_Zone;
	public string EMAILADDRESS => Address.ADR_EmailAddress;
	public string DRIVERMESSAGE => Address.ADR_DriverMessage;
    public string INFO => Address.ADR_Info;
	public string COUNTRY => Address.ADR_Country;
	public string HUBNAME => Address.ADR_HUB_Name;
	public string HUBTEXT => Address.ADR_HUB_Text;
	/// <summary>
	/// Zero counts as no coordinate; otherwise 12.3456 shows as 12.35, with the decimal separator
	/// taken from the current culture.
	/// </summary>
	public string LONGITUDE => Address.ADR_Longitude != 0 ? Address.ADR_Longitude.ToString("0.00") : string.Empty;
	public string LATITUDE => Address.ADR_Latitude != 0 ? Address.ADR_Latitude.ToString("0.00") : string.Empty;
	public string ADDRESSTRAILERNAME => _shipment?.SHI_TrailerName ?? string.Empty;
	public string INDEX
	{
		get
		{
			// Takes the from-index when this address is the shipment's from address, else the
			// to-index. Values of 9999 or more show empty, so an index of 3 shows "3" and 9999
			// shows nothing.
			int? index = this.Address.Shipment.AddressFrom.ADR_Id == Address.ADR_Id ?
				this.Address.Shipment.SHI_AddressIndexFrom : this.Address.Shipment.SHI_AddressIndexTo; 
			return index >= 9999 ? "" : index?.ToString();
		}
	}
	public bool ISPICKUPFERRY => Address.ADR_FromFerryAdjacent;
	public bool ISDELIVERYFERRY => Address.ADR_ToFerryAdjacent;
	public string ADDRESSCURRENTSTATUS => SHIPMENT?.CURRENTSTATUS ?? string.Empty;
	public string EARLIESTPICKUPTIME => this.ShipmentTo != null && ShipmentTo.SHI_EarliestDeliveryTimeTTY_Id != 0 ? ShipmentTo.SHI_EarliestPickupTime.ToString("HH:mm") : string.Empty;
	public string LATESTPICKUPTIME => this.ShipmentFrom != null && ShipmentFrom.SHI_LatestDeliveryTimeTTY_Id != 0 ? ShipmentFrom.SHI_LatestPickupTime.ToString("HH:mm") : string.Empty;
	/// <summary>
	/// Times use the 24-hour HH:mm format, for example 14:05. They are empty when ShipmentFrom is
	/// null or the time-type id is 0.
	/// </summary>
	public string EARLIESTDELIVERYTIME => this.ShipmentFrom != null && ShipmentFrom.SHI_EarliestDeliveryTimeTTY_Id != 0 ? ShipmentFrom.SHI_EarliestDeliveryTime.ToString("HH:mm") : string.Empty;
	public string LATESTDELIVERYTIME => this.ShipmentFrom != null && ShipmentFrom.SHI_LatestDeliveryTimeTTY_Id != 0 ? ShipmentFrom.SHI_LatestDeliveryTime.ToString("HH:mm") : string.Empty;
	/// <summary>
	/// Right arrow for any address other than the shipment's from address, left arrow for the from
	/// address itself.
	/// </summary>
	public string ADDRESSDIRECTION => this.Address.Shipment.AddressFrom.ADR_Id != Address.ADR_Id ? Util.GetLocalized("Design_ArrowRight") : Util.GetLocalized("Design_ArrowLeft");

	/// <summary>
	/// Reads CONSIGNMENTADDRESS, so the list is rebuilt just to count it; the count is 0 when that
	/// returns null.
	/// </summary>
	public int CONSIGNMENTADDRESSCOUNT => CONSIGNMENTADDRESS?.Count ?? 0;
	public ObservableCollection<ConsignmentAddressViewModel> CONSIGNMENTADDRESS
	{
		get
		{
			// Returns null, not an empty list, when the shipment has no consignment addresses.
			if (_shipment?.ShipmentConsignmentAddress?.Count > 0)
			{
				var _list = new ObservableCollection<ConsignmentAddressViewModel>();
				var consignmentaddresses = ((DataMobile.Shipment)_shipment)
					?.GetConnectedConsignmentShipments().OrderBy(x => x.ShipmentOrder);

				foreach (DataMobile.ShipmentConsignmentAddress sca in consignmentaddresses)
				{
					// Keeps only entries whose consignment external id equals this address's
					// external id, in ShipmentOrder order.
					if (Address.ADR_ExternalId == sca.ConsignmentExternalId)
					{
						var consignmentaddress = sca;
						_list.Add(new ConsignmentAddressViewModel(consignmentaddress, Address, SHIPMENT, this));
					}
				}
				return _list;
			}
			else
				return null;
		}
	}
	public bool ConnectedToShipment(int SHI_Id)
	{
		// True when any filtered consignment entry names SHI_Id as its child shipment.
		if (CONSIGNMENTADDRESS?.Any(x => x.ShipmentConsignmentAddress.CAR_SHI_Id_Child == SHI_Id) == true)
			return true;
		return false;
	}

	#endregion

	public override bool Equals(object other)
	{
        AddressViewModel compare = other as AddressViewModel;
        // Company, id and contact fields are ignored, so two addresses with the same lines,
        // street, number, zip code and city compare equal.
        return compare != null &&
            (Address.ADR_AddrLine1 == compare.Address.ADR_AddrLine1
            && Address.ADR_AddrLine2 == compare.Address.ADR_AddrLine2
            && Address.ADR_AddrLine3 == compare.Address.ADR_AddrLine3
            && Address.ADR_Street == compare.Address.ADR_Street
            && Address.ADR_StreetNo == compare.Address.ADR_StreetNo
            && Address.ADR_ZipCode == compare.Address.ADR_ZipCode
            && Address.ADR_City == compare.Address.ADR_City);
    }

    public override int GetHashCode()
    {
        // The hash uses the same fields as equality; the id is ignored.
        return HashCode.Combine(Address.ADR_AddrLine1, Address.ADR_AddrLine2, Address.ADR_AddrLine3,
            Address.ADR_Street, Address.ADR_StreetNo, Address.ADR_ZipCode, Address.ADR_City);
    }
}
