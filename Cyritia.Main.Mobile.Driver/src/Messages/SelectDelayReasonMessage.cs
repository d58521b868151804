/*
 * Messenger message wrapping one Int32. Receivers read the number from the inherited Value
 * property.
 */
using System;
using CommunityToolkit.Mvvm.Messaging.Messages;
using Cyritia.Main.Mobile.Driver.Models;

namespace Cyritia.Main.Mobile.Driver.Messages
{
    public sealed class SelectDelayReasonMessage : ValueChangedMessage<Int32>
    {
        public SelectDelayReasonMessage(Int32 value) : base(value)
        {
        }
    }
}
