/*
 * Chooses the chat bubble template for each Message: outgoing messages get OutgoingChatTemplate
 * and incoming ones get IncomingChatTemplate.
 */
using Cyritia.Main.Mobile.Driver.Models;

namespace Cyritia.Main.Mobile.Driver.Views;

public class ChatDataTemplateSelector : DataTemplateSelector
{
    public DataTemplate IncomingChatTemplate { get; set; }
    public DataTemplate OutgoingChatTemplate { get; set; }
    protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
    {
        Message chatMessage = item as Message;
        // Items that are not a Message get no template at all.
        if (chatMessage == null)
            return null;

        if (!chatMessage.Outgoing)
            return IncomingChatTemplate;
        else
            return OutgoingChatTemplate;
    }
}
