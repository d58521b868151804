/*
 * Messenger message that passes a ScanSourceData object from the ViewModels namespace to receivers
 * through the inherited Value property.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;
using Cyritia.Main.Mobile.Driver.ViewModels;

namespace Cyritia.Main.Mobile.Driver.Messages
{
    public sealed class LoadScanSourceDataMessage : ValueChangedMessage<ScanSourceData>
    {
        public LoadScanSourceDataMessage(ScanSourceData value)
            : base(value)
        {
        }
    }
}
