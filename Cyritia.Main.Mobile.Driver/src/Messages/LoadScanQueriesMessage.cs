using System.Collections.Generic;
using Cyritia.Main.Mobile.SyncData;
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Cyritia.Main.Mobile.Driver.Messages
{
    /// <summary>
    /// Scan queries grouped by order (DEL_Id) and shipment (SHI_Id); both key parts may be null, so a null part is a
    /// valid key of its own.
    /// </summary>
    public sealed class LoadScanQueriesMessage : ValueChangedMessage<Dictionary<(int? orderId, int? shipmentId), List<Query>>>
    {
        public LoadScanQueriesMessage(Dictionary<(int? orderId, int? shipmentId), List<Query>> value)
            : base(value)
        {
        }
    }
}
