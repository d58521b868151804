/*
 * Messenger message carrying the CustomPin from the Renderers namespace, exposed to receivers
 * through the inherited Value property.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;
using Cyritia.Main.Mobile.Driver.Renderers;

namespace Cyritia.Main.Mobile.Driver.Messages
{
    public sealed class MapPinDeselectedMessage : ValueChangedMessage<CustomPin>
    {
        public MapPinDeselectedMessage(CustomPin value)
            : base(value)
        {
        }
    }
}
