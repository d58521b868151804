/*
 * Messenger message carrying one Item model, exposed to receivers through the inherited Value
 * property.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

using Cyritia.Main.Mobile.Driver.Models;

namespace Cyritia.Main.Mobile.Driver.Messages
{
    public sealed class RefreshItemMessage : ValueChangedMessage<Item>
    {
        public RefreshItemMessage(Item value)
            : base(value)
        {
        }
    }
}
