/*
 * Message type for the CommunityToolkit messenger that carries a list of Item models in its
 * inherited Value property.
 */
using System.Collections.Generic;

using CommunityToolkit.Mvvm.Messaging.Messages;

using Cyritia.Main.Mobile.Driver.Models;

namespace Cyritia.Main.Mobile.Driver.Messages
{
    public sealed class ActionPageCompletedMessage : ValueChangedMessage<List<Item>>
    {
        public ActionPageCompletedMessage(List<Item> value)
            : base(value)
        {
        }
    }
}
