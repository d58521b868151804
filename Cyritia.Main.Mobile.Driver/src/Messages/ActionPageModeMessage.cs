/*
 * Messenger message that carries an ActionPageViewModel.PageMode value, stored unchanged in the
 * inherited Value property of ValueChangedMessage.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;
using Cyritia.Main.Mobile.Driver.ViewModels;

namespace Cyritia.Main.Mobile.Driver.Messages
{
    public sealed class ActionPageModeMessage : ValueChangedMessage<ActionPageViewModel.PageMode>
    {
        public ActionPageModeMessage(ActionPageViewModel.PageMode value)
            : base(value)
        {
        }
    }
}
