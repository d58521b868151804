/*
 * Messenger message with an untyped object payload, which may be any type or null.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Cyritia.Main.Mobile.Driver.Messages
{
    public sealed class ClearSelectionMessage : ValueChangedMessage<object>
    {
        public ClearSelectionMessage(object value)
            : base(value)
        {
        }
    }
}
