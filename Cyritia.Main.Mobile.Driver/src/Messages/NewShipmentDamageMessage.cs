/*
 * Messenger message that passes one SyncData ShipmentDamage record to receivers through the
 * inherited Value property.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;
using Cyritia.Main.Mobile.SyncData;

namespace Cyritia.Main.Mobile.Driver.Messages
{
    public sealed class NewShipmentDamageMessage : ValueChangedMessage<ShipmentDamage>
    {
        public NewShipmentDamageMessage(ShipmentDamage value)
            : base(value)
        {
        }
    }
}
