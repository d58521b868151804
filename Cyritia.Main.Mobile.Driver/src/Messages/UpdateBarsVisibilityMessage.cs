/*
 * Messenger message whose Value is a single-precision float given at construction.
 */
using System;
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Cyritia.Main.Mobile.Driver.Messages
{
    public sealed class UpdateBarsVisibilityMessage : ValueChangedMessage<Single>
    {
        public UpdateBarsVisibilityMessage(Single value) : base(value)
        {
        }
    }
}
