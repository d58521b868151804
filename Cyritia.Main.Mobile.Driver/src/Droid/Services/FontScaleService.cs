/*
 * Reports the system font scale from the application's current configuration, limited to the range
 * 0.85 to 1.15.
 */
using global::Android.App;
using Cyritia.Main.Mobile.Driver.Services;

namespace Cyritia.Main.Mobile.Driver.Droid.Services
{
    public class FontScaleService : IFontScaleService
    {
        public double GetFontScale()
        {
            var context = global::Android.App.Application.Context;
            var scale = context.Resources.Configuration.FontScale;
            // For example, a user scale of 1.3 returns 1.15.
            return Math.Clamp(scale, 0.85, 1.15);
        } 
    }
}
