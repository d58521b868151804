/*
 * Builds the item list page. The constructor creates the main CollectionView in code, binds it to
 * the view model's Items and LoadMoreItems, places it inside Refresher, and subscribes the page to
 * messenger messages for search, scanning, selection, scroll restore and template rebuilding.
 * Scroll events feed a saved first-visible index, the ScrollToHide helper and the swipe boxes,
 * while OnUpdateBarsVisibility turns a show fraction into nav bar scale and opacity, tab bar
 * visibility and more-button scale. Each row comes from CreateSingleItemDataTemplate, which
 * renders a BoxList inside a SwipeBox. Each time a row is rebound, per-item messenger
 * subscriptions are added, and they are removed when the row leaves.
 */
using System.Diagnostics;
using CommunityToolkit.Maui.Extensions;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Controls.Xaml;
using Cyritia.Main.Mobile.Driver.Behaviors;
using Cyritia.Main.Mobile.Driver.CoreFunctionality;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.Managers;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.Shipments.Designs;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.Shipments.Designs.Lists;
using Cyritia.Main.Mobile.Driver.Messages;
using Cyritia.Main.Mobile.Driver.ViewModels;
using Debug = System.Diagnostics.Debug;
using Grid = Microsoft.Maui.Controls.Grid;

namespace Cyritia.Main.Mobile.Driver.Views;
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ItemsPage : ContentPage
{
	private ItemsViewModel _viewModel;
    
    /// <summary>
    /// Holds the FirstVisibleItemIndex from the latest scroll of the active list, written by
    /// OnScrollSavePosition_Collection.
    /// </summary>
    private double _scrollIndex;
    
	private CancellationTokenSource? _searchDelayTokenSource;

	public CollectionView ActiveShipmentList;
	private readonly ScrollToHide _sth;

	public ItemsPage()
	{
		_sth = new ScrollToHide("UpdateBarsVisibility");
		
		InitializeComponent(); 
		// The view model must be assigned here, before the bindings below that use source:
		// _viewModel, or they would bind to null.
		BindingContext = _viewModel = new ItemsViewModel();
		
		// Wrap in CollectionView control so we can bind to the same collection of shipments as RefreshView
		ActiveShipmentList = new CollectionView()
		{
			AutomationId = "ActiveShipmentList",
			RemainingItemsThreshold = 3,
			SelectionMode = SelectionMode.None,
			VerticalScrollBarVisibility = ScrollBarVisibility.Never,
			Header = new Grid() { Padding = new Thickness(0, 44, 0, 0) },
			Footer = new Grid() { Padding = new Thickness(0, 0, 0, 250) },
		};
		ActiveShipmentList.Behaviors.Add(new SelectionStateCollectionViewBehavior());
		ActiveShipmentList.IsGrouped = false;
		// The explicit source keeps the binding independent of whatever BindingContext the
		// CollectionView inherits inside Refresher.
		ActiveShipmentList.SetBinding(ItemsView.ItemsSourceProperty, new Binding(nameof(_viewModel.Items), source: _viewModel));
		ActiveShipmentList.SelectionChanged += ActiveShipmentList_OnSelectionChanged;
		ActiveShipmentList.Scrolled += OnScrollSavePosition_Collection;
		// Scrolled handlers run in subscription order: save index, bar hiding, page handler, then
		// the swipe-box scrolling flag.
		ActiveShipmentList.Scrolled += _sth.OnScroll;
		ActiveShipmentList.Scrolled += ActiveShipmentList_OnScrolled_Collection;
		ActiveShipmentList.Scrolled += SwipeBox.OnScrollSetIsScrolling;
		// With RemainingItemsThreshold = 3, LoadMoreItems runs once three or fewer items remain
		// past the visible ones.
		ActiveShipmentList.SetBinding(
			ItemsView.RemainingItemsThresholdReachedCommandProperty, 
			new Binding(nameof(_viewModel.LoadMoreItems), source: _viewModel)
		);
		
		Refresher.Content = ActiveShipmentList;
		WeakReferenceMessenger.Default.Register<ResetItemsSourceMessage>(this, (r, m) => {
			// Replacing the binding makes the list read Items again, even if the property
			// reference itself did not change.
			ActiveShipmentList.SetBinding(ItemsView.ItemsSourceProperty, new Binding(nameof(_viewModel.Items), source: _viewModel));
		});
		NavBar.AnchorY = 0;
		
		CreateDataTemplates();
		
		WeakReferenceMessenger.Default.Register<RestoreScrollPositionMessage>(this, async (r, m) => await RestoreLastScrollPosition());
		
		WeakReferenceMessenger.Default.Register<PostChangeModeMessage>(this, (r, m) => PostChangeMode());
		
		WeakReferenceMessenger.Default.Register<RefreshSelectionMessage>(this, (r, m) => AddSelectedItems());
		WeakReferenceMessenger.Default.Register<ClearSelectionMessage>(this, (r, m) => OnClearSelection());

		WeakReferenceMessenger.Default.Register<ShowSearchMessage>(this, (r, m) => {
			// Showing search focuses the entry and resets SearchSuggestions to 0, because
			// OnUpdateBarsVisibility may have shifted it on iOS.
			if (m.Value)
			{
				SoundManager.HapticOrVibrate(true);
				
				SearchEntry.Focus();
				SearchSuggestions.TranslationY = 0;
			}
			else
			{
				SearchEntry.Unfocus();
			}
		});

		WeakReferenceMessenger.Default.Register<ItemTappedMessage>(this, (r, m) => {
			SoundManager.HapticOrVibrate(false);
		});
		
		WeakReferenceMessenger.Default.Register<ScanResultMessage>(this, async (r, m) => {
			
			Debug.WriteLine($"ItemsPage: ScanResultMessage received. Current page = {Shell.Current.Navigation.NavigationStack.LastOrDefault()?.GetType().Name}");
			// Scan results are ignored unless this page is the current Shell page and search is
			// open; otherwise they are searched with the flag set to true.
			if (Shell.Current.CurrentPage != this || !_viewModel.ShowSearch)
			{
				return;
			}

			SoundManager.HapticOrVibrate(false);
			
			await _viewModel.OnSearch(m.Value, true);
		});
		
		// We need to re-create both Design templates and datatemplates
		WeakReferenceMessenger.Default.Register<RecreateViewsMessage>(this, (r, m) => { CreateDataTemplates(); });
		
		WeakReferenceMessenger.Default.Register<CameraPermissionApprovedMessage>(this, async (r, m) =>
		{
			await CameraViewView.OnAppearing();
			
		});
		

		ActiveShipmentList.DescendantRemoved += ActiveShipmentList_DescendantRemoved;
	}

	private void ActiveShipmentList_DescendantRemoved(object sender, ElementEventArgs e)
    {
        // Verify that it's the View that is fading away.
        try
        {
            if (e.Element.Handler is { MauiContext: MauiContext context } elementHandler)
            {
                // Animations are cancelled only while the view and its parent still have a
                // MauiContext, and never for address or consignment-address rows.
                if (e.Element.Handler.VirtualView is View view && view.Parent?.Handler?.MauiContext != null && view.BindingContext is not (AddressViewModel or ConsignmentAddressViewModel))
                {
                    // Cancel running animations to prevent leak
                    view.CancelAnimations();
                }
            }
        }
        catch (Exception ex)
        {
            // Exceptions are logged and swallowed so that a removal during list recycling cannot
            // crash the page.
            ex.LogError();
        }
    }


    /// <summary>
    /// Maps a show fraction to bar visuals. Example: 1.6 gives vanishFraction −0.6 and opacity 1 −
    /// 0.5 = 0.5. A value of 2.2 or above hits the −1.2 floor and opacity 0. A fraction of 1 or
    /// less keeps opacity at 1.
    /// </summary>
    private void OnUpdateBarsVisibility(float showFraction)
    {
	    var isIos = DeviceInfo.Platform == DevicePlatform.iOS;
	    // Keeps ScaleY strictly between 0 and 1, so 1.5 becomes 0.999 and −0.2 becomes 0.001.
	    var clamped = Math.Max(0.001, Math.Min(0.999, showFraction));
	    Dispatcher.Dispatch(() =>
	    {
		    if (_viewModel.ShowSearch)
		    {
			    if (isIos)
			    {
				    // Example: a clamped value of 0.5 pushes the suggestions down by 0.375 ×
				    // TabHeight.
				    SearchSuggestions.TranslationY = App.TabHeight * (1-clamped)*0.75;
			    }
			    return;
		    }

		    var vanishFraction = Math.Max(-1.2, (1f - showFraction));
		    var translation = (-NavBar.Height - 25) * vanishFraction;

		    // Each property is written only when its value differs, so that repeated scroll
		    // callbacks do not set unchanged values.
		    if (clamped != NavBar.ScaleY)
		    {
			    NavBar.ScaleY = clamped;
		    }
		    
		    var opacity = vanishFraction <= 0 ? (1- (vanishFraction / -1.2)) : 1;
		    if (opacity != NavBar.Opacity)
		    {
			    NavBar.Opacity = opacity;
		    }
		    
		    // On iOS, the more-button scale is min(1, 1 − min(1, 2s − 1)): s = 1 gives 0, s = 0.75
		    // gives 0.5, and s ≤ 0.5 gives 1. The tab bar is left untouched.
		    if (isIos)
		    {
			    // Some additional embellishing needed for iOS
			    MoreButtonLow.Scale = Math.Min(1,1-Math.Min(1,showFraction*2-1));
			    return;
		    }
		    
		    // The tab bar shows from a fraction of 0.5 upward, unless the app is booting, and the
		    // more button takes the opposite state (scale 1 below 0.5, else 0).
		    var tabBarVisible = !_viewModel.IsBooting && showFraction >= 0.5;
		    if (tabBarVisible != Shell.GetTabBarIsVisible(this))
		    {
			    Shell.SetTabBarIsVisible(this, tabBarVisible);
		    }

		    var moreButtonScale = showFraction < 0.5 ? 1 : 0;
		    if (moreButtonScale != MoreButtonLow.Scale)
		    {
			    MoreButtonLow.Scale = moreButtonScale;
		    }
	    });
    }


    /// <summary>
    /// A single selector instance is shared by all three lists. RecreateViewsMessage reruns this
    /// method so they pick up a fresh one.
    /// </summary>
    private void CreateDataTemplates()
    {
	    var t = new ItemsTemplateSelector(this)
	    {
		    CollectionShipmentTemplate = (DataTemplate) Resources["CollectionItemTemplate"],
		    HeaderTemplate = (DataTemplate) Resources["HeaderTemplate"]
	    };
	    ActiveShipmentList.ItemTemplate = t;
	    
	    NewShipmentList.ItemTemplate = t;
	    RevokedShipmentList.ItemTemplate = t;
    }

    // Creating a new data template every time the shipment is drawn so that the correct tabs are used. We can't
    // possible predict when the measured size is really needed, so this is the only we think works.
	public Grid ShipmentDataTemplate(BoxList boxes)
	{
		return CreateSingleItemDataTemplate(boxes);
	}
	/// <summary>
	/// In ConsignmentMode the design's Summary is used, otherwise SummaryConsignment. A null design
	/// yields a null BoxList and therefore an empty Grid.
	/// </summary>
	public Grid ConsignmentDataTemplate(Design design)
	{
		return _viewModel.ConsignmentMode ? ShipmentDataTemplate(design?.Summary) : CreateSingleItemDataTemplate(design?.SummaryConsignment);
	}
	
	private void OnScrollSavePosition_Collection(object sender, ItemsViewScrolledEventArgs e)
	{
		// The int index is stored as a double.
		_scrollIndex = e.FirstVisibleItemIndex;
	}

	/// <summary>
	/// Renders the BoxList, wraps it in a SwipeBox for tap, long-press and swipe handling, and
	/// overlays ManualSorting, whose visibility and enabled state both follow ManualSortingOn. A
	/// null list, or an ArgumentNullException during rendering, returns an empty Grid.
	/// </summary>
	private Grid CreateSingleItemDataTemplate(BoxList boxList)
	{
		if (boxList == null)
		{
			return new Microsoft.Maui.Controls.Grid();
		}
		
		// The font scaling from storage is applied so that summary rows follow the user's size
		// setting.
		var settings = new RenderSettings(true, false, true, "ViewModel.", null, nameof(Microsoft.Maui.Controls.VisualElement.BackgroundColor), false, new Microsoft.Maui.Thickness()) {
			DynamicShadowColor = true, BoxSpacing = 0,
			IsSummary = true,
			FontSizeScaling = _viewModel.Storage.FontSizeScaling,
		};

		try
		{	
			var render = new Render();
			
			var renderedGrid = render.RenderDesign(boxList, GridLength.Star, settings);
			
			var manualSorting = new ManualSorting();
			manualSorting.SetBinding(ManualSorting.IsVisibleProperty, new Binding(nameof(_viewModel.ManualSortingOn),source: _viewModel));
			manualSorting.SetBinding(ManualSorting.IsEnabledProperty, new Binding(nameof(_viewModel.ManualSortingOn),source: _viewModel));

			var d = new SwipeBox(renderedGrid)
			{
				CreateSwipeItems = CreateSwipeItems,
				TappedCommand = new AsyncRelayCommand<object?>(async _ => await OnTappedTemplateAsync(renderedGrid)),
				LongPressCommand = new AsyncRelayCommand<object?>(async _ => await OnLongPressTemplateAsync(renderedGrid)),
			};
			
			// Subscriptions are attached on every rebind, because recycled rows change items
			// without being rebuilt.
			d.BindingContextChanged += SwipeBoxOnBindingContextChanged;
			d.ChildRemoved += SwipeBoxOnChildRemoved;
			d.CreateContextMenus();

			return new Grid
			{
				Children = { d, manualSorting },
				Padding = new Thickness(0,0,0,0),
				Margin = new Thickness(0,0,0,0),
				BackgroundColor = Colors.Transparent,
			};
		}
		catch (ArgumentNullException e)
		{
			e.LogError();
			
			return new Grid();
		}
	}

	/// <summary>
	/// A tap opens the item's detail page, or toggles its selection while selecting.
	/// </summary>
	private Task OnTappedTemplateAsync(Grid renderedGrid) =>
		(_viewModel.ItemTapped as IAsyncRelayCommand)?.ExecuteAsync(renderedGrid.BindingContext as Models.Item) ?? Task.CompletedTask;

	/// <summary>
	/// A long press opens the item with its menu (a consignment opens its shipments), or toggles
	/// its selection while selecting.
	/// </summary>
	private Task OnLongPressTemplateAsync(Grid renderedGrid) =>
		(_viewModel.ItemLongPress as IAsyncRelayCommand)?.ExecuteAsync(renderedGrid.BindingContext as Models.Item) ?? Task.CompletedTask;

	private void SwipeBoxOnChildRemoved(object sender, ElementEventArgs e)
	{
		// A removed child that is not a SwipeBox becomes null and is ignored by
		// CancelSwipeSubscriptions.
		CancelSwipeSubscriptions(e.Element as SwipeBox);
	}

	private void SwipeBoxOnBindingContextChanged(object sender, EventArgs e)
	{
		// Rows whose context is not an Item get no reset and no subscriptions.
		if (sender is SwipeBox swipeBox && swipeBox.BindingContext is Models.Item item)
		{
			// Since we are reusing the templates, these may still be BackgroundColor opaque states when
			// reused from scrolling. Reset them to transparent, to avoid opaque view states being visible...
			if (!item.Selected)
			{
				swipeBox.Content.BackgroundColor = Colors.Transparent;
			}
			CreateSwipeSubscriptions(swipeBox);
		}
	}

	private void CreateSwipeSubscriptions(SwipeBox swipeBox)
	{
		var item = (Models.Item) swipeBox.BindingContext;
		
		// WeakReferenceMessenger throws when the same recipient and token are registered twice, so
		// any earlier handler for this item id is removed first.
		WeakReferenceMessenger.Default.Unregister<SelectItemMessage, int>(this, item.XXX_Id);
		WeakReferenceMessenger.Default.Register<SelectItemMessage, int>(this, item.XXX_Id, (r, m) =>
		{
			// A recycled row may now show another item, so the colour animation (250 ms, 16 ms
			// steps) and the swipe-item rebuild run only when it is still bound to the message's
			// item.
			if ((Models.Item) swipeBox.BindingContext == m.Value)
			{
				var view = swipeBox.Content;
				// ForestGreen is the fallback when the SelectionBorder resource is missing or is
				// not a Color.
				var toColor = !m.Value.Selected ? Colors.Transparent : Application.Current?.Resources["SelectionBorder"] as Color ?? Colors.ForestGreen;
				view.BackgroundColorTo(toColor, 16, 250);
				CreateSwipeItems(swipeBox);
			}

			// The page-level selection update runs whether or not this row still shows the item.
			OnSelectItem(m.Value);
		});
		
		// Monitors changes to a single Item, need to update menu items; each row listens for itself
		if (!WeakReferenceMessenger.Default.IsRegistered<RefreshItemMessage>(swipeBox))
		WeakReferenceMessenger.Default.Register<RefreshItemMessage>(swipeBox, (r, m) => {
			// This registration is keyed to the swipe box, not the page, and the IsRegistered
			// guard keeps rebinds from adding it twice.
			var refreshedItem = m.Value;
			if (refreshedItem == (Models.Item) ((SwipeBox)r).BindingContext)
			{
				CreateSwipeItems((SwipeBox)r);
			}
		});
	}

	private void CancelSwipeSubscriptions(SwipeBox? swipeBox)
	{
		if (swipeBox is null)
		{
			return;
		}
		
		// Detaching this handler stops a removed row from re-subscribing if its BindingContext
		// changes later.
		swipeBox.BindingContextChanged -= SwipeBoxOnBindingContextChanged;

		WeakReferenceMessenger.Default.Unregister<SelectItemMessage, int>(this, ((Models.Item) swipeBox.BindingContext).XXX_Id);
		WeakReferenceMessenger.Default.Unregister<ClearSelectionMessage>(this);
		WeakReferenceMessenger.Default.Unregister<RefreshItemMessage>(swipeBox);
	}
}
