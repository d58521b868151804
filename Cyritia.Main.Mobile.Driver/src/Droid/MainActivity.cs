/*
 * Android entry activity for the driver app. OnCreate picks a hardware barcode scanner by device
 * manufacturer, registers the platform services that shared code resolves through
 * DependencyService, creates two notification channels, and subscribes to messenger messages for
 * keyboard resize mode, map discovery and theme changes. The lifecycle methods then work as a
 * pair: OnPause starts a background service while a user is logged in and stops the scanner, and
 * OnResume stops that service and starts the scanner again. OnNewIntent receives notification
 * actions and https app links and passes them on as messages or Shell navigation. The _mapViews
 * list is filled by the map-loaded message, cleared by Shell navigation, and read on every touch
 * by DispatchTouchEvent.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidX.AppCompat.App;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Platform;
using MvvmHelpers;
using Newtonsoft.Json;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.Managers;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.Util;
using Cyritia.Main.Mobile.Driver.Droid.Scanning;
using Cyritia.Main.Mobile.Driver.Droid.Services;
using Cyritia.Main.Mobile.Driver.Messages;
using Cyritia.Main.Mobile.Driver.Services;
using Cyritia.Main.Mobile.Driver.ViewModels;
using Cyritia.Main.Mobile.Driver.Views;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading.Tasks;

namespace Cyritia.Main.Mobile.Driver.Droid
{
    /// <summary>
    /// SingleTask launch mode means a later launch from a notification or a verified link reaches
    /// this same instance through OnNewIntent, not a new activity. The listed configuration changes
    /// keep rotation, size and UI mode changes from recreating the activity and rerunning OnCreate.
    /// </summary>
    [Activity(Label = null, Icon = "@mipmap/appicon", RoundIcon = "@mipmap/appicon_round", MainLauncher = true, Theme = "@style/MainTheme", Exported = true, ResizeableActivity = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize, ScreenOrientation = ScreenOrientation.Portrait, LaunchMode = LaunchMode.SingleTask ), IntentFilter(new[] { Intent.ActionView }, Categories = new[] { Intent.CategoryBrowsable, Intent.CategoryDefault }, DataScheme = "https", DataHost = "cyritia.com", DataPathPrefix = "/configuration", AutoVerify = true)]
    public class MainActivity : MauiAppCompatActivity
    {
        // Created in OnStart, which Android calls before OnResume and OnPause, so those two
        // methods see a non-null intent.
        Intent _startServiceIntent;

        // Maps found on the item detail page. DispatchTouchEvent reads this list on every touch,
        // so it is reset as soon as navigation leaves that page.
        private List<Android.Gms.Maps.MapView> _mapViews = new();
        // Stays null on devices whose manufacturer matches no known scanner, so every use goes
        // through the null-conditional operator.
        private IExternalScanner _scanner;

        private SessionManager _sessionManager;
        // Resolved lazily on first access. If DependencyService returns null, the next access
        // tries the lookup again.
        public SessionManager SessionManager
        {
            get
            {
                if (_sessionManager == null)
                {
                    _sessionManager = DependencyService.Get<SessionManager>();
                }
                return _sessionManager;
            }
        }



        // Builds a Configuration reset to defaults and, on API 25 and above, returns resources
        // from a context created with it. Resources are then resolved against default values
        // rather than the device's current configuration. Below API 25 the normal resources are
        // used. A new context is created on every access.
        public override Android.Content.Res.Resources Resources
        {
            get
            {
                var configuration = new Android.Content.Res.Configuration();
                configuration.SetToDefaults();

                if (OperatingSystem.IsAndroidVersionAtLeast(25))
                    return CreateConfigurationContext(configuration).Resources;

                return base.Resources;
            }
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Android only accepts window feature requests before the content view exists, so this
            // must run before base.OnCreate.
            RequestWindowFeature(WindowFeatures.NoTitle);
            base.SupportActionBar?.Hide();
            base.OnCreate(savedInstanceState);

            // The scanner has to exist before OnStart, which is where it is first started.
            AddExternalScanners();

            // Needed before any media result arrives, because OnActivityResult asks NativeMedia
            // whether it owns the result.
            NativeMedia.Platform.Init(this, savedInstanceState);

            // watch for showing keyboard
            var viewTreeObserver = Window?.DecorView.ViewTreeObserver;
            // KeyboardService is notified of each global layout change of the decor view, which is
            // how keyboard show and hide is detected.
            viewTreeObserver?.AddOnGlobalLayoutListener(new KeyboardService());

            // register custom services
            DependencyService.Register<IAudioPlayService, AudioPlayService>();
            DependencyService.Register<IDevice, DroidDevice>();
            DependencyService.Register<INotificationManager, AndroidNotificationManager>();
            DependencyService.Register<ILatestVersion, LatestVersion>();
            DependencyService.Register<IRequestLocationPermissionService, RequestLocationPermissionService>();
            DependencyService.Register<IMapsUrlLauncher, MapsUrlLauncher>();
            DependencyService.Register<IKeyboardService, KeyboardService>();
            DependencyService.Register<IExternalStoragePath, ExternalStoragePath>();
            DependencyService.Register<IFontScaleService, FontScaleService>();

            // create the notification channel for android notifications
            CreateNotificationChannel();
            // Each channel method asks for the notification permission on API 33 and above, so one
            // OnCreate can issue that request twice.
            CreateNoBadgeNotificationChannel();

            // subscribe to messages
            WeakReferenceMessenger.Default.Register<MainActivity, ShowSearchMessage>(this, (r, m) =>
            {
                // While search is shown (true), the window resizes above the keyboard. Otherwise
                // the window pans so the focused field stays visible.
                if (m.Value)
                    Window?.SetSoftInputMode(SoftInput.AdjustResize);
                else
                    Window?.SetSoftInputMode(SoftInput.AdjustPan);
            });

            // After an item detail map loads, the decor view tree is walked for MapView instances
            // and _mapViews is replaced. Any exception is swallowed, so a failed walk leaves the
            // previous list in place.
            WeakReferenceMessenger.Default.Register<MainActivity, ItemDetailMapLoadedMessage>(this, async (r, m) =>
            {
                try
                {
                    await Task.Run(() =>
                    {
                        // get all Maps stored in itemdetailview
                        return _mapViews = ((Window.DecorView as ViewGroup).GetChildrenOfType<Android.Gms.Maps.MapView>()).ToList();
                    });
                }
                catch (Exception)
                {
                }
            });

            WeakReferenceMessenger.Default.Register<MainActivity, AppThemeChangedMessage>(this, (r, m) =>
            {
                    // Only AppTheme.Dark selects the AppTheme style. Every other value selects
                    // DefaultTheme.
                    SetTheme(m.Value == AppTheme.Dark ? Cyritia.Main.Mobile.Driver.Resource.Style.AppTheme : Cyritia.Main.Mobile.Driver.Resource.Style.DefaultTheme);
            });


            // initially set the theme as per preferences
            SetTheme(App.CurrentTheme == AppTheme.Dark ? Cyritia.Main.Mobile.Driver.Resource.Style.AppTheme : Cyritia.Main.Mobile.Driver.Resource.Style.DefaultTheme);

            // set the navigation bar color
            Window?.SetNavigationBarColor(CyritiaColors.Green1.ToPlatform());
            // The navigation bar and the status bar use two different greens.
            Window?.SetStatusBarColor(CyritiaColors.Green.ToPlatform());
        }

        private void AddExternalScanners()
        {
            // The manufacturer string is lower-cased and then compared to fixed vendor names. For
            // example, "Honeywell" becomes "honeywell" and selects the Honeywell scanner. A null
            // or unmatched manufacturer keeps the current _scanner, which is null on the first
            // call.
            _scanner = Microsoft.Maui.Devices.DeviceInfo.Manufacturer?.ToLower() switch
            {
                "zebra technologies" => new Zebra(this),
                "panasonic" => new Panasonic(this),
                "honeywell" => new Honeywell(this),
                "handheld" => new Handheld(this),
                "newland" => new Newland(this),
                "datalogic" => new Datalogic(this),
                _ => _scanner
            };
        }

        // On API 33 and above, the runtime notification permission is requested with request code
        // 0 if it is missing; the answer is not handled here. The channel uses maximum importance
        // and public lockscreen visibility, and registering an id that already exists does not
        // create a second channel.
        private void CreateNotificationChannel()
        {
            // request permissions
            if (OperatingSystem.IsAndroidVersionAtLeast(33))
            {
                if (CheckSelfPermission(Android.Manifest.Permission.PostNotifications) != Permission.Granted)
                {
                    //request permission
                    RequestPermissions(new string[] { Android.Manifest.Permission.PostNotifications }, 0);
                }
            }

            // Notification Channels are only available on Android 8 and above (SDK 26 and above)
            if (!OperatingSystem.IsAndroidVersionAtLeast(26))
            {
                return;
            }

            var name = "Cyritia";
            var description = "Cyritia Driver 2";
            var channelId = Constants.CHANNEL_ID;

            // create the notification channel
            var channel = new NotificationChannel(channelId, name, NotificationImportance.Max);
            channel.Description = description;
            channel.LockscreenVisibility = NotificationVisibility.Public;
            
            // register the notification channel with the system
            var notificationManager = (NotificationManager)GetSystemService(NotificationService);
            notificationManager?.CreateNotificationChannel(channel);
        }

        // Same permission and API checks as CreateNotificationChannel, but this channel has
        // importance None and shows no app badge.
        private void CreateNoBadgeNotificationChannel()
        {
            // request permissions
            if (OperatingSystem.IsAndroidVersionAtLeast(33))
            {
                if (CheckSelfPermission(Android.Manifest.Permission.PostNotifications) != Permission.Granted)
                {
                    //request permission
                    RequestPermissions(new string[] { Android.Manifest.Permission.PostNotifications }, 0);
                }
            }

            // Notification Channels are only available on Android 8 and above (SDK 26 and above)
            if (!OperatingSystem.IsAndroidVersionAtLeast(26))
            {
                return;
            }

            var name = "CyritiaNoBadge";
            var description = "Cyritia Driver 2";
            var channelId = Constants.NON_BADGE_CHANNEL_ID;

            // create the notification channel
            var channel = new NotificationChannel(channelId, name, NotificationImportance.None);
            channel.Description = description;
            channel.LockscreenVisibility = NotificationVisibility.Public;
            channel.SetShowBadge(false);

            // register the notification channel with the system
            var notificationManager = (NotificationManager)GetSystemService(NotificationService);
            notificationManager?.CreateNotificationChannel(channel);
        }

        protected override void OnStart()
        {
            base.OnStart();
            // This action string equals Constants.ACTION_START_SERVICE.
            _startServiceIntent = new Intent(this, typeof(BackgroundService));
            _startServiceIntent.SetAction("Action.START_SERVICE");



            // start external scanners if are we are on a device with one
            _scanner?.Start();

            // intercept any navigation event that explicitly leaves itemdetailview (detail image popup escape, trackshipmentview escape)
            Shell.Current.Navigated += ((sender, args) =>
            {
                // Any page other than ItemDetailPage clears the map list, so touches no longer
                // test maps that have left the screen.
                if (Shell.Current.CurrentPage is not ItemDetailPage)
                {
                    _mapViews = new List<Android.Gms.Maps.MapView>();
                }
            });
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent intent)
        {
            // NativeMedia handles its own request codes first. The base class still sees every
            // result afterwards.
            if (NativeMedia.Platform.CheckCanProcessResult(requestCode, resultCode, intent))
            {
                NativeMedia.Platform.OnActivityResult(requestCode, resultCode, intent);
            }

            base.OnActivityResult(requestCode, resultCode, intent);
        }

        protected override void OnResume()
        {
            base.OnResume();

            // handles going to the background
            try
            {
                // Stops the service that OnPause started when the app went to the background.
                // Failures are ignored.
                StopService(_startServiceIntent);
            }
            catch { }

            // restart external scanner if are we are on a device with one
            _scanner?.Start();
        }

        protected override void OnPause()
        {
            try
            {
                // handles going to the background
                if (SessionManager.LoggedIn)
                    StartService(_startServiceIntent);
            }
            catch { }

            // stop external scanner if we are on a device with one
            _scanner?.Stop();

            base.OnPause();
        }

        protected override void OnDestroy()
        {
            StopService(_startServiceIntent);

            // stop external scanner if we are on a device with one
            _scanner?.Stop();

            base.OnDestroy();
        }

        protected async override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);

            // A "Title" extra marks a notification intent. Anything else is only accepted as a
            // link when its host is the app's domain or a subdomain of it, which the EndsWith
            // check on the dot-prefixed name allows.
            if (intent?.GetStringExtra("Title") != null)
            {
                await OnNotificationIntent(intent);
            }
            else if (intent?.Data?.Host is string host && (host == "cyritia.com" || host.EndsWith(".cyritia.com")))
            {
                var data = intent.Data.ToString();

                // if we're on the appsettingspage, send the data to the appsettingsviewmodel
                var viewModel = Shell.Current.Navigation.ModalStack.LastOrDefault();
                // When the app settings page is the top modal, the link is delivered as if it were
                // a scanned code. Otherwise it goes out as an open-URL request.
                if (viewModel is AppSettingsPage)
                {
                    WeakReferenceMessenger.Default.Send(new ScanResultMessage(data));
                }
                else
                {
                    //send the data to the shellviewmodel
                    WeakReferenceMessenger.Default.Send(new OpenUrlMessage(data));
                }
            }
        }

        // Missing extras fall back to an Id of 0, Category 0 and Type BackendError. The intent
        // action chooses one of three paths: resend the notification, dismiss its repeats, or
        // handle a tap.
        private async Task OnNotificationIntent(Intent intent)
        {
            var title = intent.GetStringExtra("Title");
            var message = intent.GetStringExtra("Message");
            var notificationId = intent.GetIntExtra("Id", 0);
            var category = (NotificationCategory)intent.GetIntExtra("Category", 0);
            var type = (NotificationType)intent.GetIntExtra("Type", (int)NotificationType.BackendError) ;
            var shipmentIdKey = intent.GetStringExtra("Shipment_Key");

            var notificationManager = DependencyService.Get<INotificationManager>();
            if (intent.Action == Constants.ACTION_SEND_NOTIFICATION)
            {
                // Re-sends the notification with its id and shipment key as the payload.
                notificationManager.SendNotification(title, message, category, type, new object[] { notificationId, shipmentIdKey,  }, true);
            }
            else if (intent.Action == Constants.ACTION_DISMISS_NOTIFICATION)
            {
                WeakReferenceMessenger.Default.Send(new CancelRepeatNotificationMessage(notificationId));
            }
            else
            {
                // Tap path: the notification is reported as received and its repeat is cancelled
                // before acting on its category.
                notificationManager.ReceiveNotification(title, message);

                WeakReferenceMessenger.Default.Send(new CancelRepeatNotificationMessage(notificationId));

                switch (category)
                {
                    case NotificationCategory.Nothing:
                        break;

                    case NotificationCategory.Chat:
                        await Shell.Current.GoToAsync("//tab/chat");
                        break;

                    case NotificationCategory.Shipment:

                        // A confirm action only acts for NewItems or Revoked. For any other type
                        // it does nothing.
                        if (intent.Action == Constants.ACTION_CONFIRM)
                        {
                            if (type == NotificationType.NewItems)
                            {
                                WeakReferenceMessenger.Default.Send(new ConfirmNewItemMessage(shipmentIdKey));
                            }
                            else if (type == NotificationType.Revoked)
                            {
                                WeakReferenceMessenger.Default.Send(new ConfirmRevokedItemMessage(shipmentIdKey));
                            }
                        }
                        else if (intent.Action == Constants.ACTION_CONFIRM_ALL)
                        {
                            if (type == NotificationType.NewItems)
                            {
                                WeakReferenceMessenger.Default.Send(new ConfirmAllNewItemsMessage(true));
                            }
                            else if (type == NotificationType.Revoked)
                            {
                                WeakReferenceMessenger.Default.Send(new ConfirmAllRevokedItemsMessage(true));
                            }
                        }
                        else if (!string.IsNullOrEmpty(shipmentIdKey))
                        {
                            // navigate to itembucket first
                            await Shell.Current.GoToAsync("//tab/items");
                            // The loop body runs at least once, so there is at least a 100 ms
                            // wait. It then polls every 100 ms until the items list stops loading,
                            // before opening the shipment detail on top of it.
                            do
                            {
                                await Task.Delay(100);
                            } while (ItemsViewModel.StaticItemsViewModel.IsBusy);

                            // go to the appropriate shipment
                            await Shell.Current.GoToAsync($"{nameof(ItemDetailPage)}?{nameof(ItemDetailViewModel.ItemId)}=" +
                                  $"{shipmentIdKey}&" +
                                  $"{nameof(ItemDetailViewModel.SwitchEnabled)}=" +
                                  $"{false}");
                        }
                        break;
                }
            }
        }

        // For down, move and up events, each known map's rectangle is built from its screen
        // position and size. For example, a map at (0, 300) of size 1080×600 contains a touch at
        // (200, 500). The map's parent is then told not to intercept, so gestures such as panning
        // reach the map. The event is always passed on to the base class.
        public override bool DispatchTouchEvent(MotionEvent e)
        {
            // Make sure that if we intercept trackmap gesture with parents, e.g popups, that we do not close popup until
            // touch is fully active, this enables actions like pan in maps.
            var action = e.Action;
            if (action == MotionEventActions.Down || action == MotionEventActions.Move || action == MotionEventActions.Up)
            {
                // for each map, check if the touch event falls within that maps view
                foreach (var mapView in _mapViews)
                {
                    var mapPosition = new int[2];
                    mapView.GetLocationOnScreen(mapPosition);
                    var mapRect = new Microsoft.Maui.Graphics.Rect(mapPosition[0], mapPosition[1], mapView.Width, mapView.Height);

                    if (mapRect.Contains(e.GetX(), e.GetY()))
                    {
                        // the touch event falls in the map view. if the map has a parent, disallow it from intercepting the
                        // touch event
                        mapView.Parent?.RequestDisallowInterceptTouchEvent(true);
                    }
                }
            }

            return base.DispatchTouchEvent(e);
        }

        //respond to toolbar back button
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Handles the toolbar Home button. On the login page, the task is moved to the
            // background. With a side menu open, the menus are closed. In both cases the base
            // handler is skipped.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                // send backbuttonpressed message without allowing default behaviour
                var modalStack = Shell.Current.Navigation.ModalStack.LastOrDefault();
                if (modalStack is LoginPage)
                {
                    MoveTaskToBack(true);
                    return false;
                }

                // if the side panel is open and we are not on the LoginPage
                if (App.HasOpenMenu)
                {
                    WeakReferenceMessenger.Default.Send(new CloseMenusMessage(true));
                    return false;
                }
            }
            return base.OnOptionsItemSelected(item);
        }

        //respond to hardware back & GestureTheme back button
        public override void OnBackPressed()
        {
            // send backbuttonpressed message without allowing default behaviour
            var modalStack = Shell.Current.Navigation.ModalStack.LastOrDefault();
            // Back on the login page sends the app to the background instead of leaving login.
            // With a side menu open, back only closes the menus.
            if (modalStack is LoginPage)
            {
                MoveTaskToBack(true);
                return;
            }

            // if the side panel is open and we are not on the LoginPage
            if (App.HasOpenMenu)
            {
                WeakReferenceMessenger.Default.Send(new CloseMenusMessage(true));
                return;
            }
            // otherwise allow the default behaviour
            base.OnBackPressed();
        }

        // Action strings are compared against intent.Action in OnNotificationIntent, and the
        // channel ids name the two channels created in OnCreate.
        public static class Constants
        {
            //Delay between log messages in ms
            public const int DELAY_BETWEEN_LOG_MESSAGES = 5000;
            
            //The notification id used to update the notification on each new event
            public const int SERVICE_RUNNING_NOTIFICATION_ID = 10000;

            //Used to check if the service has been stared or not
            public const string SERVICE_STARTED_KEY = "has_service_been_started";
            
            // Key for the EXTRA_MESSAGE value in an Intent
            public const string BROADCAST_MESSAGE_KEY = "broadcast_message";
            
            //Action for the Intent broadcasting
            public const string NOTIFICATION_BROADCAST_ACTION = "Notification.Action";
            public const string ACTION_START_SERVICE = "Action.START_SERVICE";
            public const string ACTION_STOP_SERVICE = "Action.STOP_SERVICE";
            public const string ACTION_UPDATE_SERVICE = "Action.UPDATE_SERVICE";
            public const string ACTION_RESTART_TIMER = "Action.RESTART_TIMER";
            public const string ACTION_MAIN_ACTIVITY = "Action.MAIN_ACTIVITY";
            public const string ACTION_CONFIRM = "Action.CONFIRM";
            public const string ACTION_CONFIRM_ALL = "Action.CONFIRM_ALL";
            public const string ACTION_SEND_NOTIFICATION = "Action.SEND_NOTIFICATION";
            public const string ACTION_DISMISS_NOTIFICATION = "Action.DISMISS_NOTIFICATION";

            // Notification Channel Constant
            public const string CHANNEL_ID = "NOTIFICATION_CHANNEL";
            public const string NON_BADGE_CHANNEL_ID = "NOTIFICATION_NON_BADGE_CHANNEL";
        }
    }
}
