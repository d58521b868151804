/*
 * Foreground service that keeps the app running while MainActivity is paused, and it acts only on
 * intents that carry a start or stop action. A start intent posts a persistent notification and
 * calls StartForeground once, which _isStarted tracks. A stop intent removes that notification and
 * ends the service; MainActivity sends one on resume, and the notification's stop button sends
 * another. Tapping the notification body reopens MainActivity.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using AndroidX.Core.App;
using Cyritia.Main.Mobile.Driver.CoreFunctionality;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.Managers;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Cyritia.Main.Mobile.Driver.Droid
{
    [Service(Name = "com.cyritia.main.mobile.driver.BackgroundService", Exported = false, ForegroundServiceType = Android.Content.PM.ForegroundService.TypeDataSync)]
    public class BackgroundService : Service
    {
        /// <summary>
        /// True from a handled start until a stop, so repeated start intents do not call
        /// StartForeground again.
        /// </summary>
        private bool _isStarted;

        private PendingIntentFlags IntentFlags
        {
            get
            {
                // The Immutable flag needs API 23 or later.
                if ((int)Build.VERSION.SdkInt < 23)
                {
                    return PendingIntentFlags.UpdateCurrent;
                }
                else
                {
                    return PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable;
                }
            }
        }

        public override void OnCreate()
        {
            base.OnCreate();
            _isStarted = false;
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            // These literal action strings must match MainActivity.Constants.ACTION_START_SERVICE
            // and ACTION_STOP_SERVICE.
            if (intent?.Action?.Equals("Action.START_SERVICE") == true)
            {
                if (!_isStarted) // Service is not already running
                {
                    RegisterForegroundService();
                    _isStarted = true;
                }
            }
            else if (intent?.Action?.Equals("Action.STOP_SERVICE") == true)
            {
                StopForeground(StopForegroundFlags.Remove);
                StopSelf();
                _isStarted = false;
            }
            
            // Sticky asks the system to restart the service after it is killed. That restart
            // normally brings a null intent, which matches neither branch, so the service does not
            // go back to the foreground on its own.
            return StartCommandResult.Sticky;
        }

        private void RegisterForegroundService()
        {
            // Uses the channel that MainActivity creates. On API 26 and later, that channel must
            // exist before the notification can be shown.
            var notification = new NotificationCompat.Builder(this, MainActivity.Constants.CHANNEL_ID)
                .SetContentTitle("Cyritia Driver")
                .SetSmallIcon(Resource.Drawable.splash_logo)
                .SetContentIntent(BuildIntentToShowMainActivity())
                .SetOngoing(true)
                .AddAction(NotificationCompat.Action.Builder.FromAndroidAction(BuildStopServiceAction()).Build())
                .Build();

            // Enlist this instance of the service as a foreground service
            StartForeground(MainActivity.Constants.SERVICE_RUNNING_NOTIFICATION_ID, notification);
        }

        

        /// <summary>
        /// Tapping the notification body opens MainActivity. An existing SingleTop instance gets
        /// the intent in OnNewIntent, where its extras route it to the notification branch.
        /// </summary>
        PendingIntent BuildIntentToShowMainActivity()
        {
            var notificationIntent = new Intent(this, typeof(MainActivity));
            notificationIntent.SetAction("Action.MAIN_ACTIVITY");
            notificationIntent.SetFlags(ActivityFlags.SingleTop | ActivityFlags.ClearTask);
            notificationIntent.PutExtra("has_service_been_started", true);
            var pendingIntent = PendingIntent.GetActivity(this, 0, notificationIntent, IntentFlags);
            return pendingIntent;
        }

        /// <summary>
        /// Builds the stop button. It sends a stop intent back to this service, which
        /// OnStartCommand handles.
        /// </summary>
        Notification.Action BuildStopServiceAction()
        {
            var stopServiceIntent = new Intent(this, GetType());
            stopServiceIntent.SetAction("Action.STOP_SERVICE");

            var stopServicePendingIntent = PendingIntent.GetService(this, 0, stopServiceIntent, IntentFlags);
            var builder = new Notification.Action.Builder(Android.Resource.Drawable.IcDelete, GlobalData.GetLocalized("App_Stop_Background_Service"), stopServicePendingIntent);

            return builder.Build();
        }

        /// <summary>
        /// Returning null means the service can only be started, not bound.
        /// </summary>
        public override IBinder OnBind(Intent intent)
        {
            return null;
        }
    }
}
