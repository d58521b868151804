// Stands in for the map's platform part, the app's Android map handler (003
// src/Maps/CustomMapHandler.Android.cs): no map is drawn. It fills the same CustomMap actions (camera
// moves are printed), reports the map ready, and takes taps on pins as on the map: the first selects
// the pin (its info window opens), a second on the selected pin is a tap on the info window.
using CommunityToolkit.Mvvm.Messaging;
using Cyritia.Main.Mobile.Driver.Messages;
using Cyritia.Main.Mobile.Driver.Renderers;

namespace DriverHost;

static class MapPart
{
	static readonly HashSet<CustomMap> _maps = new();
	static CustomPin _selected;

	public static void Attach(CustomMap map)
	{
		if (!_maps.Add(map)) return;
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
		map.ZoomToAllPinsAction = () => Camera($"all {map.CustomPins.Count} pins and the device");
		map.ZoomToCurrentPositionAction = () => Camera("the device");
		map.ZoomToPinAction = pin => { if (pin?.Item != null) Camera($"{pin.Label} and the device"); };
		map.ZoomToClosestPinAction = async () => map.ZoomToPinAction?.Invoke(await map.GetClosestPin());
		map.SelectOrOpenClosestPinAction = async () =>
		{
			var closest = await map.GetClosestPin();
			if (closest != null && closest == _selected) await map.PrimaryPinButtonAction?.Invoke(closest);
		};
		MainThread.BeginInvokeOnMainThread(() => WeakReferenceMessenger.Default.Send(new MapReadyMessage(true)));
	}

	static Task Camera(string what)
	{
		Host.Say($"[map] camera shows {what}");
		return Task.CompletedTask;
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
