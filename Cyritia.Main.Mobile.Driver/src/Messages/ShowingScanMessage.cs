/*
 * Messenger message that carries one Boolean in Value.
 */
using System;
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Cyritia.Main.Mobile.Driver.Messages
{
    public sealed class ShowingScanMessage : ValueChangedMessage<Boolean>
    {
        public ShowingScanMessage(Boolean value) : base(value)
        {
        }
    }
}
