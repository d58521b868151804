/*
 * Builds, in code, the visual tree for one drop-down field on the shipment-changes page: a
 * caption, a tappable bordered box showing the current value with an arrow, and a message row
 * below. Each call returns a fresh tree whose text, colors and tap command all come from bindings
 * on its binding context. The ShowMessage flag switches the caption and border between the bound
 * MessageColor and fixed theme colors. Styles and colors are looked up as dynamic resources by
 * key, so those keys must exist in the app's resources at runtime.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Controls.Shapes;

namespace Cyritia.Main.Mobile.Driver.Views;

public partial class ShipmentChangesPage : ContentPage
{
    private sealed partial class DropDownChangeTemplate
    {
        /// <summary>
        /// Creates a new, unshared element tree on every call and keeps no state; the returned root
        /// is the vertical stack holding the caption, value box and message row, in that order.
        /// </summary>
        internal object LoadDataTemplate()
        {
            var changeStack = new VerticalStackLayout();
            changeStack.SetDynamicResource(VisualElement.StyleProperty, "StacklayoutShipmentChange");

            var nameLabel = new Label();
            nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
            nameLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelShipmentChange");
            // When ShowMessage matches "true", the caption takes the bound MessageColor. When it
            // matches "false", the caption goes back to the CyritiaBlack resource. If it matches
            // neither, no setter applies and the styled color stays.
            nameLabel.Triggers.Add(new DataTrigger(typeof(Label))
            {
                Binding = new Binding("ShowMessage"),
                Value = "true",
                Setters =
                {
                    new Setter { Property = Label.TextColorProperty, Value = new Binding("MessageColor") }
                }
            });
            nameLabel.Triggers.Add(new DataTrigger(typeof(Label))
            {
                Binding = new Binding("ShowMessage"),
                Value = "false",
                Setters =
                {
                    new Setter { Property = Label.TextColorProperty, Value = new DynamicResource("CyritiaBlack") }
                }
            });
            changeStack.Children.Add(nameLabel);

            var valueBorder = new Border();
            valueBorder.SetDynamicResource(VisualElement.StyleProperty, "FrameShipmentChangeHeightRequest");

            // ReadOnly is passed as the command parameter, so OpenDropDownCommand receives the
            // read-only flag and decides whether to open. The border itself stays tappable either
            // way.
            var tapGesture = new TapGestureRecognizer();
            tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("OpenDropDownCommand"));
            tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("ReadOnly"));
            valueBorder.GestureRecognizers.Add(tapGesture);

            // Border stroke follows the same ShowMessage switch: MessageColor while a message is
            // shown, CyritiaWhite otherwise.
            valueBorder.Triggers.Add(new DataTrigger(typeof(Border))
            {
                Binding = new Binding("ShowMessage"),
                Value = "true",
                Setters =
                {
                    new Setter { Property = Border.StrokeProperty, Value = new Binding("MessageColor") }
                }
            });
            valueBorder.Triggers.Add(new DataTrigger(typeof(Border))
            {
                Binding = new Binding("ShowMessage"),
                Value = "false",
                Setters =
                {
                    new Setter { Property = Border.StrokeProperty, Value = new DynamicResource("CyritiaWhite") }
                }
            });

            // A grid with no row or column definitions places both labels in one cell. The value
            // label fills the cell while the arrow is pinned to the end with a 15-unit right
            // margin, so long text can run under the arrow.
            var valueGrid = new Grid();

            var valueLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                FontFamily = "Roboto",
                FontSize = 16d,
                Padding = new Thickness(11d, 0d)
            };
            valueLabel.SetBinding(Label.TextProperty, new Binding("ShownValue"));
            valueGrid.Children.Add(valueLabel);

            var arrowLabel = new Label
            {
                Margin = new Thickness(0d, 0d, 15d, 0d),
                Text = "▼",
                FontSize = 14d,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center
            };
            arrowLabel.SetDynamicResource(Label.TextColorProperty, "Gray2");
            valueGrid.Children.Add(arrowLabel);

            valueBorder.Content = valueGrid;
            changeStack.Children.Add(valueBorder);

            var messageStack = new HorizontalStackLayout();
            messageStack.SetDynamicResource(VisualElement.StyleProperty, "MessageStack");

            var alertIcon = new Ellipse();
            messageStack.Children.Add(alertIcon);

            var messageLabel = new Label();
            messageLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelShipmentChangeMessage");
            // Message text uses the same MessageColor as the caption and stroke, so all three
            // change color together.
            messageLabel.SetBinding(Label.TextColorProperty, new Binding("MessageColor"));
            messageLabel.SetBinding(Label.TextProperty, new Binding("Message"));
            messageStack.Children.Add(messageLabel);

            changeStack.Children.Add(messageStack);
            return changeStack;
        }
    }
}
