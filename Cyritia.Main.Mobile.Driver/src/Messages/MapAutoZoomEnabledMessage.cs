/*
 * Messenger message with a nullable bool payload, so Value may be true, false or null.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Cyritia.Main.Mobile.Driver.Messages
{
    public sealed class MapAutoZoomEnabledMessage : ValueChangedMessage<bool?>
    {
        public MapAutoZoomEnabledMessage(bool? value)
            : base(value)
        {
        }
    }
}
