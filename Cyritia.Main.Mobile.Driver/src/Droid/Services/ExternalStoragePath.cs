/*
 * Gives the absolute path of Android's primary external storage directory.
 */
using Android.OS;
using Cyritia.Main.Mobile.Driver.Services;

namespace Cyritia.Main.Mobile.Driver.Droid.Services
{
    public class ExternalStoragePath : IExternalStoragePath
    {
        public string GetExternalStoragePath()
        {
            return global::Android.OS.Environment.ExternalStorageDirectory.AbsolutePath;
        }
    }
}
