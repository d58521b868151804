// Stand-in for the Microsoft.Maui.Controls.Maps and Microsoft.Maui.Maps packages (not served by
// any registry here): only the types and members the app calls. Nothing is rendered; the map
// keeps its pins, elements and visible region so the app's code runs, and the span maths is real.
using System.Collections.ObjectModel;
using Microsoft.Maui.Maps;

namespace Microsoft.Maui.Maps
{
	public readonly struct Distance
	{
		public Distance(double meters) => Meters = meters;

		public double Meters { get; }

		public double Kilometers => Meters / 1000;

		public static Distance FromMeters(double meters) => new(meters);

		public static Distance FromKilometers(double kilometers) => new(kilometers * 1000);
	}

	public class MapSpan
	{
		// Mean length of one degree of latitude (and of longitude at the equator).
		const double KilometersPerDegree = 40075.017 / 360;

		public MapSpan(Location center, double latitudeDegrees, double longitudeDegrees)
		{
			Center = center;
			LatitudeDegrees = Math.Min(latitudeDegrees, 90);
			LongitudeDegrees = Math.Min(longitudeDegrees, 180);
		}

		public Location Center { get; }

		public double LatitudeDegrees { get; }

		public double LongitudeDegrees { get; }

		// A span that reaches the radius from the centre in every direction; a degree of longitude
		// shrinks with the cosine of the latitude.
		public static MapSpan FromCenterAndRadius(Location center, Distance radius)
		{
			var latitudeDegrees = 2 * radius.Kilometers / KilometersPerDegree;
			var longitudeDegrees = latitudeDegrees / Math.Max(Math.Cos(center.Latitude * Math.PI / 180), 1e-9);
			return new MapSpan(center, latitudeDegrees, longitudeDegrees);
		}
	}
}

namespace Microsoft.Maui.Controls.Maps
{
	public class Map : View
	{
		public Map(MapSpan region) => MoveToRegion(region);

		public IList<Pin> Pins { get; } = new ObservableCollection<Pin>();

		public IList<MapElement> MapElements { get; } = new ObservableCollection<MapElement>();

		public MapSpan VisibleRegion { get; private set; }

		public bool IsShowingUser { get; set; }

		public bool IsTrafficEnabled { get; set; }

		public event EventHandler<MapClickedEventArgs> MapClicked;

		public void MoveToRegion(MapSpan mapSpan) => VisibleRegion = mapSpan;

		// A host reports a tap on the map here.
		public void SendMapClicked(Location location) => MapClicked?.Invoke(this, new MapClickedEventArgs(location));
	}

	public class MapClickedEventArgs : EventArgs
	{
		public MapClickedEventArgs(Location location) => Location = location;

		public Location Location { get; }
	}

	public class Pin : Element
	{
		public Location Location { get; set; }

		public string Address { get; set; }

		public string Label { get; set; }
	}

	public class MapElement : Element
	{
		public Color StrokeColor { get; set; }

		public float StrokeWidth { get; set; }
	}

	public class Circle : MapElement
	{
		public Location Center { get; set; }

		public Distance Radius { get; set; }

		public Color FillColor { get; set; }
	}

	public class Polyline : MapElement
	{
		public IList<Location> Geopath { get; } = new List<Location>();
	}
}

namespace Microsoft.Maui.Controls.Hosting
{
	public static class MapsAppHostBuilderExtensions
	{
		public static MauiAppBuilder UseMauiMaps(this MauiAppBuilder builder) => builder;
	}
}
