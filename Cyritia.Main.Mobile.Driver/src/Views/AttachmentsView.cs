/*
 * Shows a bold title above two lists, images first and then PDFs, each shown or hidden by its own
 * flag on the inherited binding context. Every entry is a link-coloured button showing the
 * attachment's FileName. Tapping it passes the attachment itself to the ShareAttachment command of
 * the enclosing AttachmentsView's binding context.
 */
using Cyritia.Main.Mobile.Driver.CoreFunctionality;

namespace Cyritia.Main.Mobile.Driver.Views;

/// <summary>
/// The attachment lists of an item's detail page (images, then PDFs), bound to the
/// ItemDetailViewModel; tapping a file shares it.
/// </summary>
public class AttachmentsView : ContentView
{
    public AttachmentsView()
    {
        var title = new Label { Text = Util.GetLocalized("Common_Attachments"), FontAttributes = FontAttributes.Bold, Margin = new Thickness(10, 0) };
        title.SetDynamicResource(Label.TextColorProperty, "CyritiaBlack");
        title.SetBinding(IsVisibleProperty, new Binding("ShowAttachments"));
        Content = new VerticalStackLayout { Children = { title, CreateList("ImageAttachments", "ShowImageAttachments"), CreateList("PdfAttachments", "ShowPdfAttachments") } };
    }

    private static VerticalStackLayout CreateList(string items, string visible)
    {
        var list = new VerticalStackLayout { Padding = new Thickness(10, 0) };
        list.SetBinding(IsVisibleProperty, new Binding(visible));
        // Both bindings resolve by the names passed in, so these strings must match properties of
        // the binding context.
        list.SetBinding(BindableLayout.ItemsSourceProperty, new Binding(items));
        BindableLayout.SetItemTemplate(list, new DataTemplate(() =>
        {
            var file = new Button { HorizontalOptions = LayoutOptions.Start, BackgroundColor = Colors.Transparent };
            file.SetDynamicResource(Button.TextColorProperty, "CyritiaLinkBlue");
            file.SetBinding(Button.TextProperty, new Binding("FileName"));
            // Inside the template the binding context is the attachment, so the command is reached
            // through the ancestor AttachmentsView's context instead.
            file.SetBinding(Button.CommandProperty, new Binding("BindingContext.ShareAttachment", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(AttachmentsView))));
            file.SetBinding(Button.CommandParameterProperty, new Binding("."));
            return file;
        }));
        return list;
    }
}
