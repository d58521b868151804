/*
 * Driver-side subclass of the shared shipment answer, adding no members.
 */
namespace Cyritia.Main.Mobile.Driver.DataMobile
{
    public class ShipmentAnswer : SyncData.ShipmentAnswer
    {
        #region Public Methods
        #endregion Public Methods
    }
}
