/*
 * Messenger message pairing a SyncData LooseItem with a ShipmentChange in one Tuple, read back as
 * Value.Item1 and Value.Item2.
 */
using System;
using CommunityToolkit.Mvvm.Messaging.Messages;
using Cyritia.Main.Mobile.SyncData;

namespace Cyritia.Main.Mobile.Driver.Messages
{
    public sealed class PODNewLooseItemMessage : ValueChangedMessage<Tuple<LooseItem, ShipmentChange>>
    {
        public PODNewLooseItemMessage(Tuple<LooseItem, ShipmentChange> value)
            : base(value)
        {
        }
    }
}
