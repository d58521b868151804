/*
 * Messenger message whose Value is the string given at construction.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Cyritia.Main.Mobile.Driver.Messages
{
    public sealed class SendPODNameMessage : ValueChangedMessage<string>
    {
        public SendPODNameMessage(string value) : base(value)
        {
        }
    }
}
