using Cyritia.Main.Mobile.Driver.CoreFunctionality;
using Cyritia.Main.Mobile.Driver.Services;

namespace Cyritia.Main.Mobile.Driver.Droid.Services;
using global::Android;
using global::Android.Content.PM;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using AndroidApp = global::Android.App.Application;

public class RequestLocationPermissionService() : IRequestLocationPermissionService
{
    public async Task<bool> EnsureGranted()
    {
        // Check to see if we can show background location popup if we can it means we can show a button that says something about allowing android to run no limitations in background
        await Util.GetOrRequestPermissionAsync(new Microsoft.Maui.ApplicationModel.Permissions.LocationAlways(), false);
        
        Permission coarsePermissionResult = ContextCompat.CheckSelfPermission(AndroidApp.Context, Manifest.Permission.AccessCoarseLocation);
        Permission finePermissionResult = ContextCompat.CheckSelfPermission(AndroidApp.Context, Manifest.Permission.AccessFineLocation);
        // Both are required, so a grant of approximate location alone returns false.
        if (coarsePermissionResult != Permission.Granted || finePermissionResult != Permission.Granted)
        {
            return false;
        }
        return true;
    }
}
