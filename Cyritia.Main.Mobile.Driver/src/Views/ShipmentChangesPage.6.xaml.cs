/*
 * Builds a MAUI page bound to a ShipmentChangesViewModel and defines, in code, the row template
 * for a list of Change items. Each row stacks a name label over a bordered value label. The name
 * label's colour is switched by triggers on the item's ShowMessage flag. Styles for the row are
 * looked up through GetResource, which checks the page's resources before the application's.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Controls.Xaml;
using Cyritia.Main.Mobile.Driver.Models;
using Cyritia.Main.Mobile.Driver.ViewModels;

namespace Cyritia.Main.Mobile.Driver.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShipmentChangesPage : ContentPage
    {
        public ShipmentChangesPage(ShipmentChangesViewModel vm)
        {
            InitializeComponent();
            // Set after InitializeComponent, so bindings declared in the XAML resolve against the
            // view model.
            BindingContext = vm;
        }

        private DataTemplate CreateChangeTemplate()
        {
            // The factory runs once per realised item, so every row gets its own labels and
            // triggers, and bare binding paths resolve against that row's Change.
            return new DataTemplate(() =>
            {
                var nameLabel = new Label
                {
                    Style = GetResource("LabelShipmentChange") as Style
                };
                nameLabel.SetBinding(Label.TextProperty, nameof(Change.Name));

                // When ShowMessage is true, the text colour is bound to the item's MessageColor;
                // any other value leaves this trigger inactive.
                var messageTrigger = new DataTrigger(typeof(Label))
                {
                    Binding = new Binding(nameof(Change.ShowMessage)),
                    Value = true
                };
                messageTrigger.Setters.Add(new Setter
                {
                    Property = Label.TextColorProperty,
                    Value = new Binding(nameof(Change.MessageColor))
                });
                nameLabel.Triggers.Add(messageTrigger);

                // When ShowMessage is false, the colour falls back to the CyritiaBlack resource;
                // while neither trigger matches, the label keeps the colour from its style.
                var noMessageTrigger = new DataTrigger(typeof(Label))
                {
                    Binding = new Binding(nameof(Change.ShowMessage)),
                    Value = false
                };
                noMessageTrigger.Setters.Add(new Setter
                {
                    Property = Label.TextColorProperty,
                    Value = new DynamicResource("CyritiaBlack")
                });
                nameLabel.Triggers.Add(noMessageTrigger);

                var valueLabel = new Label
                {
                    FontSize = 16,
                    FontFamily = "Roboto",
                    HorizontalTextAlignment = TextAlignment.Start
                };
                valueLabel.SetBinding(Label.TextProperty, nameof(Change.Value));
                // This is a dynamic resource, so a later change to CyritiaBlack recolours labels
                // already shown.
                valueLabel.SetDynamicResource(Label.TextColorProperty, "CyritiaBlack");

                // The value label sits in a Grid inside a Border, so the border's style sets the
                // box around the value.
                var valueGrid = new Grid();
                valueGrid.Children.Add(valueLabel);

                var valueBorder = new Border
                {
                    Style = GetResource("FrameShipmentChangeHeightRequest") as Style,
                    Content = valueGrid
                };

                var layout = new VerticalStackLayout
                {
                    Style = GetResource("StacklayoutShipmentChange") as Style
                };
                layout.Children.Add(nameLabel);
                layout.Children.Add(valueBorder);

                return layout;
            });
        }

        /// <summary>
        /// Returns null when neither dictionary has the key, so the `as Style` casts yield null and
        /// no style is applied.
        /// </summary>
        private object GetResource(string key)
        {
            if (Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }
    }
}
