/*
 * Android broadcast receiver that turns an "Action.SEND_NOTIFICATION" intent into a silent
 * notification. It reads the title, message, id, category, type and shipment key from the intent
 * extras and passes them to the INotificationManager it gets from DependencyService. Any other
 * action, or a null intent, is ignored.
 */
using System;
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Microsoft.Maui.Controls;
using Cyritia.Main.Mobile.Driver.Services;
using Resx = Cyritia.Main.Mobile.Driver.CoreFunctionality.Util;

namespace Cyritia.Main.Mobile.Driver
{
    [BroadcastReceiver]
    public class AlarmReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            if (intent?.Action == "Action.SEND_NOTIFICATION")
            {
                var title = intent.GetStringExtra("title");
                var message = intent.GetStringExtra("message");
                // Missing extras fall back to id 0, category 0 and type Info, and missing strings
                // come back null.
                var id = intent.GetIntExtra("Id", 0);
                var category = (NotificationCategory)intent.GetIntExtra("category", 0);
                var type = (NotificationType)intent.GetIntExtra("type", (int)NotificationType.Info);
                var referenceKey = intent.GetStringExtra("Shipment_Key");

                var notificationManager = DependencyService.Get<INotificationManager>();
                notificationManager.SendNotification(title, message, category: category, type: type, new object[] { id, referenceKey }, silent: true);
            }
        }
    }
}
