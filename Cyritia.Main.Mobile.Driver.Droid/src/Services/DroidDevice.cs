/*
 * Uses the Android ID from secure settings as the device identifier.
 */
using Android.App;
using Android.Provider;
using Cyritia.Main.Mobile.Driver.Services;

namespace Cyritia.Main.Mobile.Driver.Droid.Services
{
    public class DroidDevice : IDevice
    {
        public string GetIdentifier()
        {
            return Settings.Secure.GetString(Application.Context.ContentResolver, Settings.Secure.AndroidId);
        }
    }
}
