/*
 * Messenger message carrying an Item. Only the first constructor argument becomes Value.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;
using Cyritia.Main.Mobile.Driver.Models;

namespace Cyritia.Main.Mobile.Driver.Messages
{
    public sealed class SelectItemMessage : ValueChangedMessage<Item>
    {
        public SelectItemMessage(Item value, int xxxValue) : base(value)
        {
        }
    }
}
