/*
 * A tappable view whose XAML layout binds to its Enabled, IsChecked, Text, CheckedText, Command
 * and ImageSource properties. ShownText is computed from IsChecked, Text and CheckedText. Each of
 * these three raises a ShownText change notification both from its property-changed callback and
 * from its setter, so bindings on ShownText refresh however the value is set.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;

namespace Cyritia.Main.Mobile.Driver.Views;

public partial class LargeFrameButton : ContentView
{
    [SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "Calling method")]
    private static void TextPropertyChanged(BindableObject bindable, object oldvalue, object newvalue)
    {
        // The type test skips any bindable that is not a LargeFrameButton.
        if (bindable is LargeFrameButton button)
        {
            button.OnPropertyChanged(nameof(ShownText));
        }
    }

    /// <summary>
    /// The default is true, so the button starts enabled unless a binding or setter changes it.
    /// </summary>
    public static readonly BindableProperty EnabledProperty = BindableProperty.Create(
        nameof(Enabled),
        typeof(bool),
        typeof(LargeFrameButton),
        true,
        BindingMode.OneWay);

    public bool Enabled
    {
        get => (bool)GetValue(EnabledProperty);
        set => SetValue(EnabledProperty, value);
    }

    /// <summary>
    /// TwoWay by default, so a change made on the control flows back to the bound source.
    /// </summary>
    public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(
        nameof(IsChecked),
        typeof(bool),
        typeof(LargeFrameButton),
        defaultValue: false,
        defaultBindingMode: BindingMode.TwoWay,
        propertyChanged: TextPropertyChanged);

    public bool IsChecked
    {
        get => (bool)GetValue(IsCheckedProperty);
        set
        {
            SetValue(IsCheckedProperty, value);
            // Bindings call SetValue directly and skip this setter, so the callback covers them. A
            // change set from code therefore notifies ShownText twice.
            OnPropertyChanged(nameof(ShownText));
        }
    }

    public static readonly BindableProperty TextProperty = BindableProperty.Create(
        nameof(Text),
        typeof(string),
        typeof(LargeFrameButton),
        default(string),
        propertyChanged: TextPropertyChanged);

    public string Text
    {
        get => (string)GetValue(TextProperty);
        set
        {
            SetValue(TextProperty, value);
            OnPropertyChanged(nameof(ShownText));
        }
    }

    public static readonly BindableProperty CheckedTextProperty = BindableProperty.Create(
        nameof(CheckedText),
        typeof(string),
        typeof(LargeFrameButton),
        default(string),
        propertyChanged: TextPropertyChanged);

    public string CheckedText
    {
        get => (string)GetValue(CheckedTextProperty);
        set
        {
            SetValue(CheckedTextProperty, value);
            OnPropertyChanged(nameof(ShownText));
        }
    }

    public static readonly BindableProperty CommandProperty = BindableProperty.Create(
        nameof(Command),
        typeof(ICommand),
        typeof(LargeFrameButton),
        default(ICommand));

    public ICommand Command
    {
        get => (ICommand)GetValue(CommandProperty);
        set => SetValue(CommandProperty, value);
    }

    public static readonly BindableProperty ImageSourceProperty = BindableProperty.Create(
        nameof(ImageSource),
        typeof(ImageSource),
        typeof(LargeFrameButton));

    public ImageSource ImageSource
    {
        get => (ImageSource)GetValue(ImageSourceProperty);
        set => SetValue(ImageSourceProperty, value);
    }

    /// <summary>
    /// With IsChecked true, CheckedText "On" and Text "Off", the result is "On". If CheckedText is
    /// unset while checked, the result is null.
    /// </summary>
    public string ShownText => IsChecked ? CheckedText : Text;

    public LargeFrameButton()
    {
        InitializeComponent();
    }
}
