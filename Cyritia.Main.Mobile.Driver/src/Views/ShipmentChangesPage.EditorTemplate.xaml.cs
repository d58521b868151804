/*
 * Builds, in code, the visual tree for one shipment change row: a name label, an editor inside a
 * bordered grid, and a message row with an ellipse and a message label. Every binding has no
 * explicit source, so each one resolves against the row's BindingContext through the Change
 * property names. Data triggers on ShowMessage switch the name colour and the border stroke
 * between MessageColor and fixed colour resources. Styles are looked up as dynamic resources.
 */
using System;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Controls.Shapes;
using Cyritia.Main.Mobile.Driver.Effects;
using Cyritia.Main.Mobile.Driver.Models;

namespace Cyritia.Main.Mobile.Driver.Views
{
	public partial class ShipmentChangesPage : ContentPage
	{
		private sealed partial class ShipmentChangeTemplate
		{
			/// <summary>
			/// Each call creates a fresh, unshared tree and returns it as an object, so no two rows
			/// ever share controls or bindings.
			/// </summary>
			internal object LoadDataTemplate()
			{
				var layout = new VerticalStackLayout();
				layout.SetDynamicResource(VisualElement.StyleProperty, "StacklayoutShipmentChange");

				var nameLabel = new Label();
				nameLabel.SetBinding(Label.TextProperty, nameof(Change.Name));
				nameLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelShipmentChange");
				// While a message is shown the name takes the change's MessageColor; otherwise it
				// falls back to the CyritiaBlack resource.
				nameLabel.Triggers.Add(CreateShowMessageTrigger(typeof(Label), "true", Label.TextColorProperty, new Binding(nameof(Change.MessageColor))));
				nameLabel.Triggers.Add(CreateShowMessageTrigger(typeof(Label), "false", Label.TextColorProperty, new DynamicResource("CyritiaBlack")));
				layout.Children.Add(nameLabel);

				var valueBorder = new Border();
				valueBorder.SetDynamicResource(VisualElement.StyleProperty, "FrameShipmentChange");
				valueBorder.Padding = new Thickness(7, 0);
				// The border stroke follows the same rule, using CyritiaWhite when no message is
				// shown so the border does not stand out.
				valueBorder.Triggers.Add(CreateShowMessageTrigger(typeof(Border), "true", Border.StrokeProperty, new Binding(nameof(Change.MessageColor))));
				valueBorder.Triggers.Add(CreateShowMessageTrigger(typeof(Border), "false", Border.StrokeProperty, new DynamicResource("CyritiaWhite")));

				var valueEditor = new Editor();
				valueEditor.SetBinding(Editor.TextProperty, nameof(Change.Value));
				valueEditor.Keyboard = Keyboard.Text;
				// Read-only state is bound per change, so one row can be locked while another
				// stays editable.
				valueEditor.SetBinding(InputView.IsReadOnlyProperty, nameof(Change.ReadOnly));
				valueEditor.Effects.Add(new PlainEntry());

				var valueGrid = new Grid();
				valueGrid.Children.Add(valueEditor);
				valueBorder.Content = valueGrid;
				layout.Children.Add(valueBorder);

				var messageStack = new HorizontalStackLayout();
				messageStack.SetDynamicResource(VisualElement.StyleProperty, "MessageStack");
				messageStack.Children.Add(new Ellipse());

				var messageLabel = new Label();
				messageLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelShipmentChangeMessage");
				// Unlike the name and border, the message text colour is bound directly to
				// MessageColor, with no ShowMessage trigger.
				messageLabel.SetBinding(Label.TextColorProperty, nameof(Change.MessageColor));
				messageLabel.SetBinding(Label.TextProperty, nameof(Change.Message));
				messageStack.Children.Add(messageLabel);
				layout.Children.Add(messageStack);

				return layout;
			}

			/// <summary>
			/// Returns a trigger that is active while ShowMessage equals value and then sets
			/// property to setterValue, which may be a Binding or a DynamicResource.
			/// </summary>
			private static DataTrigger CreateShowMessageTrigger(Type targetType, string value, BindableProperty property, object setterValue)
			{
				var trigger = new DataTrigger(targetType)
				{
					Binding = new Binding(nameof(Change.ShowMessage)),
					Value = value
				};
				trigger.Setters.Add(new Setter { Property = property, Value = setterValue });
				return trigger;
			}
		}
	}
}
