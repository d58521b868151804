/*
 * Messenger message that carries a MAUI AppTheme value, read back by receivers through the
 * inherited Value property.
 */
using Microsoft.Maui.ApplicationModel;

namespace Cyritia.Main.Mobile.Driver.Messages
{
    public sealed class AppThemeChangedMessage : CommunityToolkit.Mvvm.Messaging.Messages.ValueChangedMessage<AppTheme>
    {
        public AppThemeChangedMessage(AppTheme value)
            : base(value)
        {
        }
    }
}
