/*
 * Messenger message whose primary constructor forwards a tuple of a ScanResultDelivery list and a
 * nullable bool. Receivers read them as Value.Item1 and Item2.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;
using Cyritia.Main.Mobile.Driver.Models;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.Scanning;
using System;
using System.Collections.Generic;

namespace Cyritia.Main.Mobile.Driver.Messages
{
    public sealed class ToggleSelectShipmentMenuMessage(Tuple<List<ScanResultDelivery>, bool?> value) : ValueChangedMessage<Tuple<List<ScanResultDelivery>, bool?>>(value)
    {
    }
}
