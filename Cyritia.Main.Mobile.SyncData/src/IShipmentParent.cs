/*
 * Declares an interface for types that expose a settable Shipment reference.
 */
namespace Cyritia.Main.Mobile.SyncData
{

    interface IShipmentParent
    {
        Shipment Shipment { get; set; }
    }
}
