/*
 * Builds, in code, the item template for one shipment change: a label with the change's name, a
 * row with a text entry and a "choose" box that runs the change's drop-down command, and a message
 * line beneath. Data triggers on ShowMessage switch the name's text colour and the entry border's
 * stroke between MessageColor and theme resources. Styles are looked up by key through FindStyle,
 * in the page's resources first and then the application's. The factory runs whenever MAUI creates
 * an item view, so each item gets its own controls bound to its own Change.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Controls.Xaml;
using Cyritia.Main.Mobile.Driver.Models;
using Cyritia.Main.Mobile.Driver.MarkupExtensions;
using Microsoft.Maui.Primitives;
using Microsoft.Maui.Converters;

namespace Cyritia.Main.Mobile.Driver.Views;

public partial class ShipmentChangesPage : ContentPage
{
    private DataTemplate CreateChangeTemplate()
    {
        // Everything in the lambda is created per item, so no control or trigger is shared between
        // rows; bindings resolve against the item's binding context.
        return new DataTemplate(() =>
        {
            var root = new VerticalStackLayout
            {
                Style = FindStyle("StacklayoutShipmentChange")
            };

            var nameLabel = new Label
            {
                Style = FindStyle("LabelShipmentChange")
            };
            nameLabel.SetBinding(Label.TextProperty, nameof(Change.Name));

            // Paired triggers cover both states of ShowMessage: when set, the name takes
            // MessageColor; when cleared, the theme resource CyritiaBlack.
            var nameMessageTrigger = new DataTrigger(typeof(Label))
            {
                Binding = new Binding(nameof(Change.ShowMessage)),
                Value = "true"
            };
            // The setter's value is a Binding, so while the trigger is active the colour keeps
            // following MessageColor rather than a value copied once.
            nameMessageTrigger.Setters.Add(new Setter
            {
                Property = Label.TextColorProperty,
                Value = new Binding(nameof(Change.MessageColor))
            });
            nameLabel.Triggers.Add(nameMessageTrigger);

            var nameNoMessageTrigger = new DataTrigger(typeof(Label))
            {
                Binding = new Binding(nameof(Change.ShowMessage)),
                Value = "false"
            };
            nameNoMessageTrigger.Setters.Add(new Setter
            {
                Property = Label.TextColorProperty,
                Value = new DynamicResource("CyritiaBlack")
            });
            nameLabel.Triggers.Add(nameNoMessageTrigger);

            root.Children.Add(nameLabel);

            // Star widths split the space 2:1 after the spacing. For example, a 305-wide row
            // leaves 300, giving the entry 200 and the choose box 100.
            var valueRow = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection(
                    new ColumnDefinition(new GridLength(2d, GridUnitType.Star)),
                    new ColumnDefinition(GridLength.Star)),
                ColumnSpacing = 5d
            };

            var valueBorder = new Border
            {
                Style = FindStyle("FrameShipmentChangeHeightRequest"),
                Padding = new Thickness(7d, 0d)
            };
            Grid.SetColumn(valueBorder, 0);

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

            // Same pattern as the name label, but the border falls back to CyritiaWhite when no
            // message is shown.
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
            valueEntry.SetBinding(Entry.TextProperty, nameof(Change.Value));
            // ReadOnly locks typing in the entry; it does not affect the choose box next to it.
            valueEntry.SetBinding(InputView.IsReadOnlyProperty, nameof(Change.ReadOnly));

            var valueGrid = new Grid();
            valueGrid.Children.Add(valueEntry);
            valueBorder.Content = valueGrid;
            valueRow.Children.Add(valueBorder);

            var chooseBorder = new Border
            {
                Style = FindStyle("FrameShipmentChangeHeightRequest")
            };
            Grid.SetColumn(chooseBorder, 1);

            var chooseTap = new TapGestureRecognizer();
            chooseTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(Change.OpenDropDownCommand));
            // The tap stays active when ReadOnly is true; the ReadOnly value is only handed to
            // OpenDropDownCommand as its parameter.
            chooseTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, nameof(Change.ReadOnly));
            chooseBorder.GestureRecognizers.Add(chooseTap);

            var chooseLabel = new Label
            {
                Text = ((IMarkupExtension<string>)new GetTerm { Tag = "Common_Choose" }).ProvideValue(null),
                VerticalOptions = LayoutOptions.Center,
                FontFamily = "Roboto",
                FontSize = 16d,
                Padding = new Thickness(11d, 0d)
            };

            var arrowLabel = new Label
            {
                Margin = new Thickness(0d, 0d, 15d, 0d),
                Text = "▼",
                FontSize = 14d,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center
            };
            // A dynamic resource lets the arrow colour follow later changes to the Gray2 resource.
            arrowLabel.SetDynamicResource(Label.TextColorProperty, "Gray2");

            // Both labels share the single cell of this grid; the arrow's End alignment and right
            // margin keep it at the right edge over the label.
            var chooseGrid = new Grid();
            chooseGrid.Children.Add(chooseLabel);
            chooseGrid.Children.Add(arrowLabel);
            chooseBorder.Content = chooseGrid;
            valueRow.Children.Add(chooseBorder);

            root.Children.Add(valueRow);

            var messageStack = new HorizontalStackLayout
            {
                Style = FindStyle("MessageStack")
            };
            messageStack.Children.Add(new Ellipse());

            var messageLabel = new Label
            {
                Style = FindStyle("LabelShipmentChangeMessage")
            };
            // The message text is always coloured by MessageColor, without a trigger.
            messageLabel.SetBinding(Label.TextColorProperty, nameof(Change.MessageColor));
            messageLabel.SetBinding(Label.TextProperty, nameof(Change.Message));
            messageStack.Children.Add(messageLabel);

            root.Children.Add(messageStack);

            return root;
        });
    }

    private Style FindStyle(string key)
    {
        // The `== true` comparison treats a missing Application.Current as not found. The page's
        // own resources win over the application's for the same key.
        if (Resources.TryGetValue(key, out var value) || Application.Current?.Resources.TryGetValue(key, out value) == true)
            return value as Style;
        // A null style leaves the control's Style unset, so a missing key does not throw.
        return null;
    }
}
