/*
 * Messenger message that delivers one Boolean through Value.
 */
using System;
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Cyritia.Main.Mobile.Driver.Messages
{
    public sealed class SetupNotificationsMessage : ValueChangedMessage<Boolean>
    {
        public SetupNotificationsMessage(Boolean value) : base(value)
        {
        }
    }
}
