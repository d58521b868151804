/*
 * A MAUI view that keeps a bindable collection of menu item views and lays them out in an inner
 * layout, with a search filter and separators. Each item added to MenuItems is appended to
 * MenuItemsDisplayed and shown at once through the collection-changed handler. UpdateToBeDisplayed
 * replaces MenuItemsDisplayed with a filtered, limited list, and AddListsToMenu then rebuilds the
 * layout from it. AddListsToMenu shows at most LoadedItemsCount items, so callers must set that
 * count for anything to appear.
 */
using Microsoft.Extensions.Logging;
using System.Collections.ObjectModel;
using Microsoft.Maui.Layouts;

namespace Cyritia.Main.Mobile.Driver.Views.Menus;

[XamlCompilation(XamlCompilationOptions.Compile)]
[ContentProperty(nameof(MenuItems))]
public partial class MenuListView : ContentView
{
    public static readonly BindableProperty MenuItemsProperty = BindableProperty.Create(nameof(MenuItems), typeof(ObservableCollection<ContentView>), typeof(MenuListView), new ObservableCollection<ContentView>(), BindingMode.TwoWay);
    public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(MenuListView), "", BindingMode.TwoWay);
    public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(FlexDirection), typeof(MenuListView), FlexDirection.Row, BindingMode.TwoWay);
    public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(MenuListView), 16.0, BindingMode.TwoWay);
    public static readonly BindableProperty FontAttributeProperty = BindableProperty.Create(nameof(FontAttribute), typeof(FontAttributes), typeof(MenuListView), FontAttributes.Bold, BindingMode.TwoWay);

    /// <summary>
    /// Caps how many entries of MenuItemsDisplayed AddListsToMenu draws; at 0 it draws none.
    /// </summary>
    public int LoadedItemsCount = 0;
    public List<ContentView> MenuItemsDisplayed { get; set; } = [];

    public MenuListView()
    {
        this.InitializeComponent();
        // The handler is attached to the collection assigned here; a collection assigned to
        // MenuItems later is not subscribed.
        MenuItems = [];
        MenuItems.CollectionChanged += OnMenuItemsCollectionChanged;
    }

    public ObservableCollection<ContentView> MenuItems
    {
        get { return (ObservableCollection<ContentView>)GetValue(MenuItemsProperty); }
        set { SetValue(MenuItemsProperty, value); }
    }

    public string Title {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public FlexDirection Orientation {
        get => (FlexDirection)GetValue(OrientationProperty);
        set => SetValue(OrientationProperty, value);
    }

    public double FontSize {
        get => (double)GetValue(FontSizeProperty);
        set => SetValue(FontSizeProperty, value);
    }

    public FontAttributes FontAttribute {
        get => (FontAttributes)GetValue(FontAttributeProperty);
        set => SetValue(FontAttributeProperty, value);
    }

    /// <summary>
    /// Built anew on each read, so callers get a snapshot rather than the live children.
    /// </summary>
    public List<IView> ContentStackLayoutList => [.. ContentStackLayout.Children];

    public bool ItemsExist {
        get {
            return MenuItems.Count > 0;
        }
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();

        foreach(var item in MenuItems)
        {
            // Only items whose context has a different type get this view's context; an item
            // already holding a same-typed object keeps it, and null on both sides counts as a
            // match.
            if (item.BindingContext?.GetType() != BindingContext?.GetType())
                item.BindingContext = BindingContext;
        }

        OnPropertyChanged(nameof(ItemsExist));
    }

    private void OnMenuItemsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        // Only the first entry of NewItems is handled, and removals or resets leave the layout
        // unchanged.
        if(e.NewItems is not null && e.NewItems.Count > 0 && e.NewItems[0] is ContentView newItem)
        {
            MenuItemsDisplayed.Add((ContentView)e.NewItems[0]);

            AddMenuItem(newItem);

            OnPropertyChanged(nameof(ItemsExist));
        }
    }

    public void UpdateToBeDisplayed(string? searchText, int itemLimit)
    {
        var lowerSearch = searchText?.ToLower();

        // Matching is case-insensitive through ToLower on both sides, so "Ab" matches a
        // PrimaryText of "cab". With a non-blank search, items that are not MenuItemView never
        // match; a null or whitespace search keeps every item.
        var items = MenuItems.Where(item =>
        {
            if (!string.IsNullOrWhiteSpace(lowerSearch))
            {
                if(item is MenuItemView menuItemView)
                    return ((menuItemView.PrimaryText?.ToLower().Contains(lowerSearch) ?? false) || (menuItemView.SecondaryText?.ToLower().Contains(lowerSearch) ?? false) || (menuItemView.TertiaryText?.ToLower().Contains(lowerSearch) ?? false));

                return false;
            } else
            {
                return true;
            }
        });

        // A limit of 0 or less means no limit; with 10 matches and a limit of 3, the first 3 in
        // MenuItems order are kept.
        if (itemLimit > 0) MenuItemsDisplayed = items.Take(itemLimit).ToList();
        else MenuItemsDisplayed = items.ToList();
    }

    public void AddMenuItem(ContentView newItem)
    {
        ContentStackLayout.Children.Add(newItem);
        AddPotentialLine(newItem);
    }

    public void AddListsToMenu()
    {
        // Clearing and refilling run together in one dispatched callback, so the layout is rebuilt
        // as a single step.
        Dispatcher.Dispatch(() =>
        {
            ContentStackLayout.Clear();

            for(int i = 0; i < Math.Min(MenuItemsDisplayed.Count, LoadedItemsCount); i++)
            {
                ContentView item = MenuItemsDisplayed[i];

                // A view can have only one parent, so it is detached from any current layout
                // before being added here.
                if (item?.Parent is Layout parent)
                {
                    parent.Remove(item);
                }

                ContentStackLayout.Add(item);

                AddPotentialLine(item);
            }
        });
    }

    public void AddPotentialLine(ContentView menuItem)
    {
        if (menuItem is MenuItemView menuItemView)
        {
            // The horizontal line shows unless the orientation is Column or the item is the last
            // visible displayed item. The vertical line shows unless it is Row or the item is the
            // first visible one, so in Row only horizontal lines appear.
            menuItemView.UpdateSeparator(Orientation != FlexDirection.Column && menuItem != MenuItemsDisplayed.LastOrDefault(x => x.IsVisible is true));

            menuItemView.UpdateVerticalSeparator(Orientation != FlexDirection.Row && menuItem != MenuItemsDisplayed.FirstOrDefault(x => x.IsVisible is true));
        }
    }
}
