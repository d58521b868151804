/*
 * Driver-side setting subclass; it only declares an empty public constructor.
 */
namespace Cyritia.Main.Mobile.Driver.DataMobile
{
    public class Setting : SyncData.Setting
    {
        #region Public Methods

        public Setting()
        { }
        #endregion Public Methods
    }
}
