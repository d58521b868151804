/*
 * Wraps one ShipmentAddService and exposes its number, code, type name and description as strings,
 * read afresh on each access; NAME reads through ShipmentAddServiceType, which must be set.
 */
using Cyritia.Main.Mobile.SyncData;

namespace Cyritia.Main.Mobile.Driver.ViewModels;

/// <summary>
/// Provides access to all <see cref="ShipmentAddService"/> properties.
/// </summary>
public class AddServiceViewModel : BaseViewModel
{
    private ShipmentAddService _shipmentAddService;

    public AddServiceViewModel(ShipmentAddService shipmentAddService)
    {
        _shipmentAddService = shipmentAddService;
    }  
    public string QUANTITY => _shipmentAddService.SHA_Number.ToString();
    public string CODE => _shipmentAddService.SHA_Code;
    public string NAME => _shipmentAddService.ShipmentAddServiceType.SAT_Name;

	public string DESCR => _shipmentAddService.SHA_Descr;
}
