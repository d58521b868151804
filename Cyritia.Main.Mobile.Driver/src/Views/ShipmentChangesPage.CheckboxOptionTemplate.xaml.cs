/*
 * Builds the list-item template that shows each option as a labeled checkbox bound to the item's
 * ShownName, Checked and ReadOnly values, fetching its inverting converter from the page's
 * resources before the application's.
 */
using Microsoft.Maui.Controls;

namespace Cyritia.Main.Mobile.Driver.Views {
    public partial class ShipmentChangesPage : global::Microsoft.Maui.Controls.ContentPage {
        
        private DataTemplate CreateCheckboxOptionTemplate() {
            return new DataTemplate(() => {
                LabeledCheckbox checkbox = new LabeledCheckbox();
                checkbox.SetBinding(LabeledCheckbox.TextProperty, new Binding("ShownName"));
                checkbox.SetBinding(LabeledCheckbox.IsCheckedProperty, new Binding("Checked"));
                // With no resource under "InverseBool", the converter is null and ReadOnly binds
                // to IsEnabled unchanged.
                checkbox.SetBinding(VisualElement.IsEnabledProperty, new Binding("ReadOnly", converter: FindConverter("InverseBool")));
                return checkbox;
            });
        }
        
        private IValueConverter FindConverter(string key) {
            // A page-level entry wins over an application entry with the same key. A local match
            // that is not a converter returns null without checking the application.
            if (Resources != null && Resources.TryGetValue(key, out object local))
                return local as IValueConverter;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out object shared))
                return shared as IValueConverter;
            return null;
        }
    }
}
