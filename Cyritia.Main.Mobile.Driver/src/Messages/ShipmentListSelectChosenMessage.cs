/*
 * Messenger message carrying a ScanResultDelivery, which receivers obtain from the inherited Value
 * property.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.Scanning;

namespace Cyritia.Main.Mobile.Driver.Messages
{
    public sealed class ShipmentListSelectChosenMessage : ValueChangedMessage<ScanResultDelivery>
    {
        public ShipmentListSelectChosenMessage(ScanResultDelivery value) : base(value)
        {
        }
    }
}
