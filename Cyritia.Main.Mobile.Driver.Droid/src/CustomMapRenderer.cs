/*
 * Connects a custom Xamarin.Forms map to a native Google Map on Android. When an element is
 * attached, the renderer installs camera actions on the shared map that animate the native camera.
 * Once the map is ready, it subscribes to native taps, camera moves and info-window clicks. It
 * turns these into MessagingCenter messages or into the map's primary and secondary pin actions.
 * Native markers are matched to CustomPins by exact coordinates. `_selectedMarker` is set by
 * marker taps and cleared by map taps, and closest-pin selection and info-window reloading both
 * read it.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using Cyritia.Main.Mobile.Driver;
using Cyritia.Main.Mobile.Driver.CoreFunctionality;
using Cyritia.Main.Mobile.Driver.Droid;
using Cyritia.Main.Mobile.Driver.Models;
using Cyritia.Main.Mobile.Driver.Renderers;
using Cyritia.Main.Mobile.SyncData;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Maps.Android;
using Color = Android.Graphics.Color;
using View = Android.Views.View;

[assembly: ExportRenderer(typeof(CustomMap), typeof(CustomMapRenderer))]
namespace Cyritia.Main.Mobile.Driver.Droid
{
    /// <summary>
    /// Also acts as the info window adapter, because OnMapReady passes this renderer to
    /// SetInfoWindowAdapter. Google Maps then asks it for each marker's window and contents.
    /// </summary>
    public class CustomMapRenderer : MapRenderer, GoogleMap.IInfoWindowAdapter
    {
        private CustomMap _map;
        private readonly Color _boxBackground;
        private readonly Color _textColor;
        /// <summary>
        /// Makes Refresh zoom to all pins only the first time pins arrive. Later refreshes leave
        /// the camera where it is.
        /// </summary>
        private bool _firstInvoke = true;
        /// <summary>
        /// The last marker the user tapped, or null after a tap on empty map.
        /// </summary>
        private Marker _selectedMarker;

        public CustomMapRenderer(Context context) : base(context)
        {
            var theme = Xamarin.Forms.Application.Current.RequestedTheme;
            _boxBackground = theme == OSAppTheme.Dark ? Color.DarkGray : Color.White;
            _textColor = theme == OSAppTheme.Dark ? Color.White : Color.Black;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Maps.Map> e)
        {
            base.OnElementChanged(e);

            // Detaches every handler and the adapter from the previous element, so a re-attached
            // renderer does not receive each native event twice.
            if (e.OldElement != null)
            {
                Xamarin.Forms.Application.Current.RequestedThemeChanged -= SetTheme;
                NativeMap.InfoWindowClick -= OnInfoWindowClick;
                NativeMap.InfoWindowLongClick -= OnInfoWindowLongClick;
                NativeMap.CameraMoveStarted -= OnCameraMove;
                NativeMap.MarkerClick -= OnSelectMarker;
                NativeMap.MapClick -= OnMapClick;
                NativeMap.SetInfoWindowAdapter(null);
            }

            if (e.NewElement != null)
            {
                _map = (CustomMap)e.NewElement;

                // The map calls Refresh when its pins are ready, which drives the first
                // zoom-to-all-pins.
                _map.OnPinsReadyAction = Refresh;

                // Frames the device position, when one is available, together with every pin,
                // using 100 px of padding. LatLngBounds.Builder.Build throws when no point was
                // included. Refresh calls this only when at least one pin exists.
                _map.ZoomToAllPinsAction = async () =>
                {
                    var builder = new LatLngBounds.Builder();
                    var currentCurrentPosition = await GlobalData.LocationManager.GetCurrentPositionForms();
                    if (currentCurrentPosition is not null)
                    {
                        var position = new LatLng(currentCurrentPosition.Value.Latitude,
                            currentCurrentPosition.Value.Longitude);
                        builder.Include(position);
                    }

                    _map.CustomPins.ToList().ForEach(p => builder.Include(new LatLng(p.Position.Latitude, p.Position.Longitude)));

                    var bounds = builder.Build();
                    try
                    {
                        // NewLatLngBounds with padding throws IllegalStateException if the map
                        // view has not been laid out yet. In that case the zoom is dropped.
                        var cu = CameraUpdateFactory.NewLatLngBounds(bounds, 100);
                        NativeMap?.AnimateCamera(cu);
                    }
                    catch (Java.Lang.IllegalStateException e) { }
                };

                // Centers on the device at zoom 13.8 with a 25° tilt. Nothing happens when no
                // position is available.
                _map.ZoomToCurrentPositionAction = async () =>
                {
                    var currentCurrentPosition = await GlobalData.LocationManager.GetCurrentPositionForms();
                    if (currentCurrentPosition is not null)
                    {
                        var position = new LatLng(currentCurrentPosition.Value.Latitude, currentCurrentPosition.Value.Longitude);
                        CameraPosition.Builder builder = CameraPosition.InvokeBuilder();
                        builder.Target(position);
                        builder.Zoom(13.8f);
                        builder.Tilt(25f);
                        CameraUpdate cu = CameraUpdateFactory.NewCameraPosition(builder.Build());
                        try
                        {
                            NativeMap?.AnimateCamera(cu);
                        }
                        catch (Java.Lang.Exception) { }
                    }
                };

                // Frames the pin together with the device position, using 125 px of padding.
                // Without a position, the bounds shrink to the pin alone, and the zoom stays
                // within the maximum of 18 set in OnMapReady.
                _map.ZoomToPinAction = async (CustomPin pin) =>
                {
                    // Pins without an Item are ignored, and so is a null pin passed in by
                    // ZoomToClosestPinAction.
                    if (pin == null || pin.Item == null)
                    {
                        return;
                    }

                    var builder = new LatLngBounds.Builder();
                    builder.Include(new LatLng(pin.Position.Latitude, pin.Position.Longitude));
                    var currentCurrentPosition = await GlobalData.LocationManager.GetCurrentPositionForms();
                    if (currentCurrentPosition is not null)
                    {
                       var position = new LatLng(currentCurrentPosition.Value.Latitude,
                           currentCurrentPosition.Value.Longitude);
                       builder.Include(position);
                    }
                    var bounds = builder.Build();
                    try
                    {
                        CameraUpdate cu = CameraUpdateFactory.NewLatLngBounds(bounds, 125);
                        NativeMap?.AnimateCamera(cu);
                    }
                    catch (Java.Lang.IllegalStateException e) { }
                };

                _map.ZoomToClosestPinAction = async () =>
                {
                    // Reads ZoomToPinAction at call time, so a replaced or cleared action is
                    // honored.
                    var x = _map.ZoomToPinAction;
                    if (x != null)
                    {
                        var closestPin = await _map.GetClosestPin();
                        x(closestPin);
                    }
                };

                // Runs the primary pin action only when the marker already selected maps to the
                // closest pin. If nothing is selected, or a different pin is selected, nothing
                // happens.
                _map.SelectOrOpenClosestPinAction = async () =>
                {
                    var primaryClosestPin = await _map.GetClosestPin();
                    if (primaryClosestPin == null)
                    {
                        return;
                    }

                    if (_selectedMarker != null)
                    {
                        var selectedPin = GetCustomPin(_selectedMarker);
                        if (selectedPin != null && selectedPin == primaryClosestPin)
                        {
                            _map.PrimaryPinButtonAction?.Invoke(selectedPin);
                        }
                    }
                };
            }
        }

        /// <summary>
        /// Subscriptions are made here because the base OnMapReady is what provides NativeMap.
        /// </summary>
        protected override void OnMapReady(GoogleMap gmap)
        {
            base.OnMapReady(gmap);

            Xamarin.Forms.Application.Current.RequestedThemeChanged += SetTheme;
            NativeMap.InfoWindowClick += OnInfoWindowClick;
            NativeMap.InfoWindowLongClick += OnInfoWindowLongClick;
            NativeMap.CameraMoveStarted += OnCameraMove;
            NativeMap.MarkerClick += OnSelectMarker;
            NativeMap.MapClick += OnMapClick;
            NativeMap.SetInfoWindowAdapter(this);
            NativeMap.BuildingsEnabled = true;
            NativeMap.UiSettings.MapToolbarEnabled = true;
            NativeMap.UiSettings.MyLocationButtonEnabled = false;
            NativeMap.UiSettings.ZoomControlsEnabled = false;
            NativeMap.UiSettings.CompassEnabled = true;
            NativeMap.UiSettings.SetAllGesturesEnabled(true);
            // Caps zooming, including the single-point bounds that ZoomToPinAction can produce.
            NativeMap.SetMaxZoomPreference(18f);
        }

        /// <summary>
        /// The theme handler is removed here. The native handlers are removed in OnElementChanged
        /// when the element is replaced.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Xamarin.Forms.Application.Current.RequestedThemeChanged -= SetTheme;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Switches between the night and day style resources. It runs only when the app theme
        /// changes.
        /// </summary>
        private void SetTheme(object s, AppThemeChangedEventArgs e)
        {
            NativeMap.SetMapStyle(MapStyleOptions.LoadRawResourceStyle(Context, Xamarin.Forms.Application.Current.RequestedTheme == OSAppTheme.Dark ? Resource.Raw.sytle_night : Resource.Raw.style_day));
        }

        /// <summary>
        /// A tap on empty map ends the selection. MapPinDeselected is sent only if the selected
        /// marker still maps to a pin.
        /// </summary>
        private void OnMapClick(object sender, GoogleMap.MapClickEventArgs e)
        {
            if (_selectedMarker == null)
            {
                return;
            }

            var pin = GetCustomPin(_selectedMarker);
            if (pin != null)
            {
                MessagingCenter.Send<object, CustomPin>(this, "MapPinDeselected", pin);
            }

            _selectedMarker = null;
        }

        /// <summary>
        /// Records the tapped marker before the lookup, so the selection is kept even when no
        /// CustomPin matches.
        /// </summary>
        private void OnSelectMarker(object sender, GoogleMap.MarkerClickEventArgs e)
        {
            _selectedMarker = e.Marker;
            var pin = GetCustomPin(_selectedMarker);
            if (pin != null)
            {
                MessagingCenter.Send<object, CustomPin>(this, "MapPinSelected", pin);
            }
        }

        /// <summary>
        /// Pickup pins get the pickup icon and all other pins get the drop-off icon. For example, a
        /// pickup pin whose shipment has StatusPickup set gets an alpha of 0.5, while a drop-off
        /// pin always gets 1.
        /// </summary>
        protected override MarkerOptions CreateMarker(Pin pin)
        {


            var marker = new MarkerOptions();
            var position = new LatLng(pin.Position.Latitude, pin.Position.Longitude);
            marker.SetPosition(position);
            marker.SetTitle(pin.Label);
            marker.SetSnippet(pin.Address);
            var customPin = GetCustomPin(pin);
            // Expects a CustomPin at exactly this pin's position.
            var drawableId = customPin.IsPickup ? Resource.Drawable.pickup_small : Resource.Drawable.dropoff_small;
            marker.SetIcon(BitmapDescriptorFactory.FromResource(drawableId));
            var alpha = customPin.IsPickup && customPin.Item.Shipment.StatusPickup ? 0.5f : 1f;
            marker.SetAlpha(alpha);
            return marker;
        }

        private void OnCameraMove(object sender, GoogleMap.CameraMoveStartedEventArgs e)
        {
            // Only user gestures post MapPanned. Camera animations started by the zoom actions
            // above report a different reason.
            if (e.Reason == GoogleMap.CameraMoveStartedEventArgs.ReasonGesture)
            {
                MessagingCenter.Send<object>(this, "MapPanned");
            }
        }

        /// <summary>
        /// A tap on an info window runs the primary pin action, and a long press runs the secondary
        /// one.
        /// </summary>
        private void OnInfoWindowClick(object sender, GoogleMap.InfoWindowClickEventArgs e)
        {
            var pin = GetCustomPin(e.Marker);
            if (pin != null)
            {
                _map.PrimaryPinButtonAction?.Invoke(pin);
            }
        }

        private void OnInfoWindowLongClick(object sender, GoogleMap.InfoWindowLongClickEventArgs e)
        {
            var pin = GetCustomPin(e.Marker);
            if (pin != null)
            {
                _map.SecondaryPinButtonAction?.Invoke(pin);
            }
        }

        /// <summary>
        /// Builds the contents shown inside the default window frame. Returning null leaves Google
        /// Maps' default contents.
        /// </summary>
        public View GetInfoContents(Marker marker)
        {
            if (Android.App.Application.Context.GetSystemService(Context.LayoutInflaterService) is not
                    LayoutInflater inflater)
            {
                return null;
            }

            var pin = GetCustomPin(marker);

            if (pin == null)
            {
                return null;
            }

            var view = inflater.Inflate(Resource.Layout.popup_pin_details, null);

            // The title and snippet carry the pin's Label and Address, which CreateMarker set on
            // the marker.
            view.FindViewById<TextView>(Resource.Id.popup_pin_header).Text = marker.Title;
            view.FindViewById<TextView>(Resource.Id.popup_pin_address).Text = marker.Snippet;
            view.FindViewById<TextView>(Resource.Id.popup_pin_status).Text = pin.Item.Shipment.CurrentStatus.SHS_Name;
            // Hides the directions button when there is no primary action for it to trigger.
            var visibility = _map.PrimaryPinButtonAction != null ? ViewStates.Visible : ViewStates.Gone;
            view.FindViewById<ImageButton>(Resource.Id.popup_pin_directions_button).Visibility = visibility;

            // The first call passes true and the second passes false. A null result leaves that
            // time field empty.
            var startTime = pin.Item.Shipment.GetShipmentDateTimeIfAvailable(pin.IsPickup, true)?.ToShortTimeString();
            var endTime = pin.Item.Shipment.GetShipmentDateTimeIfAvailable(pin.IsPickup, false)?.ToShortTimeString();
            view.FindViewById<TextView>(Resource.Id.popup_pin_start_time).Text = startTime;
            view.FindViewById<TextView>(Resource.Id.popup_pin_end_time).Text = endTime;

            return view;

        }

        /// <summary>
        /// Returning null keeps the default window frame, so Google Maps falls back to
        /// GetInfoContents.
        /// </summary>
        public View GetInfoWindow(Marker marker)
        {
            return null;
        }

        /// <summary>
        /// Rebuilds a Position from the marker's coordinates, so a match needs the latitude and
        /// longitude to come back unchanged.
        /// </summary>
        private CustomPin GetCustomPin(Marker annotation)
        {
            var position = new Position(annotation.Position.Latitude, annotation.Position.Longitude);
            return GetCustomPin(position);
        }

        private CustomPin GetCustomPin(Pin annotation)
        {
            return GetCustomPin(annotation.Position);
        }

        /// <summary>
        /// Equality is exact. If two pins share a position, the first one in CustomPins wins, and
        /// the method returns null when no pin matches.
        /// </summary>
        private CustomPin GetCustomPin(Position position)
        {
            return _map.CustomPins.Where(pin => pin.Position == position).FirstOrDefault();
        }

        private Marker GetMarker(CustomPin pin)
        {
            return null;
        }

        /// <summary>
        /// Does nothing when there are no pins. The work is posted to the main thread, so the
        /// returned task is already complete and does not wait for it.
        /// </summary>
        public Task Refresh()
        {
            if (_map.CustomPins.Count >= 1)
            {
                if (_firstInvoke)
                {
                    // Cleared right after posting, so a second call arriving before the zoom runs
                    // does not queue another zoom.
                    Device.BeginInvokeOnMainThread(() => _map.ZoomToAllPinsAction());
                    _firstInvoke = false;
                }

                ReloadSelectedAnnotation();
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Hiding and re-showing an open info window makes Google Maps call GetInfoContents again,
        /// so updated status and times appear. A closed window stays closed.
        /// </summary>
        private void ReloadSelectedAnnotation()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (_selectedMarker != null && _selectedMarker.IsInfoWindowShown)
                {
                    _selectedMarker?.HideInfoWindow();
                    _selectedMarker?.ShowInfoWindow();
                }
            });
        }

        private void PitchCamera()
        {
            var builder = CameraPosition.InvokeBuilder();
            builder.Target(NativeMap.CameraPosition.Target);
            builder.Zoom(NativeMap.CameraPosition.Zoom - 0.1f);
            builder.Tilt(25f);
            CameraUpdate cu = CameraUpdateFactory.NewCameraPosition(builder.Build());
            NativeMap.AnimateCamera(cu);
        }
    }
}
