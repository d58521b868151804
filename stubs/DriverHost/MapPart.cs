// Stands in for the map's platform part, the app's Android map handler (Cyritia.Main.Mobile.Driver/
// src/Maps/CustomMapHandler.Android.cs): no map is drawn. It fills the same CustomMap actions (the
// camera takes the region they frame, with the device where the location manager puts it, and a move
// is printed), reports the map ready, describes each pin as its marker draws it, and takes taps on
// pins as on the map: the first selects the pin (its info window opens), a second on the selected pin
// is a tap on the info window.
using CommunityToolkit.Mvvm.Messaging;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.Managers;
using Cyritia.Main.Mobile.Driver.Messages;
using Cyritia.Main.Mobile.Driver.Renderers;
using Microsoft.Maui.Maps;

namespace DriverHost;

static class MapPart
{
	static CustomPin _selected;
	static string _shown;

	public static void Attach(CustomMap map)
	{
		if (map.OnPinsReadyAction != null) return;
		var first = true;
		map.OnPinsReadyAction = () =>
		{
			if (map.CustomPins.Count >= 1 && first)
			{
				first = false;
				MainThread.BeginInvokeOnMainThread(() => map.ZoomToAllPinsAction());
			}
			return Task.CompletedTask;
		};
		map.ZoomToAllPinsAction = async () => Camera(map, $"all {map.CustomPins.Count} pins and the device", map.CustomPins.Select(p => p.Location).Append(await Device()));
		map.ZoomToCurrentPositionAction = async () => Camera(map, "the device", [await Device()]);
		map.ZoomToPinAction = async pin => { if (pin?.Item != null) Camera(map, $"{pin.Label} and the device", [pin.Location, await Device()]); };
		// The shared code calls it in drive mode; the Android handler leaves it unset.
		map.ZoomToBehindAction = async () => Camera(map, "the road ahead, from behind the device", [await Device()]);
		map.ZoomToClosestPinAction = async () => map.ZoomToPinAction?.Invoke(await map.GetClosestPin());
		map.SelectOrOpenClosestPinAction = async () =>
		{
			var closest = await map.GetClosestPin();
			if (closest != null && closest == _selected) await map.PrimaryPinButtonAction?.Invoke(closest);
		};
		MainThread.BeginInvokeOnMainThread(() => WeakReferenceMessenger.Default.Send(new MapReadyMessage(true)));
	}

	// The device's position, as the handler asks the location manager for it.
	static async Task<Location> Device() =>
		await DependencyService.Get<LocationManager>().GetCurrentPosition() is { } p ? new Location((double)p.POS_Latitude, (double)p.POS_Longitude) : null;

	// The camera frames the places (the handler's bounds); a move to where the last one went prints nothing.
	static void Camera(CustomMap map, string what, IEnumerable<Location> places)
	{
		var all = places.Where(p => p != null).ToList();
		if (all.Count == 0) return;
		double south = all.Min(p => p.Latitude), north = all.Max(p => p.Latitude), west = all.Min(p => p.Longitude), east = all.Max(p => p.Longitude);
		var center = new Location((south + north) / 2, (west + east) / 2);
		map.MoveToRegion(new MapSpan(center, north - south, east - west));
		var text = FormattableString.Invariant($"[map] camera shows {what} around {center.Latitude:0.0000},{center.Longitude:0.0000}");
		if (_shown == text) return;
		_shown = text;
		Host.Say(text);
	}

	// What the pin's marker shows: the flag in the shipment's status colour (its status here), faded
	// for a pickup already picked up, the label's first part, the address and the stop's route index.
	public static string Describe(CustomPin pin)
	{
		var shi = pin.Item.Shipment;
		var status = shi.CurrentStatus?.SHS_Name + (shi.StatusRevoked || shi.StatusRejected ? ", revoked" : "") + (pin.IsPickup && shi.StatusPickup ? ", faded" : "");
		var index = pin.IsPickup ? shi.SHI_AddressIndexFrom : shi.SHI_AddressIndexTo;
		var route = Preferences.Get("MapShowRouteLines", true) && shi.CurrentStatusAddressIndex != 9999 && index != null ? $" #{index}" : "";
		return $"(pin) {pin.StopKind.ToLowerInvariant()} {pin.Label.Split(',')[0]}: {pin.Address} [{status}]{route}";
	}

	public static void Tap(CustomMap map, CustomPin pin)
	{
		if (pin == _selected)
		{
			map.PrimaryPinButtonAction?.Invoke(pin);
			return;
		}
		_selected = pin;
		WeakReferenceMessenger.Default.Send(new MapPinSelectedMessage(pin));
	}
}
