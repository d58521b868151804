namespace Cyritia.Main.Mobile.Driver.Views;

/// <summary>
/// The stop number of an item's next address, shown under the status indicator of a summary row
/// (row 1, column 0 of ItemWidget); hidden while the item has none.
/// </summary>
public class AddressIndexBadge : ContentView
{
    public AddressIndexBadge()
    {
        Grid.SetRow(this, 1);
        var label = new Label { FontSize = 10, HorizontalTextAlignment = TextAlignment.Center };
        label.SetBinding(Label.TextProperty, new Binding(nameof(Models.Item.CurrentStatusAddressIndex)));
        label.SetDynamicResource(Label.TextColorProperty, "CyritiaGray2");
        SetBinding(IsVisibleProperty, new Binding(nameof(Models.Item.CurrentStatusAddressIndex), converter: new Converters.StringNotNullOrEmptyConverter()));
        Content = label;
    }
}
