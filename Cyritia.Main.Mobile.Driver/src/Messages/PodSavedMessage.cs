/*
 * Messenger message that passes a whole ProofOfDeliveryViewModel instance to receivers through the
 * inherited Value property of ValueChangedMessage.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;
using Cyritia.Main.Mobile.Driver.ViewModels;

namespace Cyritia.Main.Mobile.Driver.Messages
{
    public sealed class PodSavedMessage : ValueChangedMessage<ProofOfDeliveryViewModel>
    {
        public PodSavedMessage(ProofOfDeliveryViewModel value)
            : base(value)
        {
        }
    }
}
