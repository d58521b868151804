/*
 * Messenger message whose only payload is a string, exposed through the inherited Value property.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Cyritia.Main.Mobile.Driver.Messages
{
    public sealed class PODNameChangedMessage : ValueChangedMessage<string>
    {
        public PODNameChangedMessage(string value)
            : base(value)
        {
        }
    }
}
