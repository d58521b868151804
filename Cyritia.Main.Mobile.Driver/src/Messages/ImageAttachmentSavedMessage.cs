/*
 * Messenger message carrying a Tuple of a string and an ImageAttachment.Kind, read back as
 * Value.Item1 and Value.Item2.
 */
using System;

using CommunityToolkit.Mvvm.Messaging.Messages;

using Cyritia.Main.Mobile.Driver.Models;

namespace Cyritia.Main.Mobile.Driver.Messages
{
    public sealed class ImageAttachmentSavedMessage : ValueChangedMessage<Tuple<string, ImageAttachment.Kind>>
    {
        public ImageAttachmentSavedMessage(Tuple<string, ImageAttachment.Kind> value)
            : base(value)
        {
        }
    }
}
