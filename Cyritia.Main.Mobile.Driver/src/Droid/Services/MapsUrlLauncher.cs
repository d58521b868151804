/*
 * Opens the device's map handler on an address by launching a view intent for a geo URI. Failures
 * are logged, and the returned task is completed either way.
 */
using Cyritia.Main.Mobile.Driver.Services;

namespace Cyritia.Main.Mobile.Driver.Droid.Services;
using Android.Content;
using Android.Net;
using System.Threading.Tasks;
using Cyritia.Main.Mobile.Driver.CoreFunctionality;

public class MapsUrlLauncher : IMapsUrlLauncher
{
    public Task Launch(string address)
    {
        var baseUri = "geo:0,0?q=";
        try
        {
            // The address is appended to the query without encoding.
            global::Android.Net.Uri addr = global::Android.Net.Uri.Parse(baseUri + address);
            Intent? chooser = new Intent(Intent.ActionView, addr);
            chooser.SetFlags(ActivityFlags.NewTask);

            global::Android.App.Application.Context.StartActivity(chooser);
        }
        catch (global::System.Exception exc)
        {
            exc.LogError();
            return Task.CompletedTask;
        }
        return Task.CompletedTask;
    }
}
