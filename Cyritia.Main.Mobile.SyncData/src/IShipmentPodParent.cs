/*
 * Declares an interface for types that expose a settable ShipmentPod reference.
 */
namespace Cyritia.Main.Mobile.SyncData
{

    interface IShipmentPodParent
    {
        ShipmentPod ShipmentPod { get; set; }
    }

}
