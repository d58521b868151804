namespace Cyritia.Main.Mobile.Driver.Services
{
    public interface IFontScaleService
    {
        /// <summary>
        /// The font scale set in the device's settings, 1.0 for normal.
        /// </summary>
        double GetFontScale();
    }
}
