/*
 * Builds one bottom-anchored panel (header, search entry and a scrolling stack of lists) over an
 * optional dim layer, all bound to the view's own properties. Lists come from two sources:
 * MenuLists, where every change triggers RebuildLists, and _sourceLists, rebuilt by
 * BuildFromItemsSource whenever ItemsSource is replaced. RebuildLists moves both into _lists,
 * declared ones first, and ApplySearch then filters each by SearchText and ItemLimit. IsOpen
 * drives visibility, OpenMenus membership, the CloseMenusMessage registration and the height cap.
 * TabSpace and ExtraTabSpace set the bottom padding. Dispose undoes the bookkeeping and empties
 * the containers.
 */
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Messaging;
using Cyritia.Main.Mobile.Driver.Messages;
using Cyritia.Main.Mobile.Driver.Models;

namespace Cyritia.Main.Mobile.Driver.Views.Menus;

/// <summary>
/// A menu that slides up from the bottom of a page: a title block, an optional search field and
/// the menu lists, either declared (MenuLists) or built from MenuListModels (ItemsSource). While
/// open it covers the page with a dimmed background when modal; the close button runs
/// CloseCommand, or closes the menu itself when there is none.
/// </summary>
[ContentProperty(nameof(MenuLists))]
public class BottomMenuView : ContentView, IDisposable
{
    public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(BottomMenuView), string.Empty);
    public static readonly BindableProperty SubTitleProperty = BindableProperty.Create(nameof(SubTitle), typeof(string), typeof(BottomMenuView), string.Empty);
    public static readonly BindableProperty TertiaryTitleProperty = BindableProperty.Create(nameof(TertiaryTitle), typeof(string), typeof(BottomMenuView), string.Empty);
    /// <summary>
    /// Two-way, so a close from inside writes back to the view model; the handler fires only when
    /// the value actually changes.
    /// </summary>
    public static readonly BindableProperty IsOpenProperty = BindableProperty.Create(nameof(IsOpen), typeof(bool), typeof(BottomMenuView), false, BindingMode.TwoWay, propertyChanged: (b, o, n) => ((BottomMenuView)b).OnIsOpenChanged((bool)n));
    public static readonly BindableProperty IsModalProperty = BindableProperty.Create(nameof(IsModal), typeof(bool), typeof(BottomMenuView), true);
    public static readonly BindableProperty CloseCommandProperty = BindableProperty.Create(nameof(CloseCommand), typeof(ICommand), typeof(BottomMenuView));
    public static readonly BindableProperty HideCloseProperty = BindableProperty.Create(nameof(HideClose), typeof(bool), typeof(BottomMenuView), false);
    public static readonly BindableProperty ExtraTabSpaceProperty = BindableProperty.Create(nameof(ExtraTabSpace), typeof(bool), typeof(BottomMenuView), false, propertyChanged: (b, o, n) => ((BottomMenuView)b).UpdateBottomSpace());
    /// <summary>
    /// Defaults to true, so the panel clears App.TabHeight unless a page turns this off.
    /// </summary>
    public static readonly BindableProperty TabSpaceProperty = BindableProperty.Create(nameof(TabSpace), typeof(bool), typeof(BottomMenuView), true, propertyChanged: (b, o, n) => ((BottomMenuView)b).UpdateBottomSpace());
    public static readonly BindableProperty ShowSearchProperty = BindableProperty.Create(nameof(ShowSearch), typeof(bool), typeof(BottomMenuView), false);
    /// <summary>
    /// Every keystroke in the search entry arrives here through the two-way binding and refilters
    /// all lists.
    /// </summary>
    public static readonly BindableProperty SearchTextProperty = BindableProperty.Create(nameof(SearchText), typeof(string), typeof(BottomMenuView), string.Empty, BindingMode.TwoWay, propertyChanged: (b, o, n) => ((BottomMenuView)b).ApplySearch());
    /// <summary>
    /// Only assigning a new ItemsSource rebuilds the lists; changes inside the same collection are
    /// not watched, so they do not.
    /// </summary>
    public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(BottomMenuView), propertyChanged: (b, o, n) => ((BottomMenuView)b).BuildFromItemsSource());
    public static readonly BindableProperty ItemLimitProperty = BindableProperty.Create(nameof(ItemLimit), typeof(int), typeof(BottomMenuView), 0, propertyChanged: (b, o, n) => ((BottomMenuView)b).ApplySearch());
    /// <summary>
    /// Also reapplied on each open, when the window height may differ.
    /// </summary>
    public static readonly BindableProperty HeightRatioProperty = BindableProperty.Create(nameof(HeightRatio), typeof(double), typeof(BottomMenuView), 0.0, propertyChanged: (b, o, n) => ((BottomMenuView)b).UpdateHeight());
    public static readonly BindableProperty KeyboardHeightMarginProperty = BindableProperty.Create(nameof(KeyboardHeightMargin), typeof(bool), typeof(BottomMenuView), true);
    public static readonly BindableProperty KeyboardSafeAreaProperty = BindableProperty.Create(nameof(KeyboardSafeArea), typeof(bool), typeof(BottomMenuView), true);
    public static readonly BindableProperty TranslateYSourceProperty = BindableProperty.Create(nameof(TranslateYSource), typeof(bool), typeof(BottomMenuView), false);

    public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
    public string SubTitle { get => (string)GetValue(SubTitleProperty); set => SetValue(SubTitleProperty, value); }
    public string TertiaryTitle { get => (string)GetValue(TertiaryTitleProperty); set => SetValue(TertiaryTitleProperty, value); }
    public bool IsOpen { get => (bool)GetValue(IsOpenProperty); set => SetValue(IsOpenProperty, value); }
    public bool IsModal { get => (bool)GetValue(IsModalProperty); set => SetValue(IsModalProperty, value); }
    public ICommand CloseCommand { get => (ICommand)GetValue(CloseCommandProperty); set => SetValue(CloseCommandProperty, value); }
    public bool HideClose { get => (bool)GetValue(HideCloseProperty); set => SetValue(HideCloseProperty, value); }
    public bool ExtraTabSpace { get => (bool)GetValue(ExtraTabSpaceProperty); set => SetValue(ExtraTabSpaceProperty, value); }
    public bool TabSpace { get => (bool)GetValue(TabSpaceProperty); set => SetValue(TabSpaceProperty, value); }
    public bool ShowSearch { get => (bool)GetValue(ShowSearchProperty); set => SetValue(ShowSearchProperty, value); }
    public string SearchText { get => (string)GetValue(SearchTextProperty); set => SetValue(SearchTextProperty, value); }
    public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }

    /// <summary>
    /// The most items each list shows at once; zero or less shows all.
    /// </summary>
    public int ItemLimit { get => (int)GetValue(ItemLimitProperty); set => SetValue(ItemLimitProperty, value); }

    /// <summary>
    /// Share of the window height the menu may take (0 to 1); zero lets it size to its content.
    /// </summary>
    public double HeightRatio { get => (double)GetValue(HeightRatioProperty); set => SetValue(HeightRatioProperty, value); }
    public bool KeyboardHeightMargin { get => (bool)GetValue(KeyboardHeightMarginProperty); set => SetValue(KeyboardHeightMarginProperty, value); }
    public bool KeyboardSafeArea { get => (bool)GetValue(KeyboardSafeAreaProperty); set => SetValue(KeyboardSafeAreaProperty, value); }
    public bool TranslateYSource { get => (bool)GetValue(TranslateYSourceProperty); set => SetValue(TranslateYSourceProperty, value); }

    /// <summary>
    /// The declared lists, shown before the lists built from ItemsSource.
    /// </summary>
    public ObservableCollection<MenuListView> MenuLists { get; } = [];

    /// <summary>
    /// The one container the panel shows; lists from both sources are moved into it.
    /// </summary>
    private readonly VerticalStackLayout _lists = new() { Spacing = 12 };
    /// <summary>
    /// Lists made from ItemsSource, thrown away and rebuilt on each new ItemsSource.
    /// </summary>
    private readonly List<MenuListView> _sourceLists = [];
    /// <summary>
    /// Kept as a field so padding and height cap can change after construction; it must exist
    /// before UpdateBottomSpace runs at the end of the constructor.
    /// </summary>
    private readonly Border _panel;

    public BottomMenuView()
    {
        IsVisible = false;

        var background = new BoxView();
        background.SetDynamicResource(BoxView.ColorProperty, "PopupBackgroundSemiTransparent");
        background.SetBinding(IsVisibleProperty, new Binding(nameof(IsModal), source: this));
        var backgroundTap = new TapGestureRecognizer();
        // Tapping the dimmed background closes the menu the same way the close button does, unless
        // HideClose is set.
        backgroundTap.Tapped += (_, _) => { if (!HideClose) Close(); };
        background.GestureRecognizers.Add(backgroundTap);

        var title = new Label { FontSize = 18, FontAttributes = FontAttributes.Bold };
        title.SetBinding(Label.TextProperty, new Binding(nameof(Title), source: this));
        title.SetDynamicResource(Label.TextColorProperty, "CyritiaBlack");
        var subTitle = new Label { FontSize = 14 };
        subTitle.SetBinding(Label.TextProperty, new Binding(nameof(SubTitle), source: this));
        subTitle.SetDynamicResource(Label.TextColorProperty, "CyritiaGray2");
        var tertiaryTitle = new Label { FontSize = 14 };
        tertiaryTitle.SetBinding(Label.TextProperty, new Binding(nameof(TertiaryTitle), source: this));
        tertiaryTitle.SetDynamicResource(Label.TextColorProperty, "CyritiaGray2");

        var closeButton = new Button { Text = "✕", BackgroundColor = Colors.Transparent, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Start, AutomationId = "BottomMenu_Close" };
        closeButton.SetDynamicResource(Button.TextColorProperty, "CyritiaBlack");
        closeButton.SetBinding(IsVisibleProperty, new Binding(nameof(HideClose), source: this, converter: new Converters.InverseBoolConverter()));
        closeButton.Clicked += (_, _) => Close();

        var header = new Grid { ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto) } };
        header.Add(new VerticalStackLayout { Children = { title, subTitle, tertiaryTitle } }, 0);
        header.Add(closeButton, 1);

        var search = new Entry { AutomationId = "BottomMenu_Search", Placeholder = CoreFunctionality.Util.GetLocalized("Common_Search") };
        search.SetBinding(Entry.TextProperty, new Binding(nameof(SearchText), source: this, mode: BindingMode.TwoWay));
        search.SetBinding(IsVisibleProperty, new Binding(nameof(ShowSearch), source: this));

        // Row 0 holds the header, row 1 the search entry, and row 2 the scrolling lists in the
        // star row.
        _panel = new Border
        {
            VerticalOptions = LayoutOptions.End,
            Padding = new Thickness(15, 10),
            StrokeThickness = 0,
            StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = new CornerRadius(12, 12, 0, 0) },
            Content = new Grid
            {
                RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Star) },
                Children = { header }
            }
        };
        var panelGrid = (Grid)_panel.Content;
        panelGrid.Add(search, 0, 1);
        // The lists scroll inside the panel, so the height cap from UpdateHeight limits the panel,
        // not the number of items.
        panelGrid.Add(new ScrollView { Content = _lists }, 0, 2);
        _panel.SetDynamicResource(BackgroundColorProperty, "CyritiaWhite");

        Content = new Grid { Children = { background, _panel } };

        // Any change to MenuLists (add, remove or replace) rebuilds the whole container from both
        // sources.
        MenuLists.CollectionChanged += (_, _) => RebuildLists();
        // Applies the default TabSpace padding, since property-changed handlers do not run for
        // default values.
        UpdateBottomSpace();
    }

    /// <summary>
    /// Runs CloseCommand, which is expected to clear the bound IsOpen; without one the menu closes
    /// itself.
    /// </summary>
    public void Close()
    {
        // When a CloseCommand can run, it replaces the self-close, and IsOpen stays true unless
        // the command clears it; unlike BottomPopup.Close, IsOpen is not cleared afterwards.
        if (CloseCommand?.CanExecute(null) == true)
            CloseCommand.Execute(null);
        else
            IsOpen = false;
    }

    /// <summary>
    /// Undoes the bookkeeping that OnIsOpenChanged sets up, so a disposed menu no longer receives
    /// CloseMenusMessage; IsOpen itself is left as it is.
    /// </summary>
    public void Dispose()
    {
        App.OpenMenus.Remove(this);
        WeakReferenceMessenger.Default.Unregister<CloseMenusMessage>(this);
        // Only _sourceLists and the shown container are emptied; MenuLists keeps its entries.
        _sourceLists.Clear();
        _lists.Clear();
    }

    private void OnIsOpenChanged(bool open)
    {
        IsVisible = open;
        if (open)
        {
            // Single entry and single registration, as in BottomPopup. On the message, the menu
            // runs Close and then also sets IsOpen to false, so it shuts even when CloseCommand
            // does not clear IsOpen.
            if (!App.OpenMenus.Contains(this))
                App.OpenMenus.Add(this);
            // The platform's back button closes open menus (CloseMenusMessage) before it leaves the page.
            if (!WeakReferenceMessenger.Default.IsRegistered<CloseMenusMessage>(this))
                WeakReferenceMessenger.Default.Register<BottomMenuView, CloseMenusMessage>(this, (menu, _) => { menu.Close(); menu.IsOpen = false; });
            // The cap is recomputed on each open because Window is null until the view is in a
            // window, and the window height may have changed.
            UpdateHeight();
        }
        else
        {
            // Both the OpenMenus entry and the registration are restored on the next open.
            App.OpenMenus.Remove(this);
            WeakReferenceMessenger.Default.Unregister<CloseMenusMessage>(this);
        }
    }

    /// <summary>
    /// Empties _lists and re-adds both sources in order, declared lists first, then applies the
    /// current search to every list.
    /// </summary>
    private void RebuildLists()
    {
        _lists.Clear();
        foreach (var list in MenuLists.Concat(_sourceLists))
        {
            // A view can have only one parent, so a list still held by another layout is detached
            // before being added here.
            if (list.Parent is Layout parent)
                parent.Remove(list);
            _lists.Add(list);
        }
        ApplySearch();
    }

    /// <summary>
    /// Builds one MenuListView per MenuListModel in ItemsSource. OfType skips entries of any other
    /// type, and a null ItemsSource or null MenuItems yields no lists or items.
    /// </summary>
    private void BuildFromItemsSource()
    {
        _sourceLists.Clear();
        foreach (var model in ItemsSource?.OfType<MenuListModel>() ?? [])
        {
            var list = new MenuListView { Title = model.Title, FontSize = model.FontSize, FontAttribute = model.FontAttribute };
            foreach (var item in model.MenuItems ?? [])
            {
                var view = new MenuItemView
                {
                    PrimaryText = item.PrimaryText,
                    SecondaryText = item.SecondaryText,
                    TertiaryText = item.TertiaryText,
                    Command = item.Command,
                    CommandParameter = item.CommandParameter
                };
                // Optional values are copied only when the model sets them, so unset ones keep the
                // MenuItemView's own defaults.
                if (item.FontSize is double size) view.FontSize = size;
                if (item.FontAttribute is FontAttributes attributes) view.FontAttribute = attributes;
                if (item.SecondaryFontAttribute is FontAttributes secondary) view.SecondaryFontAttribute = secondary;
                if (item.PrimaryTextLineBreak is LineBreakMode lineBreak) view.PrimaryTextLineBreak = lineBreak;
                if (item.IsEnabled is bool enabled) view.IsEnabled = enabled;
                list.MenuItems.Add(view);
            }
            _sourceLists.Add(list);
        }
        // Places the new lists after the declared ones and applies the current search and limit.
        RebuildLists();
    }

    /// <summary>
    /// Filters every list by the search text and the item limit.
    /// </summary>
    private void ApplySearch()
    {
        // Filtering happens inside each MenuListView. The resulting displayed count is stored as
        // LoadedItemsCount before AddListsToMenu redraws the list.
        foreach (var list in MenuLists.Concat(_sourceLists))
        {
            list.UpdateToBeDisplayed(SearchText, ItemLimit);
            list.LoadedItemsCount = list.MenuItemsDisplayed.Count;
            list.AddListsToMenu();
        }
    }

    private void UpdateBottomSpace()
    {
        // If App.TabHeight were 50 and App.TabHeightExtra 20, with both flags on, the bottom
        // padding would be 10 + 70 = 80.
        var bottom = (TabSpace ? App.TabHeight : 0) + (ExtraTabSpace ? App.TabHeightExtra : 0);
        _panel.Padding = new Thickness(15, 10, 15, 10 + bottom);
    }

    private void UpdateHeight()
    {
        var height = Window?.Height ?? 0;
        // Cap equals HeightRatio times window height, so 0.6 of an 800-high window gives 480. A
        // ratio of zero or less, or no window yet, removes the cap.
        _panel.MaximumHeightRequest = HeightRatio > 0 && height > 0 ? HeightRatio * height : double.PositiveInfinity;
    }
}
