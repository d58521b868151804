namespace Cyritia.Main.Mobile.SyncData
{
    using Interfaces.Synchronization.SyncData;

    /// <summary>
    /// Implemented by records that hold a ShipmentDamage.
    /// </summary>
    interface IShipmentDamage
    {
        ShipmentDamage ShipmentDamage { get; set; }
    }
}
