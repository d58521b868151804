/*
 * Messenger signal whose only payload is a bool, exposed through inherited Value.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Cyritia.Main.Mobile.Driver.Messages
{
    public sealed class LoginFailedMessage : ValueChangedMessage<bool>
    {
        public LoginFailedMessage(bool value)
            : base(value)
        {
        }
    }
}
