/*
 * Messenger message carrying a SystemStatus instance, which receivers read from the inherited
 * Value property.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;
using Cyritia.Main.Mobile.Driver.Models;

namespace Cyritia.Main.Mobile.Driver.Messages
{
    public sealed class SystemStatusDataUpdateMessage : ValueChangedMessage<SystemStatus>
    {
        public SystemStatusDataUpdateMessage(SystemStatus value) : base(value)
        {
        }
    }
}
