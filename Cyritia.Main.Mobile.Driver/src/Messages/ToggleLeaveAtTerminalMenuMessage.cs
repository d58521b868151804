/*
 * Messenger message whose primary constructor forwards a tuple of a string, a Shipment list and a
 * nullable bool. Receivers read them as Value.Item1 to Item3.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;
using Cyritia.Main.Mobile.Driver.DataMobile;
using Cyritia.Main.Mobile.Driver.Models;
using System;
using System.Collections.Generic;

namespace Cyritia.Main.Mobile.Driver.Messages
{
    public sealed class ToggleLeaveAtTerminalMenuMessage(Tuple<string, List<Shipment>, bool?> value) : ValueChangedMessage<Tuple<string, List<Shipment>, bool?>>(value)
    {
    }
}
