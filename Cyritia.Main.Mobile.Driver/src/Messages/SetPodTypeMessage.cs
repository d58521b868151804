/*
 * Messenger message carrying a DefaultPodType, read by receivers through the inherited Value.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;
using Cyritia.Main.Mobile.Driver.Models;

namespace Cyritia.Main.Mobile.Driver.Messages
{
    public sealed class SetPodTypeMessage : ValueChangedMessage<DefaultPodType>
    {
        public SetPodTypeMessage(DefaultPodType value) : base(value)
        {
        }
    }
}
