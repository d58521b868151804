/*
 * Messenger message carrying one Item; unlike its sibling messages it is not sealed, so it can be
 * subclassed.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

using Cyritia.Main.Mobile.Driver.Models;

namespace Cyritia.Main.Mobile.Driver.Messages
{
    public class ItemChangedMessage : ValueChangedMessage<Item>
    {
        public ItemChangedMessage(Item value)
            : base(value)
        {
        }
    }
}
