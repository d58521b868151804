/*
 * Messenger message whose only payload is the string passed to its constructor.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Cyritia.Main.Mobile.Driver.Messages
{
    public sealed class ScanCommentResultMessage : ValueChangedMessage<string>
    {
        public ScanCommentResultMessage(string value) : base(value)
        {
        }
    }
}
