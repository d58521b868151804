/*
 * Messenger message whose only payload is a string, exposed through inherited Value.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Cyritia.Main.Mobile.Driver.Messages
{
    public sealed class OpenUrlMessage : ValueChangedMessage<string>
    {
        public OpenUrlMessage(string value)
            : base(value)
        {
        }
    }
}
