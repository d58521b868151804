/*
 * Messenger signal whose constructor argument, named recreateMenus, becomes the bool Value seen by
 * receivers.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Cyritia.Main.Mobile.Driver.Messages
{
    public sealed class RecreateViewsMessage : ValueChangedMessage<bool>
    {
        public RecreateViewsMessage(bool recreateMenus)
            : base(recreateMenus)
        {
        }
    }
}
