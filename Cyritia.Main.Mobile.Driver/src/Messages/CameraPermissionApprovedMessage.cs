/*
 * Messenger signal whose only payload is a bool, exposed through the inherited Value property to
 * receivers.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Cyritia.Main.Mobile.Driver.Messages
{
    public sealed class CameraPermissionApprovedMessage : ValueChangedMessage<bool>
    {
        public CameraPermissionApprovedMessage(bool value)
            : base(value)
        {
        }
    }
}
