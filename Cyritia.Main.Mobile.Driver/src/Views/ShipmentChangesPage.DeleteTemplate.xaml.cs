/*
 * Builds a delete entry's item layout in code: a styled vertical stack holding one button,
 * labelled from a term tag, whose click and tap both run the bound item's OpenDeletePopupCommand.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Controls.Xaml.Internals;
using Cyritia.Main.Mobile.Driver.MarkupExtensions;
using Cyritia.Main.Mobile.Driver.Models;

namespace Cyritia.Main.Mobile.Driver.Views;

public partial class ShipmentChangesPage : ContentPage
{
	private sealed class DeleteChangeTemplate
	{
		internal object LoadDataTemplate()
		{
			var layout = new VerticalStackLayout();
			// A dynamic resource reference, so the layout picks up a later replacement of that
			// style.
			layout.SetDynamicResource(VisualElement.StyleProperty, "StacklayoutShipmentChange");

			var deleteButton = new Button();
			var deleteTerm = new GetTerm();
			deleteTerm.Tag = "ShipmentChanges_Text_Delete";
			// Resolved once when the layout is built; the text is a plain string, not a binding,
			// so it does not update afterwards.
			deleteButton.Text = ((IMarkupExtension<string>)deleteTerm).ProvideValue(new XamlServiceProvider());
			// The path is resolved against each item's BindingContext.
			deleteButton.SetBinding(Button.CommandProperty, nameof(Change.OpenDeletePopupCommand));

			var deleteTap = new TapGestureRecognizer();
			deleteTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(Change.OpenDeletePopupCommand));
			deleteButton.GestureRecognizers.Add(deleteTap);

			layout.Children.Add(deleteButton);
			return layout;
		}
	}
}
