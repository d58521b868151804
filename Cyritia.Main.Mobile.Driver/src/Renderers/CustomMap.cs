/*
 * Extends the MAUI map with a collection of custom pins, a two-way pin-selection flag, and
 * delegate slots for zooming, selecting, rendering to an image and pin readiness, which other code
 * assigns and invokes. Route lines, direction overlays and circles are added to MapElements
 * through work queued on the main thread. Position lookups go through a LocationManager that is
 * resolved on first use. The default zoom-to-closest action chains the closest-pin search into
 * ZoomToPinAction.
 */
using MvvmHelpers;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Maui.Controls.Maps;
using Map = Microsoft.Maui.Controls.Maps.Map;
using Polyline = Microsoft.Maui.Controls.Maps.Polyline;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Maps;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Controls;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Dispatching;

using Cyritia.Main.Mobile.SyncData;
using Cyritia.Main.Mobile.Driver.CoreFunctionality;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.Managers;
using Cyritia.Main.Mobile.Driver.Models.GoogleDirections;
using System.Linq;
using System.IO;

namespace Cyritia.Main.Mobile.Driver.Renderers
{
    public class CustomMap : Map
    {
        public ObservableRangeCollection<CustomPin> CustomPins { get; set; } = new ObservableRangeCollection<CustomPin>();

        public static readonly BindableProperty IsPinSelectedProperty = BindableProperty.Create(nameof(IsPinSelected), typeof(bool), typeof(CustomMap), false, BindingMode.TwoWay, propertyChanged: null);

        private LocationManager _locationManager;

        /// <summary>
        /// The map starts on a fixed center with a 400 km radius. MoveToCurrentPosition reuses the
        /// same center, with 800 km, when no position is known.
        /// </summary>
        public CustomMap() : base(MapSpan.FromCenterAndRadius(new Location(59.272898, 18.067841), Distance.FromKilometers(400)))
        {
            // If no pin is found, or ZoomToPinAction is unassigned, this default action does
            // nothing.
            ZoomToClosestPinAction = async () =>
            {
                var pin = await GetClosestPin();
                if (pin != null)
                {
                    ZoomToPinAction?.Invoke(pin);
                }
            };
        }

        public LocationManager LocationManager
        {
            get
            {
                // The manager is resolved from DependencyService and cached. If resolution returns
                // null, it is tried again on the next access.
                if (_locationManager == null)
                {
                    _locationManager = DependencyService.Get<LocationManager>(); 
                }
                return _locationManager;
            }
        }

        public Func<CustomPin, Task> PrimaryPinButtonAction { get; set; }
        public Func<CustomPin, Task> SecondaryPinButtonAction { get; set; }
        public Func<Task> ZoomToAllPinsAction { get; set; }
        public Func<Task> ZoomToCurrentPositionAction { get; set; }
        public Func<Task> ZoomToClosestPinAction { get; set; }
        public Action<CustomPin> ZoomToPinAction { get; set; }
        public Action ZoomToBehindAction { get; set; }
        public Func<Task> SelectOrOpenClosestPinAction { get; set; }
        public Func<CustomPin, bool, Task> SelectPinAction { get; set; }
        public Func<Task<MemoryStream>> RenderToImageAction { get; set; }

        public Func<Task> OnPinsReadyAction { get; set; }

        public bool IsPinSelected { get => (bool)GetValue(IsPinSelectedProperty); set => SetValue(IsPinSelectedProperty, value); }

        public void MoveToCurrentPosition(double radius = 4)
        {
            // If the manager or its last position is null, the method falls back to the wide fixed
            // view below.
            var lastPosition = LocationManager?.GetLastKnownPositionOrNull();

            try
            {
                if (lastPosition != null)
                {
                    MoveToRegion(MapSpan.FromCenterAndRadius(new Location((double)lastPosition.POS_Latitude, (double)lastPosition.POS_Longitude), Distance.FromKilometers(radius)));
                }
                else
                {
                    MoveToRegion(MapSpan.FromCenterAndRadius(new Location(59.272898, 18.067841), Distance.FromKilometers(800)));
                }
            }
            catch (Exception e)
            {
                Util.LogError(e);
            }
        }

        public async Task<CustomPin> GetClosestPin()
        {
            var curPosition = await LocationManager?.GetLastKnownPosition();
            // Delivery pins are kept, and pickup pins are kept only while their shipment's
            // StatusPickup is false. The remaining pins are ordered by kilometres from the current
            // position, and the nearest is returned, or null when none remain or no position is
            // known.
            return curPosition == null ? null : CustomPins
                .Where(pin => !pin.IsPickup || !pin.Item.Shipment.StatusPickup)
                .Select(pin => new { pin, loc = new Location((double)curPosition.POS_Latitude, (double)curPosition.POS_Longitude) })
                .OrderBy(a => a.loc.CalculateDistance(a.pin.Location.Latitude, a.pin.Location.Longitude, DistanceUnits.Kilometers))
                .Select(a => a.pin).FirstOrDefault();
        }

        public void ConnectPositions(List<Location> positions, Color color = null, double strokeWidth = 3.5)
        {
            // An empty or single-point list cannot form a line, so nothing is drawn.
            if (positions.Count <= 1)
            {
                return;
            }
            // The default color is OrangeAlt at half alpha. The width is scaled per platform, so
            // the default 3.5 becomes 7 on Android and 4.375 elsewhere.
            var map = new Polyline
            {
                StrokeColor = color ?? Util.CyritiaColors.OrangeAlt.MultiplyAlpha(.5f),
                StrokeWidth = (float)strokeWidth * (DeviceInfo.Platform == DevicePlatform.Android ? 2 : 1.25f)
            };
            positions.ForEach(map.Geopath.Add);
            try
            {
                // Exceptions inside the queued add are swallowed there, so the outer catch only
                // covers scheduling the work.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        MapElements.Add(map);
                    }
                    catch { }
                });
            }
            catch (Exception e)
            {
                Util.LogError(e);
            }
        }

        /// <summary>
        /// The method returns nothing to await, so the route lines appear whenever the position and
        /// directions lookups finish.
        /// </summary>
        public async void DirectionsToPosition(Location end, Location start = null)
        {
            if (start == null)
            {
                // When no start is given, the current position is used. If that is unavailable,
                // nothing is drawn.
                var curPosition = await LocationManager?.GetCurrentPosition();
                if (curPosition != null) start = new Location((double)curPosition.POS_Latitude, (double)curPosition.POS_Longitude);
            }
            if (start != null)
            {
                var directions = await LocationManager?.GetDirections(start, end);
                foreach (var route in directions.Routes)
                {
                    // Each route's encoded overview polyline is decoded into points and drawn in
                    // LinkBlue at width 2, which becomes 4 on Android and 2.5 elsewhere.
                    var polyline = Util.DecodePolyline(route.OverviewPolyline.Points);
                    ConnectPositions(polyline.ToList(), Util.CyritiaColors.LinkBlue, 2);
                }
            }
        }

        public void ClearConnections()
        {
            try
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    // This removes every map element, including circles from AddCircle, not just
                    // the route lines.
                    MapElements.Clear();
                });
            }
            catch (Exception e)
            {
                Util.LogError(e);
            }
        }

        public void AddCircle(Location position, double radius = 20, Color color = null)
        {
            // The radius is in meters, with a default of 20. The stroke uses the color at 40%
            // alpha and the fill at 20%, defaulting to green.
            Circle circle = new Circle
            {
                Center = position,
                Radius = Distance.FromMeters(radius),
                StrokeColor = (color ?? Util.CyritiaColors.Green).MultiplyAlpha(.4f),
                StrokeWidth = 3,
                FillColor = (color ?? Util.CyritiaColors.Green).MultiplyAlpha(.2f)
            };
            try
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    MapElements.Add(circle);
                });
            }
            catch (Exception e)
            {
                Util.LogError(e);
            }
        }

        private void SelectPin(CustomPin pin)
        {
        }
    }
}
