/*
 * Messenger message that hands a whole ActionPageViewModel instance to receivers through the
 * inherited Value property of ValueChangedMessage.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;
using Cyritia.Main.Mobile.Driver.ViewModels;

namespace Cyritia.Main.Mobile.Driver.Messages
{
    public sealed class LoadActionPageViewModelMessage : ValueChangedMessage<ActionPageViewModel>
    {
        public LoadActionPageViewModelMessage(ActionPageViewModel value)
            : base(value)
        {
        }
    }
}
