/*
 * Shows shipment pickup and delivery addresses as pins on a custom map, with optional connecting
 * lines and automatic camera movement. Init branches on the parent view model: a list parent loads
 * pins for all its active and new items, while a detail parent loads one item, reloads it through
 * a callback and gets a command that zooms to the next stop. Addresses are geocoded into
 * PinViewModels held in a shared collection under a lock, and AddCustomPinsToMap snapshots that
 * collection and rebuilds the map's pins on the main thread. Auto-zoom and drive mode run
 * background loops that repeat zoom commands while an ItemDetailPage is on the navigation stack.
 * Messenger messages switch auto-zoom, and Dispose stops the loop and removes the subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using MvvmHelpers;
using Cyritia.Main.Mobile.Driver.Renderers;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.Managers;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.SyncData.SocketV2;
using Cyritia.Main.Mobile.Driver.Messages;
using static Cyritia.Main.Mobile.Driver.CoreFunctionality.Util;
using Cyritia.Main.Mobile.Driver.Models;
using Cyritia.Main.Mobile.Driver.Views;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;

namespace Cyritia.Main.Mobile.Driver.ViewModels
{
    public class MapViewViewModel : BaseViewModel
    {
        #region Properties
        /// <summary>
        /// Geocoded pins waiting to be drawn; filled concurrently by AddSingleAddress, so every
        /// access goes through _lockObject.
        /// </summary>
        private MvvmHelpers.ObservableRangeCollection<PinViewModel> _locations = new MvvmHelpers.ObservableRangeCollection<PinViewModel>();
        private int _autoZoomInterval;
        private bool _autoZoom;
        private bool _driveMode;
        /// <summary>
        /// Controls the auto-zoom loop started by the AutoZoomInterval setter; replaced each time a
        /// new loop starts.
        /// </summary>
        private CustomCancellationTokenSource _autoZoomTokenSource = new CustomCancellationTokenSource();
        private readonly object _lockObject = new object();
        private Cyritia.Main.Mobile.Driver.Renderers.CustomMap _map;
        private bool _forceAutoZoomCheckmark = true;
        private bool _showAutoZoom = true;

        public bool HasDirections
        {
            // True when either the local preference or the server setting enables directions.
            get => Microsoft.Maui.Storage.Preferences.Get("MapHasDirections", false)
                   || ServerProxy.DataContainer.GetSetting("MapHasDirections", false);
        }

        public int AutoZoomInterval
        {
            get => _autoZoomInterval;
            // Setting the interval stops any running auto-zoom loop and, for a non-zero value,
            // starts a new one; the value is a delay in milliseconds.
            set => SetProperty(ref _autoZoomInterval, value, () => {
                        try
                        {
                            // The old source is cancelled and disposed only when it exists and is
                            // not yet disposed; an ObjectDisposedException from a concurrent
                            // dispose is swallowed.
                            var src = _autoZoomTokenSource;
                            if (src != null ? !src.IsDisposed : _autoZoomTokenSource?.Token.CanBeCanceled == true)
                            {
                                _autoZoomTokenSource.Cancel();
                                _autoZoomTokenSource.Dispose();
                            }
                        }
                        catch (ObjectDisposedException)
                        {
                        }

                        // Zero means auto-zoom is off: the old loop has been stopped and no new
                        // one is started.
                        if (value == 0)
                        {
                            return;
                        }
                        // Zooms once straight away instead of waiting one interval;
                        // ZoomToRelevantPin is only set for a detail parent, so elsewhere this
                        // does nothing.
                        ZoomToRelevantPin?.Execute(null);
                        _autoZoomTokenSource = new CustomCancellationTokenSource();
                        var token = _autoZoomTokenSource.Token;
                        // With the default interval of 2000 the map re-zooms every two seconds
                        // until the token is cancelled or no ItemDetailPage is left on the stack.
                        // Task.Delay does not receive the token, so a cancelled loop ends only
                        // after its current delay.
                        Task.Run(async () =>
                        {
                            while (!token.IsCancellationRequested &&
                                   Shell.Current.CurrentPage.Navigation.NavigationStack.Any(x => x is ItemDetailPage))
                            {
                                ZoomToRelevantPin?.Execute(null);
                                await Task.Delay(value);
                            }
                        }, token);
                    });
        }

        public bool AutoZoom
        {
            get => _autoZoom;
            set =>
                SetProperty(ref _autoZoom, value,
                    () =>
                    {
                        // Turning auto-zoom on reads the stored interval (default 2000 ms), and
                        // turning it off sets the interval to 0; both go through the
                        // AutoZoomInterval setter, which starts or stops the loop.
                        AutoZoomInterval = value ? Microsoft.Maui.Storage.Preferences.Get("AutoZoomInterval", 2000) : 0;
                        OnPropertyChanged(nameof(AutoZoomCheckmark));
                    },
                    nameof(AutoZoom), true);
        }
        public bool ForceAutoZoomCheckmark
        {
            get => _forceAutoZoomCheckmark;
            set => SetProperty(ref _forceAutoZoomCheckmark, value);
        }
        /// <summary>
        /// The checkmark is shown while auto-zoom is on or while it is forced, so it can appear
        /// checked before auto-zoom has started.
        /// </summary>
        public bool AutoZoomCheckmark
        {
            get => AutoZoom || ForceAutoZoomCheckmark;
            set
            {
                // Checking the box while the checkmark is forced leaves AutoZoom unchanged.
                // Unchecking always turns AutoZoom off, but the box stays checked if
                // ForceAutoZoomCheckmark is still true.
                if (value && !ForceAutoZoomCheckmark)
                {
                    AutoZoom = true;
                }
                else if (!value)
                {
                    AutoZoom = false;
                }
                OnPropertyChanged(nameof(AutoZoomCheckmark));
            }
        }
        public bool ShowAutoZoom
        {
            get => _showAutoZoom;
            set => SetProperty(ref _showAutoZoom, value);
        }
        public bool DriveMode
        {
            get => _driveMode;
            set
                => SetProperty(ref _driveMode, value, () =>
                   {
                       // The value is stored before the loop starts, and the loop condition reads
                       // it. Setting false stores false, so a running loop ends at its next check.
                       Microsoft.Maui.Storage.Preferences.Set("MapDriveMode", value);
                       // Whenever this callback runs it starts a new loop that calls ZoomToBehind
                       // every two seconds while drive mode is on and an ItemDetailPage is on the
                       // navigation stack.
                       Task.Run(async () =>
                       {
                           while ((DriveMode || Microsoft.Maui.Storage.Preferences.Get("MapDriveMode", false)) &&
                                  Shell.Current.CurrentPage.Navigation.NavigationStack.Any(x => x is ItemDetailPage))
                           {
                               ZoomToBehind?.Execute(null);
                               await Task.Delay(2000);
                           }
                       });
                   });
        }
        public CustomPin SelectedPin { get; set; }
        public Command ZoomToRelevantPin { get; set; }
        public Command ZoomToBehind { get; set; }
        private BaseViewModel ParentVM { get; set; }
        #endregion Properties

        public MapViewViewModel(BaseViewModel parent, CustomMap map)
        {
            ParentVM = parent;
            _map = map;
        }

        public override async Task Init()
        {
            await base.Init();
            // The parent's type decides which pins are loaded. A null parent returns here without
            // subscribing to any events or messages.
            switch (ParentVM)
            {
                case ItemsViewModel:
                {
                    // Waits briefly before loading all items of the list parent.
                    await Task.Delay(250);
                    await AddLocations();
                    break;
                }
                case ItemDetailViewModel idvm:
                {
                    idvm.SetOnLoadItem(async (item, e) =>
                    {
                        // AddLocation might make calls to maps API which match the address with specific locations, esp. the "from"
                        // this might match with an adjacent company instead of the correct one. Therefore, we wait until the item
                        // is really up-to-date before loading the location, i.e. after loading the item in the background.
                        await AddLocation((Item)item, true, true);
                    });
                    // Loads the current item straight away; the callback registered above reloads
                    // it later when the detail view model loads the item again.
                    await AddLocation(idvm.Item, true, true);
                    ZoomToRelevantPin = new Command(() =>
                    {
                        // Before pickup the first pickup pin is relevant, and after pickup the
                        // first delivery pin. For example, StatusPickup false selects the pickup
                        // pin. If no pin matches, relevant is null.
                        var relevant = _map.CustomPins.FirstOrDefault(pin => !idvm.Item.Shipment.StatusPickup && pin.IsPickup || idvm.Item.Shipment.StatusPickup && !pin.IsPickup);
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            _map.ZoomToPinAction(relevant);
                        });
                    });
                    break;
                }
                default:
                {
                    if (ParentVM != null)
                    {
                        break;
                    }
                    return;
                }
            }

            // Lets changed shipments refresh their pins; Dispose removes this handler.
            ServerProxy.EventQueue.DataUpdated += ItemsChangedAtSource;

            // The IsRegistered checks keep a repeated Init from registering twice, which
            // WeakReferenceMessenger rejects with an exception.
            if (!WeakReferenceMessenger.Default.IsRegistered<MapPannedMessage>(this))
            {
                WeakReferenceMessenger.Default.Register<MapPannedMessage>(this, (r, m) =>
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        // When the user pans the map, auto-zoom is turned off so the camera does
                        // not jump back.
                        AutoZoom = false;
                    });
                });
            }

            if (!WeakReferenceMessenger.Default.IsRegistered<MapPinSelectedMessage>(this))
            {
                WeakReferenceMessenger.Default.Register<MapPinSelectedMessage>(this, (r, m) => { SelectedPin = m.Value; });
            }
            if (!WeakReferenceMessenger.Default.IsRegistered<MapAutoZoomEnabledMessage>(this))
            {
                WeakReferenceMessenger.Default.Register<MapAutoZoomEnabledMessage>(this, (r, m) =>
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        // A null value, or true while auto-zoom is already on, first switches it
                        // off and then back to the requested or current value. This restarts the
                        // loop with an immediate zoom. True while off simply turns it on, and
                        // false turns it off.
                        var currVal = AutoZoom;
                        if (AutoZoom && m.Value.HasValue && m.Value.Value || !m.Value.HasValue)
                        {
                            AutoZoom = false;
                        }
                        AutoZoom = m.Value ?? currVal;
                    });
                });
            }

            ZoomToBehind = new Command(async () =>
            {
                await MainThread.InvokeOnMainThreadAsync(() => _map.ZoomToBehindAction());
            });

            // Unless disabled in the preferences, auto-zoom turns on after a 2.8 second delay, and
            // the forced checkmark is cleared so the box then reflects the real AutoZoom state.
            if (Preferences.Get("AutoEnableAutoZoom", true))
            {
                // fire and forget, we don't want to block the UI thread
                _ = Task.Run(async () =>
                {
                    await Task.Delay(2800);
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        ForceAutoZoomCheckmark = false;
                        AutoZoom = true;
                    });
                });
            }
        }

        public override void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }
            if (disposing)
            {
                try
                {
                    // Stops the auto-zoom loop; the drive-mode loop is not controlled by this
                    // token.
                    _autoZoomTokenSource?.Cancel();
                    _autoZoomTokenSource?.Dispose();
                }
                catch (ObjectDisposedException)
                {
                    // the cancellationtoken has already been disposed
                }

                ServerProxy.EventQueue.DataUpdated -= ItemsChangedAtSource;
                WeakReferenceMessenger.Default.Unregister<MapPannedMessage>(this);
                WeakReferenceMessenger.Default.Unregister<MapAutoZoomEnabledMessage>(this);
                WeakReferenceMessenger.Default.Unregister<MapPinSelectedMessage>(this);

                // Clears the reload callback so the detail view model no longer calls back into
                // this disposed instance.
                if (ParentVM is ItemDetailViewModel)
                {
                    (ParentVM as ItemDetailViewModel)!.SetOnLoadItem(null);
                }
            }
        }

        #region Methods

        /// <summary>
        /// Geocodes one address and records it as a pin. Returns the position for drawing a
        /// connection, or null when the item or address is null, geocoding fails or an equal pin
        /// already exists.
        /// </summary>
        public async Task<Microsoft.Maui.Devices.Sensors.Location> AddSingleAddress(Item item, Cyritia.Main.Mobile.SyncData.Address addr, bool isPickup)
        {
            if (item == null || addr == null)
            {
                return null;
            }
            var position = await LocationManager.GetPositionFromAddrObj(addr);
            if (position != null)
            {
                var model = new PinViewModel(item, LocationManager.GetAddressString(addr), LocationManager.GetCompanyName(addr), position, isPickup);
                // The duplicate check and the insert share one lock, so the two concurrent calls
                // from AddLocation cannot add the same pin twice.
                lock (_lockObject)
                {
                    if (_locations.Any(x => x?.Equals(model) ?? false))
                    {
                        return null;
                    }
                    _locations.Add(model);
                }
                return new Microsoft.Maui.Devices.Sensors.Location(position.Latitude, position.Longitude);
            }

            return null;
        }

        public async Task AddLocation(Item item, bool triggerUpdate, bool recreate = false)
        {
            if (item == null)
            {
                return;
            }

            // With recreate, existing pins and connection lines are dropped so that only this item
            // is shown.
            if (recreate)
            {
                lock (_lockObject)
                {
                    _locations.Clear();
                }

                _map.ClearConnections();
            }

            // Both addresses are geocoded concurrently. After ConfigureAwait(false) the rest of
            // the method may continue on a background thread.
            var fromTask = AddSingleAddress(item, item.Shipment.AddressFrom, true);
            var toTask = AddSingleAddress(item, item.Shipment.AddressTo, false);
            await Task.WhenAll(fromTask, toTask).ConfigureAwait(false);
            var fr = fromTask.Result;
            if (fr != null)
            {
                var to = toTask.Result;
                // A line between pickup and delivery is drawn only when both positions were newly
                // added and the MapConnectItemStops preference allows it.
                if (to != null && Microsoft.Maui.Storage.Preferences.Get("MapConnectItemStops", true))
                {
                    _map.ConnectPositions(new(2) { fr, to });
                }
            }

            // Callers that add many items pass false here and rebuild the map once afterwards.
            if (triggerUpdate)
            {
                await AddCustomPinsToMap();
            }

        }

        private async Task AddLocations()
        {
            IsBusy = true;

            _map.ClearConnections();
            if (ParentVM is ItemsViewModel vm)
            {
                var items = new List<object>();

                try
                {
                    // If collecting the items fails, the error is logged and items stays empty, so
                    // the map ends up with no pins.
                    items = vm.ActiveItems.Concat<object>(vm.NewItems).ToList();
                }
                catch (Exception e)
                {
                    ReportsManager.LogError(e);
                }
                finally
                {
                    // The pin collection is cleared whether or not the items could be collected.
                    lock (_lockObject)
                    {
                        _locations.Clear();
                    }
                }

                // Each item is added without an update; one AddCustomPinsToMap call below draws
                // all the pins together.
                var addFunc = items.Cast<Item>().Select((item) => AddLocation(item, false, false)).ToList();
                await Task.WhenAll(addFunc).ConfigureAwait(false);
            }
            else if (ParentVM is ItemDetailViewModel ivm)
            {
                if (ivm.Item != null)
                {
                    await AddLocation(ivm.Item, true, true);
                }
            }

            await AddCustomPinsToMap();

            IsBusy = false;
        }

        public void ItemsChangedAtSource(object sender, ChangeListEventArgs e)
        {
            // Only shipment changes matter here; other changed objects are ignored.
            var changedShis = e.Changes.FindAll((x) => x is Cyritia.Main.Mobile.SyncData.Shipment).Cast<Cyritia.Main.Mobile.SyncData.Shipment>().ToList();
            if (changedShis != null && changedShis.Count > 0)
            {
                switch (ParentVM)
                {
                    case ItemsViewModel:
                    case ItemDetailViewModel:
                        // For each changed shipment, the first pin whose item's shipment equals it
                        // by == is removed and added again so the map redraws it. Only the first
                        // matching pin per shipment is refreshed.
                        changedShis.Select(shi => _map.CustomPins.FirstOrDefault(pin => pin.Item.Shipment == shi)).Where(pin => pin != null).ForEach(
                            pin =>
                            {
                                MainThread.BeginInvokeOnMainThread(() =>
                                {
                                    _map.CustomPins.Remove(pin);
                                    _map.Pins.Remove(pin);
                                    _map.CustomPins.Add(pin);
                                    _map.Pins.Add(pin);
                                });
                            });
                        break;
                }
            }
        }

        public async Task AddCustomPinsToMap()
        {
            bool connectStops;
            List<CustomPin> pins;
            try
            {
                // Connecting the stops in order applies only to the list view and can be turned
                // off in the preferences.
                connectStops = Preferences.Get("MapConnectRoute", true) && ParentVM is ItemsViewModel;

                List<PinViewModel> sourceLocations;
                lock (_lockObject)
                {
                    // Take a snapshot to avoid concurrent modification issues
                    sourceLocations = _locations.ToList();
                }

                // The snapshot lets the pins be built without holding the lock.
                pins = sourceLocations.Select(loc => new CustomPin(loc)).ToList();

                // The map's collections are changed on the main thread; errors here are logged and
                // not rethrown.
                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    try
                    {
                        _map.CustomPins.Clear();
                        _map.Pins.Clear();
                        _map.CustomPins.AddRange(pins);


                        foreach (var pin in pins)
                        {
                            _map.Pins.Add(pin);
                            // Each pin also gets a circle with radius 20 around its location.
                            _map.AddCircle(pin.Location, 20);
                        }

                        if (connectStops)
                        {
                            // Only stops that are not yet done and whose address index is greater
                            // than 0 and not 9999 are joined, ordered by that index. For example,
                            // a pickup with index 2 and a delivery with index 1 give the route
                            // delivery, then pickup.
                            var positions = _map.CustomPins
                                                .Where(pin => pin.IsPickup
                                                    ? !pin.Item.Shipment.StatusPickup && pin.Item.Shipment.SHI_AddressIndexFrom is > 0 and not 9999
                                                    : !pin.Item.Shipment.StatusDelivery && pin.Item.Shipment.SHI_AddressIndexTo is > 0 and not 9999)
                                                .Select(pin => new { pin, index = pin.IsPickup ? pin.Item.Shipment.SHI_AddressIndexFrom : pin.Item.Shipment.SHI_AddressIndexTo })
                                                .OrderBy(a => a.index).Select(a => a.pin.Location);

                            var conns = positions.ToList();
                            // A line needs at least two positions.
                            if (conns?.Count > 1)
                            {
                                _map.ConnectPositions(conns, CyritiaColors.Black.MultiplyAlpha(0.6f), 3.5);
                            }
                        }

                        // Notifies the map once all pins and lines have been rebuilt.
                        _map.OnPinsReadyAction?.Invoke();
                    }
                    catch (Exception innerEx)
                    {
                        ReportsManager.LogError(innerEx);
                    }
                });
            }
            catch (Exception e)
            {
                ReportsManager.LogError(e);
            }
        }
        #endregion Methods
    }
}
