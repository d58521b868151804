/*
 * A menu row control that exposes its texts, fonts, command, command parameter and primary-text
 * line-break mode as bindable properties. Property-changed callbacks hide the secondary and
 * tertiary labels whenever their text is null, empty or whitespace. Two public methods show or
 * hide the horizontal and middle separators. They queue that work through the view's Dispatcher,
 * so they can be called from any thread.
 */
using Microsoft.Maui.Controls.Shapes;
using static Cyritia.Main.Mobile.Driver.CoreFunctionality.Util;
using System.Windows.Input;

namespace Cyritia.Main.Mobile.Driver.Views.Menus;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class MenuItemView : ContentView
{
	public MenuItemView()
	{
		InitializeComponent();
    }

    #region BindableProperties
    /// <summary>
    /// Two-way by default, so a value written on the control flows back to a bound source without
    /// the binding asking for it. The same holds for the secondary and tertiary texts.
    /// </summary>
    public static readonly BindableProperty PrimaryTextProperty =
            BindableProperty.Create(
                "PrimaryText",
                typeof(string),
                typeof(MenuItemView),
                defaultValue: string.Empty,
                defaultBindingMode: BindingMode.TwoWay);

    public static readonly BindableProperty FontSizeProperty =
        BindableProperty.Create(
            "FontSize",
            typeof(double),
            typeof(MenuItemView),
            defaultValue: 16.0);

    public static readonly BindableProperty FontAttributeProperty =
        BindableProperty.Create(
                "FontAttribute",
                typeof(FontAttributes),
                typeof(MenuItemView),
                defaultValue: FontAttributes.None);

    /// <summary>
    /// The callback runs only when the stored value actually changes. Setting the same text twice
    /// does not recompute the label's visibility.
    /// </summary>
    public static readonly BindableProperty SecondaryTextProperty =
            BindableProperty.Create(
                "SecondaryText",
                typeof(string),
                typeof(MenuItemView),
                defaultValue: string.Empty,
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: OnSecondaryTextChanged);

    public static readonly BindableProperty SecondaryFontAttributeProperty =
            BindableProperty.Create(
                "SecondaryFontAttribute",
                typeof(FontAttributes),
                typeof(MenuItemView),
                defaultValue: FontAttributes.None);

    public static readonly BindableProperty TertiaryTextProperty =
        BindableProperty.Create(
            "TertiaryText",
            typeof(string),
            typeof(MenuItemView),
            defaultValue: string.Empty,
            defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: OnTertiaryTextChanged);

    /// <summary>
    /// Null by default, which means the row has no command until one is bound or assigned.
    /// </summary>
    public static readonly BindableProperty CommandProperty =
    BindableProperty.Create(
        "Command",
        typeof(ICommand),
        typeof(MenuItemView),
        defaultValue: null);

    public static readonly BindableProperty CommandParameterProperty =
    BindableProperty.Create(
        "CommandParameter",
        typeof(object),
        typeof(MenuItemView),
        defaultValue: null);

    public static readonly BindableProperty PrimaryTextLineBreakProperty =
    BindableProperty.Create(
        "PrimaryTextLineBreak",
        typeof(LineBreakMode),
        typeof(MenuItemView),
        defaultValue: LineBreakMode.TailTruncation);

    /// <summary>
    /// Runs after the new value is stored, so ShowSecondaryText already sees it. For example, "Due
    /// today" makes the label visible, while "   " or null hides it.
    /// </summary>
    private static void OnSecondaryTextChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var control = (MenuItemView)bindable;
        control.SecondaryLabel.IsVisible = control.ShowSecondaryText;
    }

    /// <summary>
    /// Mirrors the secondary callback for the tertiary label, using the same non-whitespace test.
    /// </summary>
    private static void OnTertiaryTextChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var control = (MenuItemView)bindable;
        control.TertiaryLabel.IsVisible = control.ShowTertiaryText;
    }
    #endregion

    #region Binded Properties
    public string PrimaryText
    {
        get { return (string)GetValue(PrimaryTextProperty); }
        set { SetValue(PrimaryTextProperty, value); }
    }

    public double FontSize
    {
        get { return (double)GetValue(FontSizeProperty); }
        set { SetValue(FontSizeProperty, value); }
    }

    public FontAttributes FontAttribute
    {
        get { return (FontAttributes)GetValue(FontAttributeProperty); }
        set { SetValue(FontAttributeProperty, value); }
    }



    public string SecondaryText
    {
        get { return (string)GetValue(SecondaryTextProperty); }
        set { SetValue(SecondaryTextProperty, value); }
    }

    public FontAttributes SecondaryFontAttribute
    {
        get { return (FontAttributes)GetValue(SecondaryFontAttributeProperty); }
        set { SetValue(SecondaryFontAttributeProperty, value); }
    }


    public string TertiaryText
    {
        get { return (string)GetValue(TertiaryTextProperty); }
        set { SetValue(TertiaryTextProperty, value); }
    }

    public ICommand Command
    {
        get { return (ICommand)GetValue(CommandProperty); }
        set { SetValue(CommandProperty, value); }
    }
    public object CommandParameter
    {
        get { return GetValue(CommandParameterProperty); }
        set { SetValue(CommandParameterProperty, value); }
    }

    public LineBreakMode PrimaryTextLineBreak
    {
        get { return (LineBreakMode)GetValue(PrimaryTextLineBreakProperty); }
        set { SetValue(PrimaryTextLineBreakProperty, value); }
    }

    /// <summary>
    /// Derived from SecondaryText on every read and raises no change notification of its own, so a
    /// binding to it will not refresh. Visibility is kept in step only by the property-changed
    /// callback.
    /// </summary>
    public bool ShowSecondaryText
    {
        get
        {
            return !string.IsNullOrWhiteSpace((string)GetValue(SecondaryTextProperty));
        }
    }

    public bool ShowTertiaryText
    {
        get
        {
            return !string.IsNullOrWhiteSpace((string)GetValue(TertiaryTextProperty));
        }
    }

    #endregion

    #region Public Methods
    /// <summary>
    /// Work is queued on the dispatcher, so the change appears after this method returns, not
    /// during it. Row 1 of the grid is collapsed to height 0 when hidden, so the separator takes no
    /// space; when shown it gets 1.5. The grid must have at least two row definitions, or the index
    /// throws. The colour is set on every call, whether the separator is shown or hidden.
    /// </summary>
    public void UpdateSeparator(bool visible)
    {
        Dispatcher.Dispatch(() =>
        {
            Separator.IsVisible = visible;
            MenuItemGrid.RowDefinitions[1].Height = visible ? 1.5 : 0;
            Separator.BackgroundColor = CyritiaColors.GrayNegative1_5;
        });
    }

    /// <summary>
    /// Only toggles visibility of the middle separator; unlike UpdateSeparator, it changes no row
    /// height or colour, so any space it reserves in the layout stays.
    /// </summary>
    public void UpdateVerticalSeparator(bool visible)
    {
        Dispatcher.Dispatch(() =>
        {
            MiddleSeparator.IsVisible = visible;
        });
    }
    #endregion
}
