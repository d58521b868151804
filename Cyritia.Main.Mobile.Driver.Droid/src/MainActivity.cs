/*
 * Hosts the Xamarin.Forms app on Android and ties its lifecycle to the background service,
 * hardware scanners and notifications. OnCreate initializes Essentials, Forms, maps and ZXing,
 * loads App, picks a vendor scanner and creates the notification channel. OnStart builds the
 * service intent; OnResume stops the service and OnPause starts it for logged-in users, and the
 * scanner starts and stops along with those calls. Notification taps and https links under
 * /configuration on cyritia.com arrive in OnNewIntent, which either switches Shell tabs or
 * forwards the URL.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.OS;
using Android.Widget;
using Android.Views;
using Cyritia.Main.Mobile.Driver.CoreFunctionality;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.Managers;
using Cyritia.Main.Mobile.Driver.Droid.Services;
using Cyritia.Main.Mobile.Driver.Services;
using Cyritia.Main.Mobile.Driver.Views;
using Xamarin.Forms;
using Xamarin.Essentials;
using ZXing.Net.Mobile.Android;
using Permission = Android.Content.PM.Permission;
using Cyritia.Main.Mobile.Driver.Droid.Scanning;
using Application = Android.App.Application;

namespace Cyritia.Main.Mobile.Driver.Droid
{
    [Activity(Label = "Cyritia.Main.Mobile.Driver"
        , Icon = "@mipmap/icon"
        , Theme = "@style/MainTheme"
        , Exported = true
        , LaunchMode = LaunchMode.SingleTop
        , ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize
        , ScreenOrientation = ScreenOrientation.Portrait)]
            [IntentFilter(new[] { Intent.ActionView }
            ,DataHost = "cyritia.com"
            ,DataScheme = "https"
            ,DataPathPrefix = "/configuration"
            ,AutoVerify = true
            ,Categories = new[] { Intent.CategoryBrowsable, Intent.CategoryDefault })]
    //Where Data Host must correspond to the server you are using
    public class MainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        // Values shared with BackgroundService and the notification code. The action strings here
        // repeat the literals used there, so both must change together.
        public static class Constants
        {
            public const int DELAY_BETWEEN_LOG_MESSAGES = 5000; // 5s
            /// <summary>
            /// The id BackgroundService passes to StartForeground for its persistent notification.
            /// </summary>
            public const int SERVICE_RUNNING_NOTIFICATION_ID = 10000;
            public const string SERVICE_STARTED_KEY = "has_service_been_started";

            public const string BROADCAST_MESSAGE_KEY = "broadcast_message";
            public const string NOTIFICATION_BROADCAST_ACTION = "Notification.Action";

            public const string ACTION_START_SERVICE = "Action.START_SERVICE";
            public const string ACTION_STOP_SERVICE = "Action.STOP_SERVICE";
            public const string ACTION_RESTART_TIMER = "Action.RESTART_TIMER";
            public const string ACTION_MAIN_ACTIVITY = "Action.MAIN_ACTIVITY";
            
            /// <summary>
            /// Channel id used by both AndroidNotificationManager and BackgroundService.
            /// CreateNotificationChannel registers it.
            /// </summary>
            public const string CHANNEL_ID = "NOTIFICATION_CHANNEL";
        }

        // Built in OnStart and used by OnResume, OnPause and OnDestroy to stop or start
        // BackgroundService.
        Intent startServiceIntent;
        // Stays null on devices from other manufacturers, so every scanner?.Start and Stop call
        // does nothing there.
        private IExternalScanner scanner;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // The layout resources must be set before base.OnCreate, which uses them.
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            // The platform init calls below must run before LoadApplication creates App, because
            // App's pages depend on them.
            base.OnCreate(savedInstanceState);

            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            Forms.Init(this, savedInstanceState);
            Xamarin.FormsMaps.Init(this, savedInstanceState);

            ZXing.Mobile.MobileBarcodeScanner.Initialize(Application);
            global::ZXing.Net.Mobile.Forms.Android.Platform.Init();

            var page = new App();
            LoadApplication(page);
            
            AddExternalScanners();

            (Window?.DecorView.ViewTreeObserver)?.AddOnGlobalLayoutListener(new KeyboardService());

            // Registers the shared interfaces with DependencyService; the assembly Dependency
            // attribute maps INotificationManager to AndroidNotificationManager.
            DependencyService.Register<INotificationManager>();
            DependencyService.Register<IExternalStoragePath>();

            // Creating a channel that already exists is harmless, so this is safe to run on every
            // OnCreate.
            CreateNotificationChannel();

            // Switches to the night or day style whenever App sends AppThemeChanged.
            MessagingCenter.Subscribe<App, Xamarin.Forms.OSAppTheme>(this, "AppThemeChanged", (sender, theme) => this.SetTheme(theme == Xamarin.Forms.OSAppTheme.Dark ? Resource.Style.MainTheme_Night : Resource.Style.MainTheme));
        }

        // Returns resources from a context built on a configuration reset by SetToDefaults, rather
        // than on the activity's own configuration. A new context is created on every access.
        public override Android.Content.Res.Resources Resources
        {
            get
            {
                Android.Content.Res.Configuration configuration = new Android.Content.Res.Configuration();
                configuration.SetToDefaults();

                var resources = CreateConfigurationContext(configuration)?.Resources;
                return resources;
            }
        }

        private void AddExternalScanners()
        {
            // The manufacturer is lowercased and matched exactly. For example, "Zebra
            // Technologies" matches, but "Zebra" alone gives no scanner.
            switch (DeviceInfo.Manufacturer?.ToLower())
            {
                case "zebra technologies":
                    scanner = new Scanning.Zebra(this);
                    break;
                case "panasonic":
                    scanner = new Scanning.Panasonic(this);
                    break;
                case "honeywell":
                    scanner = new Scanning.Honeywell(this);
                    break;
            }
        }

        void CreateNotificationChannel()
        {
            // Notification channels exist only from API 26, and older versions post without one.
            if ((int)Build.VERSION.SdkInt < 26)
                return;

            string name = "Cyritia";
            string description = "Cyritia Driver 2";
            // High importance lets notifications on this channel appear as heads-up alerts, and
            // Public visibility shows their full content on the lock screen.
            var channel = new NotificationChannel(Constants.CHANNEL_ID, name, NotificationImportance.High)
            {
                Description = description,
                LockscreenVisibility = NotificationVisibility.Public
            };

            var manager = (Android.App.NotificationManager)GetSystemService(Context.NotificationService);
            manager?.CreateNotificationChannel(channel);
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // Forwards the permission results to Essentials and ZXing, because each tracks its own
            // pending requests.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            global::ZXing.Net.Mobile.Android.PermissionsHandler.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        protected override void OnStart()
        {
            base.OnStart();

            // From API 33, posting notifications needs this runtime permission, so it is requested
            // each start until granted.
            if ((int)Build.VERSION.SdkInt >= 33 && CheckSelfPermission(Android.Manifest.Permission.PostNotifications) != Permission.Granted)
            {
                RequestPermissions(new string[] { Android.Manifest.Permission.PostNotifications }, 0);
            }
            
            // Matches BackgroundService's start action, so one intent serves both StartService and
            // StopService.
            startServiceIntent = new Intent(this, typeof(BackgroundService));
            startServiceIntent.SetAction("Action.START_SERVICE");
            
            this.scanner?.Start();
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent intent)
        {
            base.OnActivityResult(requestCode, resultCode, intent);
        }


        protected override void OnResume()
        {
            base.OnResume();

            try
            {
                // OnResume follows OnStart, so the intent exists by now. The service is stopped
                // because the activity is visible again. Any exception is ignored.
                StopService(startServiceIntent);
            }
            catch { }

            // re-start on resume
            this.scanner?.Start();
        }

        protected override void OnPause()
        {
            try
            {
                // The service runs in the background only for a logged-in session. Otherwise the
                // app stays unattended when paused.
                if (SessionManager.LoggedIn)
                {
                    StartService(startServiceIntent);
                }
            }
            catch { }

            // stop scanning on pause, as other applications will want ot use the resources
            this.scanner?.Stop();
            base.OnPause();
        }

        protected override void OnDestroy()
        {
            // Stops the service and releases the scanner when the activity goes away.
            StopService(startServiceIntent);
            this.scanner?.Stop();

            base.OnDestroy();
        }

        // With SingleTop launch mode, notification taps and links reach the running activity here
        // instead of creating a new one.
        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);

            // When the Intent has extras and is not a view link, there is one from the Advanced options of the notification
            if (intent?.Extras != null && intent.Action != Intent.ActionView)
            {
                var title = intent.GetStringExtra("Title");
                var message = intent.GetStringExtra("Message");
                // If the Action extra is missing, the value falls back to None and hits the
                // default case. For example, the service notification carries only
                // has_service_been_started, so ReceiveNotification gets null text and then the
                // method returns.
                var actionType = intent.GetIntExtra("Action", (int)NotificationCategory.None);

                DependencyService.Get<INotificationManager>().ReceiveNotification(title, message);

                switch ((NotificationCategory)actionType)
                {
                    default:
                        return;
                    case NotificationCategory.DeliveryShipments:
                        // The delivery list is the tab with TabIndex 2 in the first Shell item. If
                        // that tab is missing, nothing happens.
                        var deliveryTab = Shell.Current.Items[0].Items.FirstOrDefault(x => x.TabIndex == 2);
                        if (deliveryTab == null)
                            return;

                        Shell.Current.CurrentItem = deliveryTab;
                        break;
                    case NotificationCategory.DeliveryShipmentDetail:
                        var shipKey = intent.GetStringExtra("Shipment_Key");
                        // The detail tab has TabIndex 1. After switching to it, Shell navigates to
                        // ItemDetailPage with the shipment key as ItemId.
                        var deliveryDetailTab = Shell.Current.Items[0].Items.FirstOrDefault(x => x.TabIndex == 1);
                        if (deliveryDetailTab == null)
                            return;

                        Shell.Current.CurrentItem = deliveryDetailTab;
                        Shell.Current.GoToAsync($"ItemDetailPage?ItemId={shipKey}");
                        break;
                }
            }
            else
            {
                // View intents and intents without extras are treated as links, and only hosts that match
                // cyritia.com exactly or end in .cyritia.com are passed on, so a similar name such
                // as notcyritia.com is rejected.
                var host = intent?.Data?.Host;
                if (host != null && (string.Equals(host, "cyritia.com", StringComparison.Ordinal) || host.EndsWith(".cyritia.com", StringComparison.Ordinal)))
                {
                    string url = intent.Data.ToString();
                    // Subscribers to OpenUrl receive the full link as a string.
                    MessagingCenter.Send<object, string>(this, "OpenUrl", url);
                }
            }
        }
        
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                // For the toolbar Up button, a LoginPage on top of the modal stack sends the task
                // to the background instead of navigating.
                case Android.Resource.Id.Home:
                {
                    // make sure the back button doesn't send the app to the home screen
                    if (Shell.Current.Navigation.ModalStack.LastOrDefault() is LoginPage)
                    {
                        this.MoveTaskToBack(true);
                        return false;
                    }
                }
                    break;
            }
            
            return base.OnOptionsItemSelected(item);  
        }

        public override void OnBackPressed()
        {
            // make sure the back button doesn't send the app to the home screen
            if (Shell.Current.Navigation.ModalStack.LastOrDefault() is LoginPage)
            {
                this.MoveTaskToBack(true);
            }
            else
            {
                base.OnBackPressed();
            }
        }

        // Picks the night style for Dark and the normal style for every other theme, the same as
        // the subscription in OnCreate.
        private void OnAppThemeChanged(App sender, OSAppTheme theme)
        {
            this.SetTheme(theme == OSAppTheme.Dark ? Resource.Style.MainTheme_Night : Resource.Style.MainTheme);
        }
    }
}
