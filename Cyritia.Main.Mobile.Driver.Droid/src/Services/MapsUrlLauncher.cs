/*
 * Opens the given address in whichever app handles geo: URIs. The address is sent as a search
 * query after "geo:0,0?q=". A failure is logged, and a completed task is returned either way.
 */
using Android.Content;
using Cyritia.Main.Mobile.Driver.CoreFunctionality;
using Cyritia.Main.Mobile.Driver.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Cyritia.Main.Mobile.Driver.Droid.Services
{
    public class MapsUrlLauncher : IMapsUrlLauncher
    {
        public Task Launch(string address)
        {
            #pragma warning disable CA1416
            #pragma warning disable CA1417

            // Coordinates 0,0 together with the q parameter ask the map app to search for the text
            // instead of going to a fixed point.
            var geoUri = "geo:0,0?q=";
            try
            {
                Android.Content.Intent mapIntent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(geoUri + address));
                // NewTask is required because the activity starts from the application context.
                mapIntent.SetFlags(ActivityFlags.NewTask);
                Android.App.Application.Context.StartActivity(mapIntent);
            }
            catch (Exception ex)
            {
                Util.LogError(ex);
                return Task.CompletedTask;
            }
            return Task.CompletedTask;
        }
    }
}
