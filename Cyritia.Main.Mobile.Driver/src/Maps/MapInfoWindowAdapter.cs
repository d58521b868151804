/*
 * Builds the popup shown for a map marker from the pin that CustomMapHandler links to that marker.
 * The view is inflated from a layout and filled with the marker title, a localized instruction
 * chosen by a stored permission flag, the shipment status and two times. It is recoloured only in
 * dark theme. GetInfoWindow returns the same view, so it replaces the map's whole default window
 * frame.
 */
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Views;
using Android.Widget;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.Managers;
using Cyritia.Main.Mobile.Driver.CoreFunctionality;
using Cyritia.Main.Mobile.Driver.Renderers;
using Microsoft.Maui.Platform;
using DateTime = System.DateTime;

namespace Cyritia.Main.Mobile.Driver.Maps;

internal class MapInfoWindowAdapter : Java.Lang.Object, GoogleMap.IInfoWindowAdapter
{
    private readonly CustomMapHandler _handler;

    public MapInfoWindowAdapter(CustomMapHandler handler)
    {
        _handler = handler;
    }

    public View GetInfoContents(Marker marker)
    {
        // The inflater comes from the application context. If it or the pin lookup is missing,
        // null is returned, and the map then falls back to its default info window.
        var inflater = Android.App.Application.Context.GetSystemService("layout_inflater") as LayoutInflater;
        var customPin = _handler.GetCustomPin(marker);
        if (customPin == null || inflater == null)
        {
            return null;
        }

        var view = inflater.Inflate(Resource.Layout.CustomMapInfoWindow, null);
        view.FindViewById<TextView>(Resource.Id.info_window_title).Text = marker.Title;

        var statusChangeText = StorageManager.Instance.ChangeShipmentStatusFromMapPermission
                                   ? Util.GetLocalized("Map_Text_PinInfoWindowInstructionAndroid")
                                   : Util.GetLocalized("Map_Text_PinInfoWindowInstructionAndroidNoStatusChange");
        view.FindViewById<TextView>(Resource.Id.info_window_subtitle).Text = statusChangeText;
        view.FindViewById<TextView>(Resource.Id.info_window_status_text).Text = customPin.Item.Shipment.CurrentStatus.SHS_Name;

        (int pickupTextViewId, int deliveryTextViewId) = customPin.IsPickup
                             ? (2131230730, 2131230731)
                             : (2131230728, 2131230729);

        // Both calls pass the pin's IsPickup flag; the second argument is true for the value shown
        // as pickup time and false for delivery. A missing date gives null and leaves that text
        // blank, while "HH:mm" is 24-hour, e.g. 14:05.
        var pickupTime = customPin.Item.Shipment.GetShipmentDateTimeIfAvailable(customPin.IsPickup, true)?.ToString("HH:mm");
        var deliveryTime = customPin.Item.Shipment.GetShipmentDateTimeIfAvailable(customPin.IsPickup, false)?.ToString("HH:mm");

        view.FindViewById<TextView>(pickupTextViewId).Text = pickupTime;
        view.FindViewById<TextView>(deliveryTextViewId).Text = deliveryTime;

        // Only dark theme changes the colours; otherwise the layout's own colours remain.
        if (App.CurrentTheme == Microsoft.Maui.ApplicationModel.AppTheme.Dark)
        {
            view.SetBackgroundColor(Util.CyritiaColors.GrayNegative3.ToPlatform());
            view.FindViewById<TextView>(Resource.Id.info_window_title).SetTextColor(Android.Graphics.Color.White);
            view.FindViewById<TextView>(Resource.Id.info_window_subtitle).SetTextColor(Util.CyritiaColors.Mint.ToPlatform());
            view.FindViewById<TextView>(Resource.Id.info_window_status_text).SetTextColor(Android.Graphics.Color.White);
            view.FindViewById<TextView>(pickupTextViewId).SetTextColor(Android.Graphics.Color.White);
            view.FindViewById<TextView>(deliveryTextViewId).SetTextColor(Android.Graphics.Color.White);
        }

        return view;
    }

    /// <summary>
    /// Returning a non-null view here makes the map use it as the entire window instead of wrapping
    /// GetInfoContents in the default frame.
    /// </summary>
    public View GetInfoWindow(Marker marker)
    {
        return GetInfoContents(marker);
    }
}
