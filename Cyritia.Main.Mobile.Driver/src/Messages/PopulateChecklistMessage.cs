/*
 * Messenger message that passes a ChecklistViewModel instance to receivers through the inherited
 * Value property of ValueChangedMessage.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;
using Cyritia.Main.Mobile.Driver.ViewModels;

namespace Cyritia.Main.Mobile.Driver.Messages
{
    public sealed class PopulateChecklistMessage : ValueChangedMessage<ChecklistViewModel>
    {
        public PopulateChecklistMessage(ChecklistViewModel value)
            : base(value)
        {
        }
    }
}
