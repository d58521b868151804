/*
 * Messenger message wrapping a single String, exposed to receivers through the inherited Value
 * property.
 */
using System;
using CommunityToolkit.Mvvm.Messaging.Messages;
using Cyritia.Main.Mobile.Driver.Models;

namespace Cyritia.Main.Mobile.Driver.Messages
{
    public sealed class ScanResultMessage : ValueChangedMessage<String>
    {
        public ScanResultMessage(String value) : base(value)
        {
        }
    }
}
