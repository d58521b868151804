/*
 * Messenger message whose Value is a single Boolean, supplied once through the constructor.
 */
using System;
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Cyritia.Main.Mobile.Driver.Messages
{
    public sealed class RestoreScrollPositionMessage : ValueChangedMessage<Boolean>
    {
        public RestoreScrollPositionMessage(Boolean value) : base(value)
        {
        }
    }
}
