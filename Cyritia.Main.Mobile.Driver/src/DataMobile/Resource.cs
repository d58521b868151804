/*
 * Driver-side subclass of the shared resource record, adding no members.
 */
namespace Cyritia.Main.Mobile.Driver.DataMobile
{
    public class Resource : SyncData.Resource
    {
        #region Public Methods
        #endregion Public Methods
    }
}
