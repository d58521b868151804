namespace Cyritia.Main.Mobile.Driver.Views;

/// <summary>
/// A picker over phone numbers or email addresses (ItemList), with the chosen one in
/// SelectedItem; hidden while there is nothing to pick.
/// </summary>
public class PhoneEmailButton : ContentView
{
    public static readonly BindableProperty ItemListProperty = BindableProperty.Create(nameof(ItemList), typeof(List<string>), typeof(PhoneEmailButton),
        propertyChanged: (b, o, n) => ((PhoneEmailButton)b).IsVisible = (n as List<string>)?.Count > 0);
    public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(string), typeof(PhoneEmailButton), null, BindingMode.TwoWay);

    public List<string> ItemList { get => (List<string>)GetValue(ItemListProperty); set => SetValue(ItemListProperty, value); }
    public string SelectedItem { get => (string)GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }

    public PhoneEmailButton()
    {
        IsVisible = false;
        var picker = new Picker();
        picker.SetBinding(Picker.ItemsSourceProperty, new Binding(nameof(ItemList), source: this));
        picker.SetBinding(Picker.SelectedItemProperty, new Binding(nameof(SelectedItem), BindingMode.TwoWay, source: this));
        Content = picker;
    }

    /// <summary>
    /// Splits a field holding several values (separated by ',', ';' or white space) into the
    /// distinct values, in their order.
    /// </summary>
    public static List<string> ParseDuplicateValues(string values) =>
        (values ?? "").Split([',', ';', ' ', '\n', '\r', '\t'], StringSplitOptions.RemoveEmptyEntries)
                      .Distinct(StringComparer.OrdinalIgnoreCase).ToList();
}
