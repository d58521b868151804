/*
 * Driver-side subclass of the shared shipment article record, adding no members.
 */
using Cyritia.Main.Mobile.Driver.DataMobile;

namespace Cyritia.Main.Mobile.Driver.DataMobile
{
    public class ShipmentArticle : SyncData.ShipmentArticle
    {
        #region Public Methods
        #endregion Public Methods
    }
}
