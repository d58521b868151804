/*
 * Driver-side scan query answer subclass; it only declares an empty public constructor.
 */
namespace Cyritia.Main.Mobile.Driver.DataMobile
{
    public class ScanQueryAnswer : SyncData.ScanQueryAnswer
    {
        #region Public Methods

        public ScanQueryAnswer()
        { }

        #endregion Public Methods
    }
}
