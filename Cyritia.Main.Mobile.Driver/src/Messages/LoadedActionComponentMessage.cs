/*
 * Messenger message that passes an ActionComponentViewModel instance to receivers through the
 * inherited Value property of ValueChangedMessage.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;
using Cyritia.Main.Mobile.Driver.ViewModels;

namespace Cyritia.Main.Mobile.Driver.Messages
{
    public sealed class LoadedActionComponentMessage : ValueChangedMessage<ActionComponentViewModel>
    {
        public LoadedActionComponentMessage(ActionComponentViewModel value)
            : base(value)
        {
        }
    }
}
