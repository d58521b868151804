/*
 * Bridges the Android map-ready callback to the MAUI map handler. When the GoogleMap arrives and
 * the handler still has a platform view, the map is handed to CustomMapHandler and the Pins
 * property mapping is then rerun.
 */
using Android.Content;
using Android.Gms.Maps;
using Android.Views;
using Android.Widget;
using Microsoft.Maui.Maps.Handlers;
using Cyritia.Main.Mobile.Driver.ExtensionMethods.Default;
using DateTime = System.DateTime;

namespace Cyritia.Main.Mobile.Driver.Maps;

internal class MapCallbackHandler : Java.Lang.Object, IOnMapReadyCallback
{
    private readonly IMapHandler mapHandler;

    public MapCallbackHandler(IMapHandler mapHandler)
    {
        this.mapHandler = mapHandler;
    }

    public void OnMapReady(GoogleMap googleMap)
    {
        if (mapHandler.PlatformView != null)
        {
            (mapHandler as CustomMapHandler)?.OnMapReady(googleMap);
            mapHandler.UpdateValue(nameof(mapHandler.VirtualView.Pins));
        }
    }
}
