using System.Collections.Generic;
using Cyritia.Main.Mobile.SyncData;
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Cyritia.Main.Mobile.Driver.Messages
{
    /// <summary>
    /// Scan queries grouped by step and action; both key parts may be null, so a null part is a
    /// valid key of its own.
    /// </summary>
    public sealed class LoadScanQueriesMessage : ValueChangedMessage<Dictionary<(int? shiplStep, int? actionId), List<Query>>>
    {
        public LoadScanQueriesMessage(Dictionary<(int? shiplStep, int? actionId), List<Query>> value)
            : base(value)
        {
        }
    }
}
