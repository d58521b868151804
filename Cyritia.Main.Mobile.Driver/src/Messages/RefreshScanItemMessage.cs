/*
 * Messenger message that passes a ScanItemViewModel instance to receivers through the inherited
 * Value property of ValueChangedMessage.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;
using Cyritia.Main.Mobile.Driver.ViewModels;

namespace Cyritia.Main.Mobile.Driver.Messages
{
    public sealed class RefreshScanItemMessage : ValueChangedMessage<ScanItemViewModel>
    {
        public RefreshScanItemMessage(ScanItemViewModel value)
            : base(value)
        {
        }
    }
}
