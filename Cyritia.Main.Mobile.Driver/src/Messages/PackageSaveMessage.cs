/*
 * Messenger message that passes one SyncData ShipmentPackage record to receivers through the
 * inherited Value property.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;
using Cyritia.Main.Mobile.SyncData;

namespace Cyritia.Main.Mobile.Driver.Messages
{
    public sealed class PackageSaveMessage : ValueChangedMessage<ShipmentPackage>
    {
        public PackageSaveMessage(ShipmentPackage value)
            : base(value)
        {
        }
    }
}
