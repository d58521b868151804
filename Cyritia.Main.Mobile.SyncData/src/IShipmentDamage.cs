/*
 * Declares an interface for types that expose a settable ShipmentDamage reference.
 */
namespace Cyritia.Main.Mobile.SyncData
{

    interface IShipmentDamage
    {
        ShipmentDamage ShipmentDamage { get; set; }
    }
}
