/*
 * Messenger message that passes one SyncData ShipmentChange record to receivers through the
 * inherited Value property of ValueChangedMessage.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;
using Cyritia.Main.Mobile.SyncData;

namespace Cyritia.Main.Mobile.Driver.Messages
{
    public sealed class PODNewShipmentChangesMessage : ValueChangedMessage<ShipmentChange>
    {
        public PODNewShipmentChangesMessage(ShipmentChange value)
            : base(value)
        {
        }
    }
}
