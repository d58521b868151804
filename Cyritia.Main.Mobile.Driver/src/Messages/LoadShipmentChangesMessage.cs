/*
 * Messenger message that passes one SyncData ShipmentChange record to receivers through the
 * inherited Value property.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;
using Cyritia.Main.Mobile.SyncData;

namespace Cyritia.Main.Mobile.Driver.Messages
{
    public sealed class LoadShipmentChangesMessage : ValueChangedMessage<ShipmentChange>
    {
        public LoadShipmentChangesMessage(ShipmentChange value)
            : base(value)
        {
        }
    }
}
