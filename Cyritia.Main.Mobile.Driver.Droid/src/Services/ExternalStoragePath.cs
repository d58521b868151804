/*
 * Returns the absolute path of the primary external storage directory as a string.
 */
using Cyritia.Main.Mobile.Driver.Services;
using System;
using Android.OS;

namespace Cyritia.Main.Mobile.Driver.Droid.Services
{
    public class ExternalStoragePath : IExternalStoragePath
    {
        public string GetExternalStoragePath()
        {
            return Android.OS.Environment.ExternalStorageDirectory.AbsolutePath;
        }
    }
}
