namespace Cyritia.Main.Mobile.Driver.Services
{
    public interface IDeviceSafeInsetsService
    {
        /// <summary>
        /// Height of the screen area hidden by the status bar or notch.
        /// </summary>
        double GetSafeAreaTop();

        /// <summary>
        /// Height of the screen area taken by the home indicator.
        /// </summary>
        double GetSafeAreaBottom();
    }
}
