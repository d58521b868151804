/*
 * Messenger message that passes one Boolean to receivers in Value.
 */
using System;
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Cyritia.Main.Mobile.Driver.Messages
{
    public sealed class UnfocusServerEntryMessage : ValueChangedMessage<Boolean>
    {
        public UnfocusServerEntryMessage(Boolean value) : base(value)
        {
        }
    }
}
