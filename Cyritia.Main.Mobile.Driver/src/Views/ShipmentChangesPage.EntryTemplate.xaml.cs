/*
 * Builds, in code, the visual tree for one editable shipment change: a name label, a bordered text
 * entry and a message row with a dot and message text, stacked vertically. Every binding names a
 * member of Change and resolves against whatever binding context the stack receives, which the
 * child controls inherit. Paired data triggers on ShowMessage switch the label colour and border
 * stroke between the item's MessageColor and theme resources. Styles are fetched once by key
 * through FindStyle while the tree is built.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Controls.Shapes;
using Cyritia.Main.Mobile.Driver.Models;

namespace Cyritia.Main.Mobile.Driver.Views;

public partial class ShipmentChangesPage
{
    private sealed partial class EntryChangeTemplate
    {
        /// <summary>
        /// Creates a fresh set of controls and triggers on each call, so no two items share a
        /// control or trigger.
        /// </summary>
        internal object LoadDataTemplate()
        {
            var stack = new VerticalStackLayout
            {
                Style = FindStyle("StacklayoutShipmentChange")
            };

            var nameLabel = new Label
            {
                Style = FindStyle("LabelShipmentChange")
            };
            nameLabel.SetBinding(Label.TextProperty, new Binding(nameof(Change.Name)));

            // While ShowMessage matches this value, the setter binds TextColor to MessageColor, so
            // the label follows the item's message colour rather than a fixed one.
            var labelMessageTrigger = new DataTrigger(typeof(Label))
            {
                Binding = new Binding(nameof(Change.ShowMessage)),
                Value = "true"
            };
            labelMessageTrigger.Setters.Add(new Setter
            {
                Property = Label.TextColorProperty,
                Value = new Binding(nameof(Change.MessageColor))
            });
            nameLabel.Triggers.Add(labelMessageTrigger);

            // The label's colour for entries without a message comes from the CyritiaBlack
            // resource, looked up at runtime so a theme change is picked up.
            var labelNoMessageTrigger = new DataTrigger(typeof(Label))
            {
                Binding = new Binding(nameof(Change.ShowMessage)),
                Value = "false"
            };
            labelNoMessageTrigger.Setters.Add(new Setter
            {
                Property = Label.TextColorProperty,
                Value = new DynamicResource("CyritiaBlack")
            });
            nameLabel.Triggers.Add(labelNoMessageTrigger);

            stack.Children.Add(nameLabel);

            var valueBorder = new Border
            {
                Style = FindStyle("FrameShipmentChangeHeightRequest"),
                Padding = new Thickness(7d, 0d)
            };

            // Mirrors the label's trigger pair on the border stroke, so the field outline and the
            // name change colour together.
            var borderMessageTrigger = new DataTrigger(typeof(Border))
            {
                Binding = new Binding(nameof(Change.ShowMessage)),
                Value = "true"
            };
            borderMessageTrigger.Setters.Add(new Setter
            {
                Property = Border.StrokeProperty,
                Value = new Binding(nameof(Change.MessageColor))
            });
            valueBorder.Triggers.Add(borderMessageTrigger);

            // Without a message the border stroke falls back to the CyritiaWhite resource.
            var borderNoMessageTrigger = new DataTrigger(typeof(Border))
            {
                Binding = new Binding(nameof(Change.ShowMessage)),
                Value = "false"
            };
            borderNoMessageTrigger.Setters.Add(new Setter
            {
                Property = Border.StrokeProperty,
                Value = new DynamicResource("CyritiaWhite")
            });
            valueBorder.Triggers.Add(borderNoMessageTrigger);

            var valueEntry = new Entry
            {
                Keyboard = Keyboard.Text,
                ClearButtonVisibility = ClearButtonVisibility.Never
            };
            // Entry.Text binds two-way by default, so edits in the field are written back to
            // Value.
            valueEntry.SetBinding(Entry.TextProperty, new Binding(nameof(Change.Value)));
            // The field becomes read-only whenever the item's ReadOnly flag is true.
            valueEntry.SetBinding(InputView.IsReadOnlyProperty, new Binding(nameof(Change.ReadOnly)));

            // The entry sits in a single-cell grid inside the border.
            var valueGrid = new Grid();
            valueGrid.Children.Add(valueEntry);
            valueBorder.Content = valueGrid;

            stack.Children.Add(valueBorder);

            var messageStack = new HorizontalStackLayout
            {
                Style = FindStyle("MessageStack")
            };
            // The ellipse gets no size or fill here; any look it has must come from styles.
            messageStack.Children.Add(new Ellipse());

            var messageLabel = new Label
            {
                Style = FindStyle("LabelShipmentChangeMessage")
            };
            // The message text colour is bound directly rather than through a trigger, so it uses
            // MessageColor whatever ShowMessage holds.
            messageLabel.SetBinding(Label.TextColorProperty, new Binding(nameof(Change.MessageColor)));
            messageLabel.SetBinding(Label.TextProperty, new Binding(nameof(Change.Message)));
            messageStack.Children.Add(messageLabel);

            stack.Children.Add(messageStack);

            return stack;
        }

        /// <summary>
        /// Looks the key up in the current application's resources at call time and returns null
        /// when there is no current application, the key is absent or the value is not a Style. A
        /// null style leaves the control with its defaults. The result is assigned once, so later
        /// resource changes do not reach these controls.
        /// </summary>
        private static Style FindStyle(string key)
        {
            if (Application.Current != null
                && Application.Current.Resources.TryGetValue(key, out var value))
            {
                return value as Style;
            }

            return null;
        }
    }
}
