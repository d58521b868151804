/*
 * Posts, cancels and relays local notifications for the shared notification interface, and is
 * registered with the Xamarin.Forms dependency service. SendNotification puts the title, message
 * and category into an intent for MainActivity, wraps it in a pending intent and posts an ongoing
 * notification on the shared channel. When the notification is tapped, MainActivity.OnNewIntent
 * reads those extras back and calls ReceiveNotification, which raises NotificationReceived. The
 * pending-intent counter is the only state kept between calls.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using AndroidX.Core.App;
using Cyritia.Main.Mobile.Driver.CoreFunctionality;
using Cyritia.Main.Mobile.Driver.Droid;
using Cyritia.Main.Mobile.Driver.Services;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Essentials;

[assembly: Dependency(typeof(AndroidNotificationManager))]
namespace Cyritia.Main.Mobile.Driver.Droid
{
    public class AndroidNotificationManager : INotificationManager
    {
        /// <summary>
        /// Request code for the next pending intent. It goes up by one for each notification, so
        /// each one gets its own pending intent and UpdateCurrent cannot overwrite an earlier
        /// notification's extras.
        /// </summary>
        int _pendingIntentId = 0;

        public event EventHandler NotificationReceived;

        NotificationManager Manager => (NotificationManager)Android.App.Application.Context.GetSystemService(Context.NotificationService);

        public void SendNotification(string title, string message, NotificationCategory category, NotificationType type, object[] extraArgs, bool pageFocus = true, int resendInterval = 0)
        {
            // Stays 0 unless extraArgs[0] is an int. Notifications sent without an id therefore
            // share id 0, and each one replaces the last, because Notify with an existing id
            // updates that notification.
            int notificationId = 0;

            if (extraArgs != null && extraArgs.Length > 0 && extraArgs[0] is int)
                notificationId = (int)extraArgs[0];
                
            // When pageFocus is false, the notification is posted only while the app is not in the
            // foreground. When it is true, the notification is posted either way.
            if (!pageFocus && !this.IsApplicationInTheBackground())
                return;
            
            var intent = new Intent(Android.App.Application.Context, typeof(MainActivity));
            // These extra keys are the ones MainActivity.OnNewIntent reads, so the two must be
            // renamed together.
            intent.PutExtra("Title", title);
            intent.PutExtra("Message", message);
            intent.PutExtra("Action", (int)category);

            // For this category, extraArgs must hold the shipment key at index 1. MainActivity
            // uses it to open the item detail page.
            if (category == NotificationCategory.DeliveryShipmentDetail)
                intent.PutExtra("Shipment_Key", extraArgs[1]?.ToString());

            // The Immutable flag exists only from API 23, so older versions get UpdateCurrent
            // alone.
            PendingIntentFlags flag = (int)Build.VERSION.SdkInt >= 23 ? PendingIntentFlags.Immutable | PendingIntentFlags.UpdateCurrent : PendingIntentFlags.UpdateCurrent;
            var pendingIntent = PendingIntent.GetActivity(Android.App.Application.Context, _pendingIntentId++, intent, flag);

            var notification = new Notification.Builder(Android.App.Application.Context, MainActivity.Constants.CHANNEL_ID)
                .SetContentTitle(title)
                .SetContentText(message)
                .SetContentIntent(pendingIntent)
                .SetOngoing(true)
                .SetAutoCancel(false)
                .SetSmallIcon(2131165344)
                .SetColorized(true)
                .SetColor(Cyritia.Main.Mobile.Driver.CoreFunctionality.GlobalData.CyritiaColors.Green.ToAndroid()).Build();

            // The same id is what CancelNotification takes to remove this notification.
            Manager.Notify(notificationId, notification);
        }

        public void ReceiveNotification(string title, string message)
        {
            var args = new NotificationEventArgs
            {
                Title = title,
                Message = message,
            };
            
            // The sender is passed as null, so handlers get the text only through the event args.
            NotificationReceived?.Invoke(null, args);
        }

        public void CancelPendingNotifications()
        {
            Manager.CancelAll();
        }
        
        public void CancelNotification(int id)
        {
            Manager.Cancel(id);
        }

        /// <summary>
        /// Behaves the same as CancelPendingNotifications: it cancels every notification this app
        /// has posted.
        /// </summary>
        public void RemoveAllDelivered()
        {
            this.CancelPendingNotifications();
        }
        
        /// <summary>
        /// GetMyMemoryState fills in the importance of this process. Any importance other than
        /// Foreground, for example Visible or Service, counts as background.
        /// </summary>
        private bool IsApplicationInTheBackground()
        {
            var myProcess = new ActivityManager.RunningAppProcessInfo();
            ActivityManager.GetMyMemoryState(myProcess);

            return myProcess.Importance != Importance.Foreground;
        }
    }
}
