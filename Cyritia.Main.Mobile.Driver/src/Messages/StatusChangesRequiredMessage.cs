/*
 * Messenger message wrapping one Boolean, which receivers read from the inherited Value property.
 */
using System;
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Cyritia.Main.Mobile.Driver.Messages
{
    public sealed class StatusChangesRequiredMessage : ValueChangedMessage<Boolean>
    {
        public StatusChangesRequiredMessage(Boolean value) : base(value)
        {
        }
    }
}
