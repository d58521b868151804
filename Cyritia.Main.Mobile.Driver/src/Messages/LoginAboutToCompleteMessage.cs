/*
 * Messenger signal whose only payload is a bool, exposed through the inherited Value property.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Cyritia.Main.Mobile.Driver.Messages
{
    public sealed class LoginAboutToCompleteMessage : ValueChangedMessage<bool>
    {
        public LoginAboutToCompleteMessage(bool value)
            : base(value)
        {
        }
    }
}
