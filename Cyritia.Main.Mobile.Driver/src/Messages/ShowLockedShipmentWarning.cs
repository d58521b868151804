/*
 * Messenger message that hands one Item to receivers through Value.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;
using Cyritia.Main.Mobile.Driver.Models;

namespace Cyritia.Main.Mobile.Driver.Messages
{
    public sealed class ShowLockedShipmentWarning : ValueChangedMessage<Item>
    {
        public ShowLockedShipmentWarning(Item value) : base(value)
        {
        }
    }
}
