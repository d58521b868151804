/*
 * Messenger message carrying a Boolean through Value.
 */
using System;
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Cyritia.Main.Mobile.Driver.Messages
{
    public sealed class ShowSearchMessage : ValueChangedMessage<Boolean>
    {
        public ShowSearchMessage(Boolean value) : base(value)
        {
        }
    }
}
