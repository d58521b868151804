/*
 * Messenger signal whose only payload is a bool, exposed through inherited Value.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Cyritia.Main.Mobile.Driver.Messages
{
    public sealed class LoadItemsMessage : ValueChangedMessage<bool>
    {
        public LoadItemsMessage(bool value)
            : base(value)
        {
        }
    }
}
