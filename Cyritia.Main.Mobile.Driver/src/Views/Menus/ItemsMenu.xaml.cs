/*
 * Builds the bottom sheet menu for the items page in code and wires every entry to the page's view
 * model through bindings. The constructor sets up the sheet itself, attaches its binding context
 * to the nearest ancestor's ItemsViewModel context, and then fills MenuLists with six groups of
 * MenuItemView entries in display order. Static captions come from GetTermText, which runs the
 * GetTerm markup extension by hand with the small TermServiceProvider standing in for the service
 * provider it expects. Most entries share one IsEnabled binding on ManualSortingOn.
 */
using Microsoft.Maui.Controls.Xaml;
using Cyritia.Main.Mobile.Driver.ViewModels;

namespace Cyritia.Main.Mobile.Driver.Views.Menus;

/// <summary>
/// Bottom sheet whose entries open the profile, create orders, open settings, log out, select
/// items, refresh, toggle manual sorting, and open the sorter and filter menus.
/// </summary>
public class ItemsMenu : BottomMenuView
{
    public ItemsMenu()
    {
        // The sheet is modal and anchored to the bottom edge. Closing it runs the view model's
        // ToggleMenu, and MenuOpen drives whether it is open.
        IsModal = true;
        VerticalOptions = LayoutOptions.End;
        ExtraTabSpace = true;
        this.SetBinding(CloseCommandProperty, binding: new Binding(path: "ToggleMenu", mode: BindingMode.Default));
        this.SetBinding(IsOpenProperty, binding: new Binding(path: "MenuOpen"));
        // The three header lines come from the view model's Storage.PrimaryResource,
        // Storage.SecondaryResource and ResourceQueue.
        this.SetBinding(TitleProperty, binding: new Binding(path: "Storage.PrimaryResource"));
        this.SetBinding(SubTitleProperty, binding: new Binding(path: "Storage.SecondaryResource"));
        this.SetBinding(TertiaryTitleProperty, binding: new Binding(path: "ResourceQueue"));
        // The binding context is taken from the first ancestor whose binding context is an
        // ItemsViewModel. The path bindings set just above are resolved against that object once
        // it arrives.
        this.SetBinding(BindingContextProperty, binding: new Binding(path: ".", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, ancestorType: typeof(ItemsViewModel), ancestorLevel: 1)));
        MenuListView ItemsMenu_MenuListView_0 = new MenuListView();

        MenuItemView ItemsMenu_MenuItemView_1 = new MenuItemView();
        ItemsMenu_MenuItemView_1.SetBinding(MenuItemView.CommandProperty, new Binding(path: "OpenProfile"));
        ItemsMenu_MenuItemView_1.AutomationId = "ItemsPage_Menu_Profile";
        // GetTermText returns a plain string that SetValue stores once. Nothing in this
        // constructor updates the caption later.
        ItemsMenu_MenuItemView_1.SetValue(MenuItemView.PrimaryTextProperty, GetTermText(ItemsMenu_MenuItemView_1, "AppShell_Tab_Profile"));
        // The InverseBool lookup indexes Application.Current.Resources directly and casts the
        // result. That resource must already exist and be an IValueConverter when the menu is
        // constructed, or construction throws. The same applies to every other use of it below.
        ItemsMenu_MenuItemView_1.SetBinding(VisualElement.IsEnabledProperty, new Binding(path: "ManualSortingOn", converter: (Microsoft.Maui.Controls.IValueConverter)Application.Current.Resources["InverseBool"]));
        ItemsMenu_MenuListView_0.MenuItems.Add(ItemsMenu_MenuItemView_1);

        MenuLists.Add(ItemsMenu_MenuListView_0);

        MenuListView ItemsMenu_MenuListView_1 = new MenuListView();
        // The whole create-order group is hidden when CreateNewOrderPermission is false.
        ItemsMenu_MenuListView_1.SetBinding(VisualElement.IsVisibleProperty, new Binding(path: "CreateNewOrderPermission"));

        MenuItemView ItemsMenu_MenuItemView_2 = new MenuItemView();
        ItemsMenu_MenuItemView_2.SetBinding(MenuItemView.CommandProperty, new Binding(path: "CreateOrder"));
        ItemsMenu_MenuItemView_2.AutomationId = "ItemsPage_Menu_CreateOrder";
        ItemsMenu_MenuItemView_2.SetValue(MenuItemView.PrimaryTextProperty, GetTermText(ItemsMenu_MenuItemView_2, "ItemPage_Btn_CreateOrder"));
        ItemsMenu_MenuItemView_2.SetBinding(VisualElement.IsEnabledProperty, new Binding(path: "ManualSortingOn", converter: (Microsoft.Maui.Controls.IValueConverter)Application.Current.Resources["InverseBool"]));
        ItemsMenu_MenuListView_1.MenuItems.Add(ItemsMenu_MenuItemView_2);

        MenuLists.Add(ItemsMenu_MenuListView_1);

        // This group and the next two lay out their entries in a column. The profile, create-order
        // and sort/filter groups keep MenuListView's default orientation.
        MenuListView ItemsMenu_MenuListView_2 = new MenuListView
        {
            Orientation = Microsoft.Maui.Layouts.FlexDirection.Column
        };

        MenuItemView ItemsMenu_MenuItemView_3 = new MenuItemView();
        ItemsMenu_MenuItemView_3.SetBinding(MenuItemView.CommandProperty, new Binding(path: "OpenSettings"));
        ItemsMenu_MenuItemView_3.AutomationId = "ItemsPage_Menu_Settings";
        ItemsMenu_MenuItemView_3.SetValue(MenuItemView.PrimaryTextProperty, GetTermText(ItemsMenu_MenuItemView_3, "Login_Btn_Settings"));
        ItemsMenu_MenuItemView_3.SetBinding(VisualElement.IsEnabledProperty, new Binding(path: "ManualSortingOn", converter: (Microsoft.Maui.Controls.IValueConverter)Application.Current.Resources["InverseBool"]));
        ItemsMenu_MenuListView_2.MenuItems.Add(ItemsMenu_MenuItemView_3);

        // Logout is the only entry in this group without the ManualSortingOn binding, so its
        // enabled state does not follow manual sorting.
        MenuItemView ItemsMenu_MenuItemView_4 = new MenuItemView();
        ItemsMenu_MenuItemView_4.SetBinding(MenuItemView.CommandProperty, new Binding(path: "Logout"));
        ItemsMenu_MenuItemView_4.AutomationId = "ItemsPage_Menu_Logout";
        ItemsMenu_MenuItemView_4.SetValue(MenuItemView.PrimaryTextProperty, GetTermText(ItemsMenu_MenuItemView_4, "Common_Logout"));
        ItemsMenu_MenuListView_2.MenuItems.Add(ItemsMenu_MenuItemView_4);

        MenuLists.Add(ItemsMenu_MenuListView_2);

        MenuListView ItemsMenu_MenuListView_3 = new MenuListView
        {
            Orientation = Microsoft.Maui.Layouts.FlexDirection.Column
        };

        MenuItemView ItemsMenu_MenuItemView_5 = new MenuItemView();
        ItemsMenu_MenuItemView_5.SetBinding(MenuItemView.CommandProperty, new Binding(path: "ToggleSelecting"));
        // Select mode is gated by two separate view model values: CanStartSelectMode enables the
        // entry and SelectPermission shows it.
        ItemsMenu_MenuItemView_5.SetBinding(VisualElement.IsEnabledProperty, new Binding(path: "CanStartSelectMode"));
        ItemsMenu_MenuItemView_5.SetBinding(VisualElement.IsVisibleProperty, new Binding(path: "SelectPermission"));
        ItemsMenu_MenuItemView_5.AutomationId = "ItemsPage_Menu_Select";
        ItemsMenu_MenuItemView_5.SetValue(MenuItemView.PrimaryTextProperty, GetTermText(ItemsMenu_MenuItemView_5, "ItemPage_Menu_Select"));
        ItemsMenu_MenuListView_3.MenuItems.Add(ItemsMenu_MenuItemView_5);

        MenuItemView ItemsMenu_MenuItemView_6 = new MenuItemView();
        ItemsMenu_MenuItemView_6.SetBinding(MenuItemView.CommandProperty, new Binding(path: "ForceFullSyncCommand"));
        // The command parameter is the application resource keyed "True", passed to
        // ForceFullSyncCommand each time refresh is tapped. Refresh is enabled by RefreshAllowed,
        // not by the ManualSortingOn binding.
        ItemsMenu_MenuItemView_6.SetValue(MenuItemView.CommandParameterProperty, Application.Current.Resources["True"]);
        ItemsMenu_MenuItemView_6.SetBinding(VisualElement.IsEnabledProperty, new Binding(path: "RefreshAllowed"));
        ItemsMenu_MenuItemView_6.AutomationId = "ItemsPage_Menu_Refresh";
        ItemsMenu_MenuItemView_6.SetValue(MenuItemView.PrimaryTextProperty, GetTermText(ItemsMenu_MenuItemView_6, "Common_Refresh"));
        ItemsMenu_MenuListView_3.MenuItems.Add(ItemsMenu_MenuItemView_6);

        MenuLists.Add(ItemsMenu_MenuListView_3);

        MenuListView ItemsMenu_MenuListView_4 = new MenuListView
        {
            Orientation = Microsoft.Maui.Layouts.FlexDirection.Column
        };

        MenuItemView ItemsMenu_MenuItemView_7 = new MenuItemView();
        ItemsMenu_MenuItemView_7.SetBinding(MenuItemView.CommandProperty, new Binding(path: "ToggleManualSorting"));
        // The manual sorting entry takes both of its texts from bindings (ManualSortLabel,
        // ManualSortDescription) rather than from GetTermText. It is also the only sorting entry
        // not tied to ManualSortingOn, so it stays usable while manual sorting is on.
        ItemsMenu_MenuItemView_7.SetBinding(VisualElement.IsEnabledProperty, new Binding(path: "ManualSortingAllowed"));
        ItemsMenu_MenuItemView_7.SetBinding(VisualElement.IsVisibleProperty, new Binding(path: "SortPermission"));
        ItemsMenu_MenuItemView_7.SetBinding(MenuItemView.PrimaryTextProperty, new Binding(path: "ManualSortLabel"));
        ItemsMenu_MenuItemView_7.SetBinding(MenuItemView.SecondaryTextProperty, new Binding(path: "ManualSortDescription"));
        ItemsMenu_MenuListView_4.MenuItems.Add(ItemsMenu_MenuItemView_7);

        MenuLists.Add(ItemsMenu_MenuListView_4);

        MenuListView ItemsMenu_MenuListView_5 = new MenuListView();

        MenuItemView ItemsMenu_MenuItemView_8 = new MenuItemView();
        ItemsMenu_MenuItemView_8.SetBinding(MenuItemView.CommandProperty, new Binding(path: "ToggleSorterMenu"));
        ItemsMenu_MenuItemView_8.AutomationId = "ItemsPage_Menu_Sort";
        ItemsMenu_MenuItemView_8.SetValue(MenuItemView.PrimaryTextProperty, GetTermText(ItemsMenu_MenuItemView_8, "ItemPage_Menu_Sort"));
        // Below the localized "Sort" caption, the secondary and tertiary lines show the active
        // sorter's name and its direction.
        ItemsMenu_MenuItemView_8.SetBinding(MenuItemView.SecondaryTextProperty, new Binding(path: "ActiveSorterName"));
        ItemsMenu_MenuItemView_8.SetBinding(MenuItemView.TertiaryTextProperty, new Binding(path: "SorterDirection"));
        ItemsMenu_MenuItemView_8.SetBinding(VisualElement.IsEnabledProperty, new Binding(path: "ManualSortingOn", converter: (Microsoft.Maui.Controls.IValueConverter)Application.Current.Resources["InverseBool"]));
        // Both the sort and filter entries are hidden unless their permission flags are true, and
        // are disabled through the same ManualSortingOn binding as the other entries.
        ItemsMenu_MenuItemView_8.SetBinding(VisualElement.IsVisibleProperty, new Binding(path: "SortPermission"));
        ItemsMenu_MenuListView_5.MenuItems.Add(ItemsMenu_MenuItemView_8);

        MenuItemView ItemsMenu_MenuItemView_9 = new MenuItemView();
        ItemsMenu_MenuItemView_9.SetBinding(MenuItemView.CommandProperty, new Binding(path: "ToggleFilterMenu"));
        ItemsMenu_MenuItemView_9.AutomationId = "ItemsPage_Menu_Filter";
        ItemsMenu_MenuItemView_9.SetValue(MenuItemView.PrimaryTextProperty, GetTermText(ItemsMenu_MenuItemView_9, "ItemPage_Menu_Filter"));
        ItemsMenu_MenuItemView_9.SetBinding(MenuItemView.SecondaryTextProperty, new Binding(path: "ActiveFilterName"));
        ItemsMenu_MenuItemView_9.SetBinding(VisualElement.IsEnabledProperty, new Binding(path: "ManualSortingOn", converter: (Microsoft.Maui.Controls.IValueConverter)Application.Current.Resources["InverseBool"]));
        ItemsMenu_MenuItemView_9.SetBinding(VisualElement.IsVisibleProperty, new Binding(path: "FilterPermission"));
        ItemsMenu_MenuListView_5.MenuItems.Add(ItemsMenu_MenuItemView_9);

        MenuLists.Add(ItemsMenu_MenuListView_5);
    }

    /// <summary>
    /// Resolves a localized caption for tag by calling ProvideValue on a GetTerm extension. The
    /// provider built for it names target as the target object, PrimaryTextProperty as the target
    /// property and this menu as the root object. The target property is fixed to
    /// PrimaryTextProperty because every caller uses the result for primary text.
    /// </summary>
    private string GetTermText(MenuItemView target, string tag)
    {
        IMarkupExtension<string> term = new MarkupExtensions.GetTerm { Tag = tag };
        return term.ProvideValue(new TermServiceProvider(target, MenuItemView.PrimaryTextProperty, this));
    }

    /// <summary>
    /// Minimal service provider for GetTermText that carries the target object, target property and
    /// root object the markup extension may ask for.
    /// </summary>
    private sealed class TermServiceProvider : IServiceProvider, IProvideValueTarget, IRootObjectProvider
    {
        public TermServiceProvider(object targetObject, object targetProperty, object rootObject)
        {
            TargetObject = targetObject;
            TargetProperty = targetProperty;
            RootObject = rootObject;
        }

        public object TargetObject { get; }

        public object TargetProperty { get; }

        public object RootObject { get; }

        /// <summary>
        /// Only IProvideValueTarget and IRootObjectProvider are served, both by this same instance.
        /// A request for any other service type returns null, so the extension gets nothing for it.
        /// </summary>
        public object GetService(Type serviceType)
        {
            if (serviceType == typeof(IProvideValueTarget) || serviceType == typeof(IRootObjectProvider))
                return this;
            return null;
        }
    }
}
