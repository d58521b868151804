/*
 * Messenger message carrying one bool in Value. Several of its imported namespaces are not
 * referenced by this type.
 */
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.Scanning;
using Cyritia.Main.Mobile.Driver.DataMobile;

namespace Cyritia.Main.Mobile.Driver.Messages
{
    public sealed class ScanCommentMenuOpenMessage : ValueChangedMessage<bool>
    {
        public ScanCommentMenuOpenMessage(bool value) : base(value)
        {
        }
    }
}
