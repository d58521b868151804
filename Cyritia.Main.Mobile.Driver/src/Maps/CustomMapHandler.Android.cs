/*
 * Renders a CustomMap on Android through a Google Maps view. Each pin becomes a marker whose icon
 * is drawn from an inflated layout. Once connected, the handler gives the shared CustomMap its
 * zoom and select delegates. The GoogleMap instance arrives asynchronously in OnMapReady, and
 * until then _googleMap is null. Marker clicks, map taps, info-window taps and user pans become
 * messenger messages or calls to the map's pin button actions, and _selectedMarker tracks the open
 * info window between these handlers.
 */
using Android.Graphics;
using System.Linq;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Views;
using Android.Widget;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Maps;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Maps;
using Microsoft.Maui.Maps.Handlers;
using Microsoft.Maui.Platform;
using Microsoft.Maui.Storage;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.Managers;
using Cyritia.Main.Mobile.Driver.Messages;
using Cyritia.Main.Mobile.Driver.Renderers;
using Cyritia.Main.Mobile.Driver.CoreFunctionality;
using static Cyritia.Main.Mobile.Driver.CoreFunctionality.Util;
using IMap = Microsoft.Maui.Maps.IMap;
using Application = Microsoft.Maui.Controls.Application;
using Color = Android.Graphics.Color;
using Math = System.Math;

namespace Cyritia.Main.Mobile.Driver.Maps;

public class CustomMapHandler : MapHandler
{
    /// <summary>
    /// Extends the stock map mapper so that any change to the Pins property runs MapPins instead of
    /// the default pin handling, while every other property keeps the base mapping.
    /// </summary>
    public static readonly IPropertyMapper<IMap, IMapHandler>
        CustomMapper = new PropertyMapper<IMap, IMapHandler>(MapHandler.Mapper)
        {
            [nameof(IMap.Pins)] = MapPins
        };

    /// <summary>
    /// Holds the Google Maps markers this handler has added, so that MapPins can remove them from
    /// the map before adding the new pin set.
    /// </summary>
    public List<Marker> Markers { get; } = new();
    public CustomMapHandler() : base(CustomMapper, MapHandler.CommandMapper) { }

    public CustomMap CustomMap { get; private set; }

    private Color _boxBackground;
    private Color _textColor;
    /// <summary>
    /// The marker whose info window was last opened by a tap; it is cleared by a tap on empty map
    /// and is compared against the closest pin in SelectOrOpenClosestPinAction.
    /// </summary>
    private Marker _selectedMarker;

    private GoogleMap _googleMap;

    private LocationManager _locationManager;
    /// <summary>
    /// Resolved from DependencyService on first access and cached, so every zoom action shares one
    /// instance.
    /// </summary>
    private LocationManager LocationManager
    {
        get
        {
            if (_locationManager == null)
                _locationManager = DependencyService.Get<LocationManager>();
            return _locationManager;
        }
    }

    protected override void ConnectHandler(MapView platformView)
    {
        base.ConnectHandler(platformView);

        // The map is requested asynchronously, so the delegates assigned below can run before
        // OnMapReady; they reach the map through ?. for that reason.
        PlatformView.GetMapAsync(new MapCallbackHandler(this));

        CustomMap = (CustomMap)VirtualView;
        CustomMap.OnPinsReadyAction = Refresh;

        // Frames the current position, when one is available, together with every custom pin,
        // using 100 pixels of padding. The IllegalStateException that NewLatLngBounds raises when
        // the map has not been laid out yet is swallowed.
        CustomMap.ZoomToAllPinsAction = async () =>
        {
            var builder = new LatLngBounds.Builder();

            var currentPosition = await LocationManager.GetCurrentPositionForms();
            if (currentPosition != null)
            {
                var currentLatLng = new LatLng(currentPosition.Latitude, currentPosition.Longitude);
                builder.Include(currentLatLng);
            }

            CustomMap.CustomPins.ToList().ForEach(p => builder.Include(new LatLng(p.Location.Latitude, p.Location.Longitude)));
            var latLngBounds = builder.Build();
            try
            {
                var cameraUpdate = CameraUpdateFactory.NewLatLngBounds(latLngBounds, 100);
                _googleMap?.AnimateCamera(cameraUpdate);
            }
            catch (Java.Lang.IllegalStateException) { }
        };

        // Centres on the device position at zoom 13.8 with a 25 degree tilt; nothing moves when no
        // position is returned.
        CustomMap.ZoomToCurrentPositionAction = async () =>
        {
            var currentPosition = await LocationManager.GetCurrentPositionForms();
            if (currentPosition != null)
            {
                var currentLatLng = new LatLng(currentPosition.Latitude, currentPosition.Longitude);
                var builder = CameraPosition.InvokeBuilder();
                builder.Target(currentLatLng);
                builder.Zoom(13.8f);
                builder.Tilt(25);
                var cameraPosition = builder.Build();
                var cameraUpdate = CameraUpdateFactory.NewCameraPosition(cameraPosition);

                try
                {
                    _googleMap?.AnimateCamera(cameraUpdate);
                }
                catch (Exception) { }
            }
        };

        // Pins without an Item are ignored. When no current position is available, the bounds hold
        // only the pin, so the camera zooms in as far as the 17.5 maximum set in OnMapReady
        // allows.
        CustomMap.ZoomToPinAction = async (CustomPin pin) =>
        {
            if (pin == null || pin.Item == null)
                return;

            var builder = new LatLngBounds.Builder();
            builder.Include(new LatLng(pin.Location.Latitude, pin.Location.Longitude));

            var currentPosition = await LocationManager.GetCurrentPositionForms();
            if (currentPosition != null)
            {
                builder.Include(new LatLng(currentPosition.Latitude, currentPosition.Longitude));
            }

            var latLngBounds = builder.Build();

            try
            {
                var cameraUpdate = CameraUpdateFactory.NewLatLngBounds(latLngBounds, 125);
                _googleMap?.AnimateCamera(cameraUpdate);
            }
            catch (Java.Lang.IllegalStateException) { }
        };

        // Delegates to ZoomToPinAction, which returns early when GetClosestPin yields null.
        CustomMap.ZoomToClosestPinAction = async () =>
        {
            var action = CustomMap.ZoomToPinAction;
            if (action != null)
            {
                var closestPin = await CustomMap.GetClosestPin();
                action.Invoke(closestPin);
            }
        };

        // Acts only when the marker already selected maps to the same pin as the closest one; in
        // that case the primary pin button action runs for it.
        CustomMap.SelectOrOpenClosestPinAction = async () =>
        {
            var closestPin = await CustomMap.GetClosestPin();

            if (closestPin == null)
                return;

            if (_selectedMarker != null)
            {
                var selectedAnnotationPin = GetCustomPin(_selectedMarker);

                if (selectedAnnotationPin != null && selectedAnnotationPin == closestPin)
                {
                    CustomMap.PrimaryPinButtonAction?.Invoke(selectedAnnotationPin);
                    return;
                }
            }
        };
    }
    protected override void DisconnectHandler(MapView platformView)
    {
        base.DisconnectHandler(platformView);

        // Undoes the subscriptions made in OnMapReady, so that the application and the map no
        // longer hold references to this handler through its event handlers.
        Application.Current.RequestedThemeChanged -= SetTheme;

        if (_googleMap != null)
        {
            _googleMap.InfoWindowClick -= OnInfoWindowClick;
            _googleMap.InfoWindowLongClick -= OnInfoWindowLongClick;
            _googleMap.CameraMoveStarted -= OnCameraMove;
            _googleMap.MarkerClick -= OnSelectMarker;
            _googleMap.MapClick -= OnMapClick;
            _googleMap.SetInfoWindowAdapter(null);
        }
    }

    /// <summary>
    /// Called through CustomMapper whenever the Pins property changes: it removes every tracked
    /// marker from the map, then adds one marker per pin in the new list.
    /// </summary>
    private static void MapPins(IMapHandler handler, IMap map)
    {
        if (handler is CustomMapHandler renderer)
        {
            foreach (var marker in renderer.Markers)
            {
                marker.Remove();
            }

            renderer.AddPins(map.Pins);
        }
    }
    /// <summary>
    /// Each pin must be a CustomPin, or the cast throws. The marker Id is stored on the pin, and
    /// the marker is kept in Markers for the next removal. _googleMap must already be set by
    /// OnMapReady.
    /// </summary>
    private void AddPins(IEnumerable<IMapPin> mapPins)
    {
        if (Map == null || MauiContext == null)
        {
            return;
        }

        foreach (var item in mapPins)
        {
            var pin = (CustomPin)item;
            var marker = _googleMap.AddMarker(CreateMarker(pin));
            pin.MarkerId = marker.Id;
            Markers.Add(marker);
        }
    }
    #region GoogleMapsApp
    public void OnMapReady(GoogleMap gmap)
    {
        _googleMap = gmap;

        // Applies the current theme once here, because RequestedThemeChanged only fires on later
        // changes.
        SetTheme(this, new AppThemeChangedEventArgs(Application.Current.RequestedTheme));
        Application.Current.RequestedThemeChanged += SetTheme;

        _googleMap.InfoWindowClick += OnInfoWindowClick;
        _googleMap.InfoWindowLongClick += OnInfoWindowLongClick;
        _googleMap.CameraMoveStarted += OnCameraMove;
        _googleMap.MarkerClick += OnSelectMarker;
        _googleMap.MapClick += OnMapClick;
        _googleMap.SetInfoWindowAdapter(new MapInfoWindowAdapter(this));

        _googleMap.BuildingsEnabled = true;
        _googleMap.UiSettings.MapToolbarEnabled = true;
        _googleMap.UiSettings.MyLocationButtonEnabled = false;
        _googleMap.UiSettings.ZoomControlsEnabled = false;
        _googleMap.UiSettings.CompassEnabled = true;
        _googleMap.UiSettings.SetAllGesturesEnabled(true);
        // This cap also limits how far the bounds-based zooms can zoom in on a single point.
        _googleMap.SetMaxZoomPreference(17.5f);

        _googleMap.MoveCamera(CameraUpdateFactory.NewLatLngZoom(new LatLng(59.272898, 18.067841), 7.8f));

        // Tells listeners that the map is ready, so they can start using the zoom delegates.
        WeakReferenceMessenger.Default.Send(new MapReadyMessage(true));
    }
    private void SetTheme(object s, AppThemeChangedEventArgs e)
    {
        bool darkMode = Application.Current.RequestedTheme == AppTheme.Dark;
        // Only the map style follows the theme; the box background and text colour are set from
        // the same CyritiaColors values in both cases and are read when marker icons are drawn.
        _googleMap.SetMapStyle(MapStyleOptions.LoadRawResourceStyle(Context, darkMode ? Resource.Raw.dark : Resource.Raw.standard));
        _boxBackground = CyritiaColors.GrayNegative3.ToPlatform();
        _textColor = CyritiaColors.Black.ToPlatform();
    }
    private void OnMapClick(object sender, GoogleMap.MapClickEventArgs e)
    {
        // Tapping empty map closes any open info window and, when the marker resolves to a custom
        // pin, sends a deselect message before the selection is cleared.
        _selectedMarker?.HideInfoWindow();

        if (_selectedMarker == null)
            return;

        var pin = GetCustomPin(_selectedMarker);
        if (pin != null)
        {
            WeakReferenceMessenger.Default.Send(new MapPinDeselectedMessage(pin));
        }
        _selectedMarker = null;
    }
    private void OnSelectMarker(object sender, GoogleMap.MarkerClickEventArgs e)
    {
        // The tapped marker is recorded even when no custom pin matches it, but the info window
        // and the select message need a matching pin.
        _selectedMarker = e.Marker;

        var pin = GetCustomPin(_selectedMarker);
        if (pin != null)
        {
            _selectedMarker.ShowInfoWindow();
            WeakReferenceMessenger.Default.Send(new MapPinSelectedMessage(pin));
        }
    }
    public MarkerOptions CreateMarker(CustomPin pin)
    {
        // Starts from the MarkerOptions produced by the pin's own MAUI handler, then overrides the
        // title, snippet and icon.
        var markerHandler = pin.ToHandler(MauiContext) as IMapPinHandler;
        var marker = markerHandler.PlatformView;
        marker.SetTitle(pin.Label);
        marker.SetSnippet(pin.Address);
        marker.SetIcon(GetMarkerWithLabel(pin));
        
        // The anchor is a fraction of the icon bitmap. Pickup pins use (0.12, 0.39) and delivery
        // pins (0.11, 0.7), and the info window sits 0.01 to the right of that near the top edge
        // (y 0.02).
        var offsetX = pin.IsPickup ? 0.12f : 0.11f;
        var offsetY = pin.IsPickup ? 0.39f : 0.7f;
        marker.Anchor(offsetX, offsetY);
        marker.InfoWindowAnchor(offsetX + 0.01f, 0.02f);

        // Pickup pins whose shipment already has StatusPickup are drawn at 40 percent opacity; all
        // other pins are opaque.
        var alpha = pin.IsPickup && pin.Item.Shipment.StatusPickup ? 0.4f : 1.0f;
        marker.SetAlpha(alpha);

        return marker;
    }
    public BitmapDescriptor GetMarkerWithLabel(CustomPin customPin)
    {
        BitmapDescriptor GetMarkerIconFromView(Android.Views.View view)
        {
            // Sizes the bitmap at 200 by 57 density-independent units; with a density of 2.75 this
            // gives 550 by 156.75 pixels, which Convert.ToInt32 rounds to 550 by 157.
            var scale = DeviceDisplay.MainDisplayInfo.Density;

            var pixelsWidth = 200f * scale;
            var pixelsHeight = 57f * scale;
            var width = Convert.ToInt32(pixelsWidth);
            var height = Convert.ToInt32(pixelsHeight);
            // Create an empty bitmap with the specified dimensions
            Bitmap bitmap = Bitmap.CreateBitmap(width, height, Bitmap.Config.Argb8888);
            Android.Graphics.Canvas canvas = new Android.Graphics.Canvas(bitmap);

            // Measure and layout the pin view
            int measureSpecWidth = Android.Views.View.MeasureSpec.MakeMeasureSpec(width, Android.Views.MeasureSpecMode.Exactly);
            int measureSpecHeight = Android.Views.View.MeasureSpec.MakeMeasureSpec(height, Android.Views.MeasureSpecMode.Exactly);
            // Measures and lays out the view at exactly the bitmap size, because a view inflated
            // without a parent has no size and would draw nothing.
            view.Measure(measureSpecWidth, measureSpecHeight);
            view.Layout(0, 0, width, height);

            // Draw the pin view onto the canvas
            canvas.Save();
            canvas.Translate(0, 0);
            view.Draw(canvas);
            canvas.Restore();

            // Convert the bitmap to a BitmapDescriptor
            return BitmapDescriptorFactory.FromBitmap(bitmap);
        }

        LayoutInflater inflater = Android.App.Application.Context.GetSystemService(Android.Content.Context.LayoutInflaterService) as LayoutInflater;

        // A null pin or a missing inflater yields a null icon, which CreateMarker passes on to
        // SetIcon unchanged.
        if (customPin == null || inflater == null)
            return null;

        int layoutResourceId = customPin.IsPickup ? Resource.Layout.map_pin_pickup : Resource.Layout.map_pin_delivery;

        Android.Views.View view = inflater.Inflate(layoutResourceId, null);

        // The flag is tinted with the first colour returned for the shipment's current status,
        // with revoked and rejected shipments treated as one flagged case.
        var color = GetShipmentStatusColor(customPin.Item.Shipment.CurrentStatus,
            customPin.Item.Shipment.StatusRevoked || customPin.Item.Shipment.StatusRejected).Item1.ToPlatform();
        ImageView flagImageView = view.FindViewById<ImageView>(Resource.Id.imgFlag);
        flagImageView.Drawable.SetTint(color);

        TextView addressTextView = view.FindViewById<TextView>(Resource.Id.txtMapPinAddress);
        addressTextView.Text = customPin.Address;
        addressTextView.SetBackgroundColor(_boxBackground);
        addressTextView.SetTextColor(_textColor);

        TextView labelTextView = view.FindViewById<TextView>(Resource.Id.txtMapPinLabel);
        // Only the text before the first comma is shown, so the label "Depot, Gate 3" appears as
        // "Depot".
        labelTextView.Text = customPin.Label.Split(",").First();
        labelTextView.SetBackgroundColor(_boxBackground);
        labelTextView.SetTextColor(_textColor);

        // Sizes are given in raw pixels, so the text does not scale with screen density, unlike
        // the bitmap.
        addressTextView.SetTextSize(Android.Util.ComplexUnitType.Px, 38f);
        labelTextView.SetTextSize(Android.Util.ComplexUnitType.Px, 38f);

        var showRouteLines = Preferences.Get(MapDataConstants.ShowRouteLinesMapPreference, true);
        // The route index badge shows the From index for pickups and the To index for deliveries.
        // It is hidden when the route-lines preference is off, or when the shipment's current
        // address index is 9999.
        if (showRouteLines && customPin.Item.Shipment.CurrentStatusAddressIndex != 9999)
        {
            TextView addressIndexTextView = view.FindViewById<TextView>(Resource.Id.txtAddressIndex);
            addressIndexTextView.Text = customPin.IsPickup ?
                customPin.Item.Shipment.SHI_AddressIndexFrom?.ToString() :
                customPin.Item.Shipment.SHI_AddressIndexTo?.ToString();
        }
        else
        {
            view.FindViewById<FrameLayout>(Resource.Id.frmAddressIndex).Visibility = Android.Views.ViewStates.Gone;
        }

        return GetMarkerIconFromView(view);
    }
    private void OnCameraMove(object sender, GoogleMap.CameraMoveStartedEventArgs e)
    {
        // Only user gestures send MapPannedMessage; the animations started by the zoom delegates
        // report a different reason and are ignored.
        if (e.Reason != GoogleMap.OnCameraMoveStartedListener.ReasonGesture)
            return;

        WeakReferenceMessenger.Default.Send(new MapPannedMessage(true));
    }
    private void OnInfoWindowClick(object sender, GoogleMap.InfoWindowClickEventArgs e)
    {
        var pin = GetCustomPin(e.Marker);

        if (pin != null)
        {
            CustomMap.PrimaryPinButtonAction?.Invoke(pin);
        }
    }
    private void OnInfoWindowLongClick(object sender, GoogleMap.InfoWindowLongClickEventArgs e)
    {
        // Long-pressing an info window runs the secondary action only for users who have the map
        // status-change permission.
        if (StorageManager.Instance.ChangeShipmentStatusFromMapPermission)
        {
            var pin = GetCustomPin(e.Marker);

            if (pin != null)
            {
                CustomMap.SecondaryPinButtonAction?.Invoke(pin);
            }
        }
    }

    public CustomPin GetCustomPin(Marker annotation)
    {
        var position = new Location(annotation.Position.Latitude, annotation.Position.Longitude);
        return GetCustomPin(position);
    }
    public CustomPin GetCustomPin(Pin annotation)
    {
        var position = annotation.Location;
        return GetCustomPin(position);
    }

    /// <summary>
    /// Finds the first custom pin whose Location compares equal to the position with ==. Pins at
    /// the same position resolve to the earliest one, and a null position or no match gives null.
    /// </summary>
    CustomPin GetCustomPin(Location position)
    {
        return position == null
            ? null
            : CustomMap.CustomPins.Where(pin => pin.Location == position).FirstOrDefault();
    }

    Marker GetMarker(CustomPin pin)
    {
        return null;
    }

    #endregion

    #region Events

    bool _firstInvoke = true;
    /// <summary>
    /// The first call that finds at least one pin zooms to show all pins, and later calls skip that
    /// zoom. Every call that finds pins refreshes the open info window, and a call with no pins
    /// does nothing.
    /// </summary>
    public Task Refresh()
    {
        if (CustomMap.CustomPins.Count >= 1)
        {
            if (_firstInvoke)
            {
                MainThread.BeginInvokeOnMainThread(() => CustomMap.ZoomToAllPinsAction());
                _firstInvoke = false;
            }
            ReloadSelectedAnnotation();
        }
        return Task.CompletedTask;
    }

    private void ReloadSelectedAnnotation()
    {
        // Google Maps draws an info window as a static image, so it is hidden and shown again to
        // pick up changed pin data; only a window that is currently open is reopened.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            if (_selectedMarker != null &&_selectedMarker.IsInfoWindowShown)
            {
                _selectedMarker?.HideInfoWindow();
                _selectedMarker?.ShowInfoWindow();
            }
        });
    }

    private void PitchCamera()
    {
        var builder = CameraPosition.InvokeBuilder();
        builder.Target(_googleMap.CameraPosition.Target);
        // Zooms out by 0.1 from the current camera and tilts to 25 degrees, keeping the same
        // target.
        builder.Zoom((_googleMap.CameraPosition.Zoom - 0.1f));
        builder.Tilt(25);
        var cameraPosition = builder.Build();
        var cameraUpdate = CameraUpdateFactory.NewCameraPosition(cameraPosition);


        _googleMap.AnimateCamera(cameraUpdate);
    }
    #endregion

}

public static class MapDataConstants
{
    /// <summary>
    /// Preference key read by GetMarkerWithLabel; when the preference is unset, route index badges
    /// are shown.
    /// </summary>
    public const string ShowRouteLinesMapPreference = "MapShowRouteLines";
}
