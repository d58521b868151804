/*
 * Messenger message that passes one SyncData ShipmentPriceItem record to receivers through the
 * inherited Value property of ValueChangedMessage.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;
using Cyritia.Main.Mobile.SyncData;

namespace Cyritia.Main.Mobile.Driver.Messages
{
    public sealed class PODNewShipmentPriceItemMessage : ValueChangedMessage<ShipmentPriceItem>
    {
        public PODNewShipmentPriceItemMessage(ShipmentPriceItem value)
            : base(value)
        {
        }
    }
}
