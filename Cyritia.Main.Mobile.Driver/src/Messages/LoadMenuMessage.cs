/*
 * Messenger signal whose only payload is a bool, exposed through inherited Value.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Cyritia.Main.Mobile.Driver.Messages
{
    public sealed class LoadMenuMessage : ValueChangedMessage<bool>
    {
        public LoadMenuMessage(bool value)
            : base(value)
        {
        }
    }
}
