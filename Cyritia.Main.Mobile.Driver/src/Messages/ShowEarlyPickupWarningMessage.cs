/*
 * Messenger message wrapping a single String in Value. The extra imported namespaces are not used
 * by the type itself.
 */
using System;
using CommunityToolkit.Mvvm.Messaging.Messages;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.Scanning;
using Cyritia.Main.Mobile.Driver.DataMobile;
using Cyritia.Main.Mobile.Driver.Models;

namespace Cyritia.Main.Mobile.Driver.Messages
{
    public sealed class ShowEarlyPickupWarningMessage : ValueChangedMessage<String>
    {
        public ShowEarlyPickupWarningMessage(String value) : base(value)
        {
        }
    }
}
