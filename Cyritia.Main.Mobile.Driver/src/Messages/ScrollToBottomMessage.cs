/*
 * Messenger message that passes one Boolean to receivers through Value.
 */
using System;
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Cyritia.Main.Mobile.Driver.Messages
{
    public sealed class ScrollToBottomMessage : ValueChangedMessage<Boolean>
    {
        public ScrollToBottomMessage(Boolean value) : base(value)
        {
        }
    }
}
