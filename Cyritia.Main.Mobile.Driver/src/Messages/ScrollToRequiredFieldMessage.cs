/*
 * Messenger message carrying a Change instance, which receivers read from the inherited Value
 * property.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;
using Cyritia.Main.Mobile.Driver.Models;

namespace Cyritia.Main.Mobile.Driver.Messages
{
    public sealed class ScrollToRequiredFieldMessage : ValueChangedMessage<Change>
    {
        public ScrollToRequiredFieldMessage(Change value) : base(value)
        {
        }
    }
}
