/*
 * Messenger message whose payload is a single Boolean, read through Value.
 */
using System;
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Cyritia.Main.Mobile.Driver.Messages
{
    public sealed class SmartLockAppNeededMessage : ValueChangedMessage<Boolean>
    {
        public SmartLockAppNeededMessage(Boolean value) : base(value)
        {
        }
    }
}
