/*
 * Pairs a CheckBox and a Label in a horizontal stack, both bound to this view's own Text and
 * IsChecked, so the outer binding context only feeds those two properties.
 */
namespace Cyritia.Main.Mobile.Driver.Views;

/// <summary>
/// A check box with its text beside it; tapping the text toggles the box too.
/// </summary>
public class LabeledCheckbox : ContentView
{
    public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(LabeledCheckbox), string.Empty);
    /// <summary>
    /// IsChecked defaults to two-way, so a toggle from the box or from the label reaches a bound
    /// view-model property without setting Mode.
    /// </summary>
    public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(nameof(IsChecked), typeof(bool), typeof(LabeledCheckbox), false, BindingMode.TwoWay);

    public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
    public bool IsChecked { get => (bool)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }

    public LabeledCheckbox()
    {
        var box = new CheckBox();
        // The two-way binding keeps the box and IsChecked in step both ways; a label tap writes
        // IsChecked, and the box follows.
        box.SetBinding(CheckBox.IsCheckedProperty, new Binding(nameof(IsChecked), BindingMode.TwoWay, source: this));
        var label = new Label { VerticalTextAlignment = TextAlignment.Center };
        label.SetBinding(Label.TextProperty, new Binding(nameof(Text), source: this));
        label.SetDynamicResource(Label.TextColorProperty, "CyritiaBlack");
        var tap = new TapGestureRecognizer();
        tap.Tapped += (_, _) => IsChecked = !IsChecked;
        label.GestureRecognizers.Add(tap);
        Content = new HorizontalStackLayout { Children = { box, label } };
    }
}
