/*
 * Asks on the UI thread for always-on location permission, then reports success only if Android
 * now shows both coarse and fine location as granted.
 */
using System.Threading.Tasks;
using Android;
using Android.Content;
using Android.Content.PM;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Cyritia.Main.Mobile.Driver.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using static Android.Manifest;
using Application = Android.App.Application;
using Permission = Android.Content.PM.Permission;

namespace Cyritia.Main.Mobile.Driver.Droid.Services
{
    public class RequestLocationPermissionService : IRequestLocationPermissionService
    {
        public async Task<bool> EnsureGranted()
        {
            // Awaited so that the checks below run only after the request call finishes; the value
            // it returns is ignored, and the result comes from the checks instead.
            await Xamarin.Forms.Device.InvokeOnMainThreadAsync(async () => {
                await CoreFunctionality.Util.GetOrRequestPermissionAsync<Permissions.LocationAlways>(new Permissions.LocationAlways());
            });
            
            var result1 = ContextCompat.CheckSelfPermission(Application.Context, Manifest.Permission.AccessCoarseLocation);
            var result2 = ContextCompat.CheckSelfPermission(Application.Context, Manifest.Permission.AccessFineLocation);

            // Both permissions must be granted, so a grant of coarse location alone still returns
            // false.
            if (result1 != Permission.Granted || result2 != Permission.Granted)
            {
                return false;
            }
            
            return true;
        }
    }
}
