/*
 * Driver-side subclass of the shared shipment change record, adding no members.
 */
using Cyritia.Main.Mobile.Driver.CoreFunctionality;

namespace Cyritia.Main.Mobile.Driver.DataMobile
{
    public class ShipmentChange : SyncData.ShipmentChange
    {
        #region Public Methods
        #endregion // Public Methods
    }
}
