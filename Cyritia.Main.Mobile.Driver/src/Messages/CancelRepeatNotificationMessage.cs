/*
 * Messenger message whose only payload is an int, exposed through the inherited Value property.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Cyritia.Main.Mobile.Driver.Messages
{
    public sealed class CancelRepeatNotificationMessage : ValueChangedMessage<int>
    {
        public CancelRepeatNotificationMessage(int value)
            : base(value)
        {
        }
    }
}
