/*
 * Messenger message whose only payload is a string, exposed through the inherited Value property.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Cyritia.Main.Mobile.Driver.Messages
{
    public sealed class LoadCarrierResultMessage : ValueChangedMessage<string>
    {
        public LoadCarrierResultMessage(string value)
            : base(value)
        {
        }
    }
}
