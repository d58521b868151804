/*
 * Messenger message whose primary constructor forwards a tuple of a string, a Shipment array and a
 * nullable bool. Receivers read them as Value.Item1 to Item3.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;
using Cyritia.Main.Mobile.Driver.DataMobile;
using Cyritia.Main.Mobile.Driver.Models;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.Scanning;
using System;

namespace Cyritia.Main.Mobile.Driver.Messages
{
    public sealed class ToggleTransferMenuMessage(Tuple<string, Shipment[], bool?> value) : ValueChangedMessage<Tuple<string, Shipment[], bool?>>(value)
	{
    }
}
