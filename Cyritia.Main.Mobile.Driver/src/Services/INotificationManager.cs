using System;

namespace Cyritia.Main.Mobile.Driver.Services
{
    /// <summary>
    /// What a notification is about; the platform opens the matching page when it is tapped.
    /// </summary>
    public enum NotificationCategory
    {
        Nothing,
        Chat,
        Shipment,
        Logout
    }

    public enum NotificationType
    {
        New,
        NewItems,
        Assigned,
        Changed,
        Revoked,
        Info,
        BackendError
    }

    public class NotificationEventArgs : EventArgs
    {
        public string Title { get; set; }
        public string Message { get; set; }
    }

    /// <summary>
    /// Local notifications, implemented per platform. The first value of eventIdentifier is the
    /// notification id (an int), the second the shipment key, when there is one.
    /// </summary>
    public interface INotificationManager
    {
        /// <summary>
        /// Raised with NotificationEventArgs when the user opens a notification.
        /// </summary>
        event EventHandler NotificationReceived;

        /// <summary>
        /// With sendNotification false nothing is shown while the app is in the foreground. A
        /// positive resendIntervalInMinutes repeats it until it is cancelled.
        /// </summary>
        void SendNotification(string title, string message, NotificationCategory notificationCategory, NotificationType notificationType = NotificationType.Info, object[] eventIdentifier = null, bool sendNotification = true, int resendIntervalInMinutes = 0);

        void ReceiveNotification(string title, string message);

        void CancelNotification(int id);

        void CancelPendingNotifications();
    }
}
