/*
 * Messenger signal whose only payload is a bool, exposed to receivers through the inherited Value
 * property.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Cyritia.Main.Mobile.Driver.Messages
{
    public sealed class InstallSmartLockAppQuestionMessage : ValueChangedMessage<bool>
    {
        public InstallSmartLockAppQuestionMessage(bool value)
            : base(value)
        {
        }
    }
}
