/*
 * Messenger signal whose only payload is a bool, exposed through inherited Value.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Cyritia.Main.Mobile.Driver.Messages
{
    public sealed class ResetActionsMessage : ValueChangedMessage<bool>
    {
        public ResetActionsMessage(bool value)
            : base(value)
        {
        }
    }
}
