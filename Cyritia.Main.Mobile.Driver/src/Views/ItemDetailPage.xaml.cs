using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.Messaging;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.Shipments.Designs;
using Cyritia.Main.Mobile.Driver.Messages;
using Cyritia.Main.Mobile.Driver.Models;
using Cyritia.Main.Mobile.Driver.ViewModels;
using Cyritia.Main.Mobile.Driver.Views.Menus;

namespace Cyritia.Main.Mobile.Driver.Views;

/// <summary>
///     Page used to display detailed information of an <see cref="Item"/> instance.
/// </summary>
public partial class ItemDetailPage : ContentPage, IDisposable
{
    const int _mapDefaultHeight = 300;
    const int _mapAnimationTime = 500;
    const int _boxOffsetHiddenPixels = 100;

    ItemDetailViewModel? _viewModel;
    MapView? _mapView;
    ScrollToHide _sth;
    Grid? _designGrid;
    List<IView>? _leftToFill;
    bool _designVisible;
    bool _hasAppeared;
    Loader? _loader;
    CancellationTokenSource? _boxFillWaitCts;
    CancellationTokenSource? _navigationCts;
    bool _cleanedUp;

    private Loader Loader
    {
        get
        {
            _loader ??= DependencyService.Get<Loader>();
            return _loader;
        }
    }

    public ItemDetailPage()
    {
        _sth = new ScrollToHide("UpdateBarsVisibility");
        InitializeComponent();
        BindingContext = _viewModel = new ItemDetailViewModel();

        WeakReferenceMessenger.Default.Register<AttachmentsLoadedMessage>(this, OnAttachmentsLoaded);
    }

    async void Current_Navigating(object? sender, ShellNavigatingEventArgs e)
    {
        // Weird issue:
        // When switching shipments in MyShipmentsPage (heavy getter of views),
        // Shell triggers a Navigating event immediately for some reason.
        // When selecting a very new shipment with many views, it often triggers
        // a Navigating event ~5s afterwards. Luckily this can be used to verify,
        // whether a new navigation was issued & then cancelled. In this case,we
        // need to dispose of the current view, as OnDisappearing will not be
        // called.

        _navigationCts = new();
        // Only the fourth path segment is compared, so changing sections within the same root
        // counts as leaving the page. Split throws if a location has fewer than four segments.
        if (e.Target.Location.OriginalString == ".." || 
            e.Source == ShellNavigationSource.Pop || 
            e.Source == ShellNavigationSource.PopToRoot || 
            e.Source == ShellNavigationSource.Remove || 
            (e.Source == ShellNavigationSource.ShellSectionChanged && e.Current.Location?.ToString().Split('/')[3] == e.Target.Location?.ToString().Split('/')[3] && !e.Cancelled))
        {
            var item = _viewModel?.Item;
            if (item != null) WeakReferenceMessenger.Default.Send(new RefreshItemMessage(item));
            // After five seconds without a cancelled navigation, the page disposes itself. A
            // cancelled Navigating event cancels this token so the page stays alive.
            await Task.Delay(5000, _navigationCts.Token).ContinueWith(task =>
            {
                if (task.IsCanceled || task.IsFaulted || _cleanedUp)
                    return;
                Dispatcher.Dispatch(Dispose);
            });
        }
        else if (e.Cancelled)
        {
            try
            {
                _navigationCts.Cancel();
                _navigationCts.Dispose(); // The anonymous method flips out when the CTS is disposed so spontaneously (e.g. when switching shipments)
            }
            catch (ObjectDisposedException _) {}
        }
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        if (_viewModel is null) return;
        _viewModel.OnAppearing();
        OuterScrollView.Scrolled += _sth.OnScroll;

        Shell.Current.Navigating += Current_Navigating;

        WeakReferenceMessenger.Default.Register<UpdateBarsVisibilityMessage>(this, (_, m) =>
        {
            OnUpdateBarsVisibility(m.Value);
        });
        WeakReferenceMessenger.Default.Register<LoadMenuMessage>(this, (_, m) =>
        {
            Dispatcher.Dispatch(() =>
            {
                // The menu is loaded only once. Insert at index 0 keeps it beneath the menus added
                // later.
                if (!MenuGrid.Children.OfType<ItemDetailMenu>().Any())
                    MenuGrid.Children.Insert(0, new ItemDetailMenu());
            });
            WeakReferenceMessenger.Default.Unregister<LoadMenuMessage>(this);
        });

        // Adjust for the bottom tab bar on iOS (auto shown & hidden via scrolling on Android)
        if (DeviceInfo.Platform == DevicePlatform.iOS)
            Content.Margin = new(0, 0, 0, -App.TabHeight);

        // Make sure that the map is always expanded when entering the page
        if (DeviceInfo.Platform == DevicePlatform.Android && _mapView != null)
            WeakReferenceMessenger.Default.Send(new ItemDetailMapLoadedMessage(true)); // Force since there is the "Layout ge weer mis!" issue

        // The layout below depends on content sizes measured at first appearance, so it runs once
        // for the page (a return from a page or menu on top must not add a second map and menus).
        if (_hasAppeared) return; // The scroll view content sizes are all sporadically different, so don't run this part of the code more than once
        _hasAppeared = true;

        Task.Run(async () =>
        {
            // 17 ms is about one frame at 60 Hz, giving the page a frame to lay out before work
            // starts.
            await Task.Delay(17);
            // When the menu should open on entry, it is loaded first. The next step waits for the
            // menu animation time, 500 ms, so the menu finishes before rendering.
            if (_viewModel.OpenMenu && _viewModel.Storage.OpenMenuOnLongClick)
            {
                WeakReferenceMessenger.Default.Send(new LoadMenuMessage(true));
                _viewModel.MenuOpen = true;
                await Task.Delay(_mapAnimationTime);
            }
            if (_viewModel.ShowMap)
            {
                Dispatcher.Dispatch(() =>
                {
                    // A negative bottom margin of 14 pulls the boxes up over the map's lower edge.
                    // The top padding is dropped because the map now fills that space.
                    mapborder.Margin = new Thickness(0, 0, 0, -14);
                    BoxList.Padding = new(BoxList.Padding.Left, 0, BoxList.Padding.Right, BoxList.Padding.Bottom);
                });
            }

            await RenderAndApply();
        
            await Task.Delay(17);

            // We first load all other 4 menus, which need to be computed. 
            // If the load map setting is checked, we do it async afterwards to speed up loading
            WeakReferenceMessenger.Default.Send(new LoadMenuMessage(true));
            Dispatcher.DispatchDelayed(
                TimeSpan.FromMilliseconds(1500), 
                () => MenuGrid.Children.Add(new TransferShipmentMenu("ItemDetail")));
            Dispatcher.DispatchDelayed(
                TimeSpan.FromMilliseconds(2000), 
                () => MenuGrid.Children.Add(new LeaveAtTerminalMenu("ItemDetail")));
            Dispatcher.DispatchDelayed(
                TimeSpan.FromMilliseconds(2500), 
                () => MenuGrid.Children.Add(new RejectShipmentMenu()));

            InsertMap(_viewModel.ShowMap);
            if (_viewModel.ShowMap)
            {
                // The first fill stops once the boxes pass the screen height by 100 pixels. With a
                // map the rest waits up to 2 seconds, and scrolling past 66 cancels the wait so
                // the remaining boxes come in at once.
                using (_boxFillWaitCts = new())
                {
                    try
                    {
                        await Task.Delay(2000, _boxFillWaitCts!.Token);
                    }
                    catch (TaskCanceledException) {}
                    catch (ObjectDisposedException) {}
                }
            }

            await FinishApplyRender();
            InsertAttachments();
        }).ConfigureAwait(false);
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();

        // Usually, the control gets unheld and tossed by the Garbage Collector, when Shell.OnNavigating is fired.
        // However, that immediately happens when switching a shipment, which is less than optimal. In this case,
        // we'll clean up everything manually.

		OuterScrollView.Scrolled -= _sth.OnScroll;
		Shell.Current.Navigating -= Current_Navigating;

        WeakReferenceMessenger.Default.Unregister<UpdateBarsVisibilityMessage>(this);
        WeakReferenceMessenger.Default.Unregister<LoadMenuMessage>(this);
    }

    protected override bool OnBackButtonPressed()
    {
        _viewModel?.GoBack.Execute(null);
        return true;
    }

    public void Dispose()
    {
        // Disposing is skipped while this page is still the one shown, so a late timer can't tear
        // down a visible page.
        if (Shell.Current.CurrentPage == this) return; // Unfortunately this is necessary since the goback command doesn't trigger onnavigating event if a mvvm setter sets another viewmodel

        WeakReferenceMessenger.Default.Unregister<RecreateViewsMessage>(this);
        OuterScrollView.Scrolled -= ScrollView_Scrolled;
        
        BoxList?.Children.Clear();
        mapgrid?.Children.Clear();
        _mapView?.Dispose();
        _mapView = null;
        _designGrid?.Clear();
        _designGrid = null;
        
        BindingContext = null;
        _viewModel?.Dispose();
        _viewModel = null;
        _cleanedUp = true;
    }

    async Task RenderAndApply()
    {
        try
        {
            await RenderDesign();
            await ApplyRender();
        }
        catch (Exception e)
        {
            Util.LogError(e);
        }
    }

    async Task RenderDesign()
    {
        var design = Loader.GetDesign(
            _viewModel?.ViewModel?.CUSTOMERCODE ?? "",
            _viewModel?.ViewModel?.SERVICETYPECODE ?? "",
            _viewModel?.ViewModel?.VEHICLETYPECODE ?? "",
            Loader.DesignSection.Expanded);
        var renderSettings = new RenderSettings(
            false, true, true, "ViewModel.", _viewModel)
        {
            DynamicShadowColor = true,
            Spacing = new(0, 2.5, 0, 2),
            BoxSpacing = 12,
            FontSizeScaling = _viewModel.Storage.FontSizeScaling
        };
        // A design with a single expanded box wraps its text, except for the master design.
        if (design.Expanded.Count == 1 && design.Name != "CyritiaDriver2Master")
        {
            renderSettings.LineBreakMode = LineBreakMode.WordWrap;
        }

        var render = new Render();
        _designGrid = await Task.Run(() =>
            render.RenderDesign(
                _viewModel.IsConsignment.GetValueOrDefault() 
                    ? design.ExpandedConsignment 
                    : design.Expanded,
                    GridLength.Auto, 
                    renderSettings))
            .ConfigureAwait(false);
    }

    async Task ApplyRender()
    {
        if (_designGrid is null || _viewModel is null) return;

        // The list is copied before the grid is cleared, because FillBoxes re-adds from this copy.
        var gridContents = _designGrid?.ToList();

        // For a shipment, the rendered grid is emptied here and its views are added back one by
        // one by FillBoxes, so text appears before the later boxes are laid out.
        if (_viewModel.IsConsignment == false && !_designVisible)
            _designGrid?.Clear();

        await Dispatcher.DispatchAsync(() =>
        {
            try
            {
                BoxList.Clear();
                BoxList.Add(_designGrid!);
            }
            catch (Exception e)
            {
                Util.LogError(e);
            }
        });

        if (_designVisible) return;

        // Makes first fill quicker, better UX

        _designVisible = _viewModel.IsConsignment == true || await FillBoxes(gridContents, !_viewModel.ShowMap);
    }

    async Task<bool> FillBoxes(List<IView>? gridContents, bool force = false, int delayBetween = 17)
    {
        var filledAll = true;
        await Dispatcher.DispatchAsync(async () =>
        {
            foreach (var view in gridContents ?? [])
            {
                if (view is not View v) continue;
                if (!v.IsVisible) continue;
                // A non-forced fill stops once BoxList is more than 100 pixels taller than the
                // page. The views not yet added are kept in _leftToFill for FinishApplyRender to
                // add later.
                if (!force && BoxList.Height > Height + _boxOffsetHiddenPixels) // Make the text visible first, so user doesn't have to wait for geometry render
                {
                    filledAll = false;
                    _leftToFill = gridContents?.Except(_designGrid!).ToList();
                    break;
                }
                try
                {
                    _designGrid?.Add(v);
                }
                catch (Exception e)
                {
                    Util.LogError(e);
                }
                await Task.Delay(delayBetween);
            }
        });
        return filledAll;
    }

    async Task FinishApplyRender()
    {
        if (_designVisible) return;

        await FillBoxes(_leftToFill, true, 67);
        _leftToFill = null;
        _designVisible = true;
    }

    async void ScrollView_Scrolled(object? sender, ScrolledEventArgs e)
    {
        var scroll = (ScrollView?)sender;

        if (_viewModel!.ShowMap && _mapView != null)
        {
            // The map grows by the negative scroll offset. It stays between minHeight and the
            // scroll view height minus 125. For example, at height 300 and ScrollY -50, the map
            // becomes 350.
            var newHeight = mapgrid.HeightRequest + -scroll!.ScrollY;
            var minHeight = DeviceInfo.Platform == DevicePlatform.Android
                ? _mapDefaultHeight
                : 150;
            var newHeightConstrained = Math.Max(minHeight, Math.Min(scroll.Height - 125, newHeight));
            // The margin follows a third of the scroll, up to a third of minHeight. On Android
            // that is 100 pixels, which moves the map in a parallax effect.
            var margin = Math.Min(scroll.ScrollY / 3, minHeight / 3);
            await Dispatcher.DispatchAsync(() =>
            {
                try
                {
                    if (newHeightConstrained != mapgrid.HeightRequest)
                        mapgrid.HeightRequest = newHeightConstrained;
                    if (DeviceInfo.Platform != DevicePlatform.iOS)
                        if (margin != mapgrid.Margin.Top)
                            mapgrid.Margin = new(0, margin, 0, -margin);
                }
                catch (Exception ex) { Util.LogError(ex); }
            });
        }
        try
        {
            if (e.ScrollY > 66) // The box below the separator needs not be filled yet, prevents 2nd bottom border from being drawn
            {
                try
                {
                    if (_boxFillWaitCts != null)
                        await _boxFillWaitCts.CancelAsync();
                }
                catch (ObjectDisposedException) {} // User triggered cts refresh by scrolling
                catch (TaskCanceledException) {}
            }
            if (_designGrid != null && scroll!.ScrollY > 0)
            {
                // Attachments are requested when the view is within 250 pixels of the bottom.
                if (scroll.ScrollY > scroll.ContentSize.Height - scroll.Height - 250)
                {
                    _viewModel.SetAttachments(false);
                }
            }
        }
        catch (Exception ex) { Util.LogError(ex); }
    }

    private void InsertMap(bool showMap)
    {
        if (showMap)
        {
            _mapView = new(_viewModel!, true);
            Dispatcher.Dispatch(() =>
            {
                mapgrid.Children.Insert(0, _mapView);
                WeakReferenceMessenger.Default.Send(new ItemDetailMapLoadedMessage(true));
            });
        }
        else
        {
            Dispatcher.Dispatch(() =>
            {
                // On Android a height of 0 hides the map. Other platforms use 1.
                mapgrid.HeightRequest = DeviceInfo.Platform == DevicePlatform.Android ? 0 : 1;
                mapborder.Margin = new(0);
            });
        }
    }

    async void ToggleMapFullscreen(object sender, EventArgs e)
    {
        // Any height up to 399 counts as closed, so a map enlarged only a little by scrolling
        // still expands to 85% of the page. Otherwise it returns to 300.
        var closed = mapgrid.HeightRequest <= 299 + 100;
        await mapgrid.HeightTo(closed ? Height * 0.85 : _mapDefaultHeight, 250, Easing.CubicInOut);

        // A fraction of 0.2 fades the bars while the map is large, and 1 shows them fully again.
        WeakReferenceMessenger.Default.Send(new UpdateBarsVisibilityMessage(closed ? 0.2f : 1));
    }

    void InsertAttachments()
    {
        Dispatcher.Dispatch(() =>
        {
            try
            {
                AttachmentsLoadingIndicator.FadeTo(0.5, 100, Easing.SinInOut);
                // When the content fits without scrolling, the scroll trigger for attachments
                // never fires, so they are requested here instead.
                if (OuterScrollView.ContentSize.Height <= OuterScrollView.Height)
                {
                    _viewModel?.SetAttachments(false);
                }
            }
            catch (Exception ex) { Util.LogError(ex); }
        });
    }

    void OnUpdateBarsVisibility(double showFraction)
    {
        Dispatcher.Dispatch(() =>
        {
            // The nav bar opacity maps the fraction range 0.5–1 onto 0–1 and never goes below 0.5.
            // For example, a fraction of 0.8 gives 0.6.
            var newValue = Math.Max(0.5, showFraction * 2 - 1);
            if (newValue != NavBar.Opacity)
                NavBar.Opacity = newValue;
            if (NavBarBackground.Opacity != showFraction)
                NavBarBackground.Opacity = showFraction;
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                // On iOS the lower button scales from 1 at fraction 0.5 or less down to 0 at
                // fraction 1. It appears as the top bar fades.
                MoreButtonLow.Scale = Math.Min(1, 1 - Math.Min(1, showFraction * 2 - 1));
            }
            else
            {
                // On other platforms the tab bar and the lower button swap at a fraction of 0.5.
                // Only one of them is shown at a time.
                var tabBarVisibility = showFraction >= 0.5;
                if (tabBarVisibility != Shell.GetTabBarIsVisible(this))
                    Shell.SetTabBarIsVisible(this, tabBarVisibility);
                var transferOpacity = showFraction < 0.5 ? 1 : 0;
                if (transferOpacity != MoreButtonLow.Scale)
                    MoreButtonLow.Scale = transferOpacity;
            }
        });
    }
    
    void OnAttachmentsLoaded(object r, AttachmentsLoadedMessage m)
    {
        // When no bounds are set, the content is laid out at 400 by 285.
        AttachmentsLazyView.Content?.Layout(AttachmentsLazyView.Content?.Bounds ?? new(0, 0, 400, 285));
    }
}
