/*
 * Messenger signal whose only payload is a bool, exposed through inherited Value.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Cyritia.Main.Mobile.Driver.Messages
{
    public sealed class ItemTappedMessage : ValueChangedMessage<bool>
    {
        public ItemTappedMessage(bool value)
            : base(value)
        {
        }
    }
}
