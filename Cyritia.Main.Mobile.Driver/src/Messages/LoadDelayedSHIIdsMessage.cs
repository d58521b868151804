/*
 * Messenger message carrying a List of int ids; receivers share the sender's list instance through
 * Value.
 */
using System.Collections.Generic;

using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Cyritia.Main.Mobile.Driver.Messages
{
    public sealed class LoadDelayedSHIIdsMessage : ValueChangedMessage<List<int>>
    {
        public LoadDelayedSHIIdsMessage(List<int> value)
            : base(value)
        {
        }
    }
}
