/*
 * Messenger message wrapping a DefaultPodType. It has the same shape as SetPodTypeMessage but is a
 * distinct type for subscription.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;
using Cyritia.Main.Mobile.Driver.Models;

namespace Cyritia.Main.Mobile.Driver.Messages
{
    public sealed class SetSubPodTypeMessage : ValueChangedMessage<DefaultPodType>
    {
        public SetSubPodTypeMessage(DefaultPodType value) : base(value)
        {
        }
    }
}
