using Cyritia.Main.Mobile.SyncData;

namespace Cyritia.Main.Mobile.Driver.ViewModels;

/// <summary>
/// Exposes a shipment damage as display strings for the DAMAGE. rows of a design; the type, event
/// and reason names are looked up in the given data container.
/// </summary>
public class DamageViewModel : BaseViewModel
{
    private ShipmentDamage _shipmentDamage;
    private DataContainer _dataContainer;

    public DamageViewModel(ShipmentDamage shipmentDamage, DataContainer dataContainer)
    {
        _shipmentDamage = shipmentDamage;
        _dataContainer = dataContainer;
    }

    public string NAME => _dataContainer?.DefaultDamageTypes.FirstOrDefault(x => x.DAT_Id == _shipmentDamage.DAM_DAT_Id)?.DAT_Name;
    public string DESCR => _dataContainer?.DefaultDamageTypes.FirstOrDefault(x => x.DAT_Id == _shipmentDamage.DAM_DAT_Id)?.DAT_Descr;
    public string EVENT => _dataContainer?.DamageEvents.FirstOrDefault(x => x.DAE_Id == _shipmentDamage.DAM_DAE_Id)?.DAE_Name;
    public string REASON => _dataContainer?.DamageReasons.FirstOrDefault(x => x.DAR_Id == _shipmentDamage.DAM_DAR_Id)?.DAR_Name;
    public string COMMENT => _shipmentDamage.DAM_Comment;
}
