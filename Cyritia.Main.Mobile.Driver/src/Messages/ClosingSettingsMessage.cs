/*
 * Messenger signal whose only payload is a bool, exposed through the inherited Value property.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Cyritia.Main.Mobile.Driver.Messages
{
    public sealed class ClosingSettingsMessage : ValueChangedMessage<bool>
    {
        public ClosingSettingsMessage(bool value)
            : base(value)
        {
        }
    }
}
