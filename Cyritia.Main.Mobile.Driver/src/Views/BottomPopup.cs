/*
 * Lays out a bottom-anchored panel over an optional dimming layer, binding every label and button
 * to the popup's own properties; the page's binding context only feeds those properties.
 * Visibility follows IsOpen alone: OnIsOpenChanged shows or hides the view and joins or leaves
 * App.OpenMenus and the CloseMenusMessage registration. That message only sets IsOpen to false, so
 * it does not run CloseCommand. The done button runs DoneCommand and clears IsOpen. The extra
 * button shows only while ExtraCommand is set, and clicking it leaves the popup open.
 */
using System.Windows.Input;
using CommunityToolkit.Mvvm.Messaging;
using Cyritia.Main.Mobile.Driver.Messages;
using Cyritia.Main.Mobile.Driver.CoreFunctionality;

namespace Cyritia.Main.Mobile.Driver.Views;

/// <summary>
/// A message box that rises from the bottom of a page: a coloured bar, a title, a text, a done
/// button and an optional extra button. Done runs DoneCommand, close runs CloseCommand; either then
/// closes the popup (IsOpen, bound two-way, tells the view model).
/// </summary>
public class BottomPopup : ContentView
{
    public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(BottomPopup), string.Empty);
    public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(BottomPopup), string.Empty);
    /// <summary>
    /// Two-way, so closing from inside (done, close or message) writes false back to the bound
    /// property; its change handler is the only place that shows or hides the view.
    /// </summary>
    public static readonly BindableProperty IsOpenProperty = BindableProperty.Create(nameof(IsOpen), typeof(bool), typeof(BottomPopup), false, BindingMode.TwoWay, propertyChanged: (b, o, n) => ((BottomPopup)b).OnIsOpenChanged((bool)n));
    public static readonly BindableProperty IsModalProperty = BindableProperty.Create(nameof(IsModal), typeof(bool), typeof(BottomPopup), true);
    public static readonly BindableProperty HideCloseProperty = BindableProperty.Create(nameof(HideClose), typeof(bool), typeof(BottomPopup), false);
    public static readonly BindableProperty HighlightColorProperty = BindableProperty.Create(nameof(HighlightColor), typeof(Color), typeof(BottomPopup), Colors.Gray);
    public static readonly BindableProperty CloseCommandProperty = BindableProperty.Create(nameof(CloseCommand), typeof(ICommand), typeof(BottomPopup));
    public static readonly BindableProperty DoneCommandProperty = BindableProperty.Create(nameof(DoneCommand), typeof(ICommand), typeof(BottomPopup));
    /// <summary>
    /// The default text is looked up once, when the static fields are initialised, so it stays in
    /// the language active at that moment.
    /// </summary>
    public static readonly BindableProperty DoneCommandTextProperty = BindableProperty.Create(nameof(DoneCommandText), typeof(string), typeof(BottomPopup), Util.GetLocalized("Common_Ok"));
    public static readonly BindableProperty ExtraCommandProperty = BindableProperty.Create(nameof(ExtraCommand), typeof(ICommand), typeof(BottomPopup));
    public static readonly BindableProperty ExtraCommandTextProperty = BindableProperty.Create(nameof(ExtraCommandText), typeof(string), typeof(BottomPopup), string.Empty);

    public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
    public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
    public bool IsOpen { get => (bool)GetValue(IsOpenProperty); set => SetValue(IsOpenProperty, value); }
    public bool IsModal { get => (bool)GetValue(IsModalProperty); set => SetValue(IsModalProperty, value); }
    public bool HideClose { get => (bool)GetValue(HideCloseProperty); set => SetValue(HideCloseProperty, value); }
    public Color HighlightColor { get => (Color)GetValue(HighlightColorProperty); set => SetValue(HighlightColorProperty, value); }
    public ICommand CloseCommand { get => (ICommand)GetValue(CloseCommandProperty); set => SetValue(CloseCommandProperty, value); }
    public ICommand DoneCommand { get => (ICommand)GetValue(DoneCommandProperty); set => SetValue(DoneCommandProperty, value); }
    public string DoneCommandText { get => (string)GetValue(DoneCommandTextProperty); set => SetValue(DoneCommandTextProperty, value); }
    public ICommand ExtraCommand { get => (ICommand)GetValue(ExtraCommandProperty); set => SetValue(ExtraCommandProperty, value); }
    public string ExtraCommandText { get => (string)GetValue(ExtraCommandTextProperty); set => SetValue(ExtraCommandTextProperty, value); }

    public BottomPopup()
    {
        // IsOpen starts false, so the view stays hidden until IsOpen actually changes to true.
        IsVisible = false;

        var background = new BoxView();
        background.SetDynamicResource(BoxView.ColorProperty, "PopupBackgroundSemiTransparent");
        // The dim layer shows only when IsModal is set and has no tap handler, so tapping outside
        // the panel does not close this popup.
        background.SetBinding(IsVisibleProperty, new Binding(nameof(IsModal), source: this));

        var bar = new BoxView { HeightRequest = 6 };
        bar.SetBinding(BoxView.ColorProperty, new Binding(nameof(HighlightColor), source: this));

        var title = new Label { FontSize = 18, FontAttributes = FontAttributes.Bold };
        title.SetBinding(Label.TextProperty, new Binding(nameof(Title), source: this));
        title.SetDynamicResource(Label.TextColorProperty, "CyritiaBlack");
        var text = new Label { FontSize = 14 };
        text.SetBinding(Label.TextProperty, new Binding(nameof(Text), source: this));
        text.SetDynamicResource(Label.TextColorProperty, "CyritiaBlack");

        var close = new Button { Text = "✕", BackgroundColor = Colors.Transparent, HorizontalOptions = LayoutOptions.End, AutomationId = "Popup_Close" };
        close.SetDynamicResource(Button.TextColorProperty, "CyritiaBlack");
        close.SetBinding(IsVisibleProperty, new Binding(nameof(HideClose), source: this, converter: new Converters.InverseBoolConverter()));
        close.Clicked += (_, _) => Close();

        var done = new Button { AutomationId = "Popup_Done" };
        done.SetBinding(Button.TextProperty, new Binding(nameof(DoneCommandText), source: this));
        done.SetBinding(Button.CommandProperty, new Binding(nameof(DoneCommand), source: this));
        // Clicked clears IsOpen alongside the Command binding, so CloseCommand does not run on
        // this path.
        done.Clicked += (_, _) => IsOpen = false;
        var extra = new Button { AutomationId = "Popup_Extra" };
        extra.SetBinding(Button.TextProperty, new Binding(nameof(ExtraCommandText), source: this));
        extra.SetBinding(Button.CommandProperty, new Binding(nameof(ExtraCommand), source: this));
        // Visibility depends only on ExtraCommand being non-null; ExtraCommandText is not checked.
        extra.SetBinding(IsVisibleProperty, new Binding(nameof(ExtraCommand), source: this, converter: new IsNotNullConverter()));

        var header = new Grid { ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto) } };
        header.Add(title, 0);
        header.Add(close, 1);

        // Bottom padding adds App.TabHeight to keep the buttons clear of the tab bar; if TabHeight
        // were 50, the padding would be 60.
        var panel = new Border
        {
            VerticalOptions = LayoutOptions.End,
            StrokeThickness = 0,
            Padding = new Thickness(0, 0, 0, 10 + App.TabHeight),
            Content = new VerticalStackLayout
            {
                Spacing = 10,
                Children =
                {
                    bar,
                    new VerticalStackLayout { Padding = new Thickness(15, 0), Spacing = 10, Children = { header, text, done, extra } }
                }
            }
        };
        panel.SetDynamicResource(BackgroundColorProperty, "CyritiaWhite");

        // Both children share the grid's single cell, with the panel drawn over the dim layer and
        // pushed to the bottom by VerticalOptions End.
        Content = new Grid { Children = { background, panel } };
    }

    public void Show() => IsOpen = true;

    /// <summary>
    /// Runs CloseCommand, then closes the popup.
    /// </summary>
    public void Close()
    {
        // CloseCommand runs only when it exists and CanExecute returns true; the popup closes
        // either way.
        if (CloseCommand?.CanExecute(null) == true)
            CloseCommand.Execute(null);
        IsOpen = false;
    }

    private void OnIsOpenChanged(bool open)
    {
        IsVisible = open;
        // The Contains and IsRegistered checks keep a single entry and a single registration,
        // since WeakReferenceMessenger.Register throws when a recipient registers twice for one
        // message type.
        if (open && !App.OpenMenus.Contains(this))
        {
            App.OpenMenus.Add(this);
            // The platform's back button closes open menus (CloseMenusMessage) before it leaves the page.
            if (!WeakReferenceMessenger.Default.IsRegistered<CloseMenusMessage>(this))
                WeakReferenceMessenger.Default.Register<BottomPopup, CloseMenusMessage>(this, (popup, _) => popup.IsOpen = false);
        }
        else if (!open)
        {
            // Closing removes the popup from OpenMenus and stops it receiving CloseMenusMessage
            // until it opens again.
            App.OpenMenus.Remove(this);
            WeakReferenceMessenger.Default.Unregister<CloseMenusMessage>(this);
        }
    }

    /// <summary>
    /// Only usable one way: ConvertBack throws, so this converter must not sit on a two-way
    /// binding.
    /// </summary>
    private class IsNotNullConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => value != null;

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => throw new NotSupportedException();
    }
}
