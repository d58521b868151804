/*
 * Returns the device identifier by reading Android's secure ANDROID_ID setting through the
 * application context's content resolver.
 */
using Android.Provider;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Devices;
using Cyritia.Main.Mobile.Driver.Services;

namespace Cyritia.Main.Mobile.Driver.Droid.Services
{
    public class DroidDevice : IDevice
    {
        public string GetIdentifier()
        {
            return Settings.Secure.GetString(global::Android.App.Application.Context.ContentResolver, Settings.Secure.AndroidId);
        }
    }
}
