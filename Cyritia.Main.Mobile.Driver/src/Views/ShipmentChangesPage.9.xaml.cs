/*
 * Builds in code the item template for one shipment change: a name label, a tappable bordered
 * value row with a trailing dot, and a message line below. The bound ShowMessage flag switches the
 * name color and the border stroke. When it is true, both take the bound MessageColor; when it is
 * false, they fall back to the CyritiaBlack and CyritiaWhite dynamic resources. Styles are fetched
 * by key through FindStaticStyle, which searches the page's resources before the application's and
 * throws if neither has the key.
 */
using Microsoft.Maui.Controls.Xaml;
using System.Collections.Generic;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Cyritia.Main.Mobile.Driver.Data.ServiceLayer;
using Cyritia.Main.Mobile.Driver.Helper;
using Cyritia.Main.Mobile.Driver.Models;
using Cyritia.Main.Mobile.Driver.Resources.Localizer;
using Cyritia.Main.Mobile.Driver.Services;
using Cyritia.Main.Mobile.Driver.ViewModels;

namespace Cyritia.Main.Mobile.Driver.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ShipmentChangesPage : ContentPage
{
    public ShipmentChangesPage()
    {
        InitializeComponent();
    }

    private DataTemplate CreateChangeTemplate()
    {
        // The factory runs once for each item the template realizes, so every item gets its own
        // controls and triggers. The bindings are property paths resolved against that item's
        // BindingContext, and nameof only supplies the names.
        return new DataTemplate(() =>
        {
            // FindStaticStyle runs inside the factory, so a missing style key throws when an item
            // is built, not when the template is created.
            var changeStack = new VerticalStackLayout
            {
                Style = FindStaticStyle("StacklayoutShipmentChange")
            };

            var nameLabel = new Label
            {
                Style = FindStaticStyle("LabelShipmentChange")
            };
            nameLabel.SetBinding(Label.TextProperty, nameof(Change.Name));

            // This trigger and the next cover the true and false states. If ShowMessage matches
            // neither, no setter applies and the label keeps the color its style gives it.
            var nameMessageTrigger = new DataTrigger(typeof(Label))
            {
                Binding = new Binding(nameof(Change.ShowMessage)),
                Value = true
            };
            // The setter's value is a Binding, so while the trigger is active the color follows
            // MessageColor as it changes.
            nameMessageTrigger.Setters.Add(new Setter
            {
                Property = Label.TextColorProperty,
                Value = new Binding(nameof(Change.MessageColor))
            });
            nameLabel.Triggers.Add(nameMessageTrigger);

            var nameNoMessageTrigger = new DataTrigger(typeof(Label))
            {
                Binding = new Binding(nameof(Change.ShowMessage)),
                Value = false
            };
            nameNoMessageTrigger.Setters.Add(new Setter
            {
                Property = Label.TextColorProperty,
                Value = new DynamicResource("CyritiaBlack")
            });
            nameLabel.Triggers.Add(nameNoMessageTrigger);

            changeStack.Children.Add(nameLabel);

            var valueBorder = new Border
            {
                Style = FindStaticStyle("FrameShipmentChangeHeightRequest")
            };

            var tapGesture = new TapGestureRecognizer();
            // Only the bordered value row reacts to taps. A tap runs the item's CustomCommand with
            // its ChangeViewModel as the parameter.
            tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, nameof(Change.CustomCommand));
            tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, nameof(Change.ChangeViewModel));
            valueBorder.GestureRecognizers.Add(tapGesture);

            var borderMessageTrigger = new DataTrigger(typeof(Border))
            {
                Binding = new Binding(nameof(Change.ShowMessage)),
                Value = true
            };
            borderMessageTrigger.Setters.Add(new Setter
            {
                Property = Border.StrokeProperty,
                Value = new Binding(nameof(Change.MessageColor))
            });
            valueBorder.Triggers.Add(borderMessageTrigger);

            var borderNoMessageTrigger = new DataTrigger(typeof(Border))
            {
                Binding = new Binding(nameof(Change.ShowMessage)),
                Value = false
            };
            borderNoMessageTrigger.Setters.Add(new Setter
            {
                Property = Border.StrokeProperty,
                Value = new DynamicResource("CyritiaWhite")
            });
            valueBorder.Triggers.Add(borderNoMessageTrigger);

            // No rows or columns are defined, so both labels share the single cell. The dot sits
            // over the value text, held at the right edge by End alignment and a 15-unit right
            // margin.
            var valueGrid = new Grid();

            var valueLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                FontSize = 16d,
                Padding = new Thickness(11d, 0d)
            };
            valueLabel.SetBinding(Label.TextProperty, nameof(Change.ShownValue));
            valueGrid.Children.Add(valueLabel);

            var dotLabel = new Label
            {
                Margin = new Thickness(0d, 0d, 15d, 0d),
                Text = "⬤",
                FontSize = 14d,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center
            };
            dotLabel.SetDynamicResource(Label.TextColorProperty, "Gray2");
            valueGrid.Children.Add(dotLabel);

            valueBorder.Content = valueGrid;
            changeStack.Children.Add(valueBorder);

            var messageStack = new HorizontalStackLayout
            {
                Style = FindStaticStyle("MessageStack")
            };
            messageStack.Children.Add(new Ellipse());

            var messageLabel = new Label
            {
                Style = FindStaticStyle("LabelShipmentChangeMessage")
            };
            // The message text takes MessageColor directly, with no trigger involved.
            messageLabel.SetBinding(Label.TextColorProperty, nameof(Change.MessageColor));
            messageLabel.SetBinding(Label.TextProperty, nameof(Change.Message));
            messageStack.Children.Add(messageLabel);

            changeStack.Children.Add(messageStack);

            return changeStack;
        });
    }

    private Style FindStaticStyle(string key)
    {
        // If the key holds something other than a Style, the cast yields null and that null is
        // returned without searching the application resources.
        if (Resources.TryGetValue(key, out var value))
            return value as Style;

        // The null check avoids a NullReferenceException when no application instance is set.
        if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
            return value as Style;

        throw new KeyNotFoundException($"StaticResource not found for key {key}");
    }
}
