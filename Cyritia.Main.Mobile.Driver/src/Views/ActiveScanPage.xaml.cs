/*
 * Shows the list of scan items and turns camera barcode detections and messenger scan results into
 * calls to the view model's RegisterNewScan. Camera reads are pooled: each detected value is
 * counted for one second, then only the most frequent value is registered and the counts are
 * cleared. A separate 50 ms one-shot timer clears PauseScanning after each detection. Messenger
 * subscriptions and the shell navigation handler are attached in OnAppearing and detached in
 * OnDisappearing. Row views are built in code from the default design and rebuilt when a
 * RecreateViewsMessage arrives.
 */
using BarcodeScanning;
using CommunityToolkit.Mvvm.Messaging;
using MvvmHelpers;
using Cyritia.Main.Mobile.Driver.Converters;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.Shipments.Designs;
using static Cyritia.Main.Mobile.Driver.CoreFunctionality.Util;
using Cyritia.Main.Mobile.Driver.Messages;
using Cyritia.Main.Mobile.Driver.ViewModels;
using System.Windows.Input;

namespace Cyritia.Main.Mobile.Driver.Views;

public partial class ActiveScanPage : ContentPage, IDisposable
{
    private ActiveScanViewModel? _viewModel;
    private Loader _designLoader;
    /// <summary>
    /// Resolved from DependencyService on first access and cached; if the lookup returns null, it
    /// is retried on the next access.
    /// </summary>
    private Loader DesignLoader
    {
        get
        {
            if (_designLoader == null)
            {
                _designLoader = DependencyService.Get<Loader>();
            }
            return _designLoader;
        }
    }
    /// <summary>
    /// One-shot timer that clears PauseScanning 50 ms after a detection paused scanning.
    /// </summary>
    private readonly System.Timers.Timer _cameraPauseTimer;
    private const double _poolingInterval = 1000;
    private readonly System.Timers.Timer _poolingTimer;
    /// <summary>
    /// Per-value detection counts for the current pooling window. Access is locked because
    /// System.Timers.Timer raises Elapsed on a thread-pool thread while detections arrive from the
    /// camera callback.
    /// </summary>
    private Dictionary<string, int> _poolingResults = new Dictionary<string, int>();
    
    public ICommand DetectionFinishedCommand => new Command<HashSet<BarcodeResult>>(OnDetectionFinished);

    public ActiveScanPage()
    {
        _cameraPauseTimer = new System.Timers.Timer()
        {
            AutoReset = false,
            Interval = 50,
        };
        // One-shot timer; detections only start it when it is not already running, so later reads
        // add to the counts without extending the window.
        _poolingTimer = new System.Timers.Timer()
        {
            AutoReset = false,
            Interval = _poolingInterval,
        };

        InitializeComponent();
        // RecreateTemplate needs ItemList from InitializeComponent and a non-null view model, so
        // this order must stay.
        BindingContext = _viewModel = new ActiveScanViewModel();
        RecreateTemplate();

        _poolingTimer.Elapsed += PoolingTimer_Elapsed;
        _cameraPauseTimer.Elapsed += _cameraPauseTimer_Elapsed;
    }

    protected void SearchEntry_Loaded(object sender, EventArgs e)
    {

        FocusInput();
    }
    private void FocusInput()
    {
        // When HasBTScanner is true the entry keeps focus so typed input lands in it; otherwise
        // focus is removed.
        if (_viewModel!.HasBTScanner)
        {
            SearchEntry.Focus();
        }
        else
        {
            SearchEntry.Unfocus();
        }
    }

    private void _cameraPauseTimer_Elapsed(object? sender, System.Timers.ElapsedEventArgs e)
    {
        _viewModel!.PauseScanning = false;
    }

    /// <summary>
    /// Factory run by the DataTemplate for each list item. It renders the ScanRows design into a
    /// SwipeBox, and a tap opens the item's detail.
    /// </summary>
    private SwipeView CreateItemTemplate()
    {
        var rs = new RenderSettings(false, false)
        {
            IsScanRows = true,
            FontSizeScaling = _viewModel.Storage.FontSizeScaling,
            DynamicShadowColor = true,
            ShadowColorPath = "BackgroundColor",
        };
        var renderer = new Render();
        var view = renderer.RenderDesign(DesignLoader.DefaultDesign!.ScanRows!, GridLength.Star, rs);
        var swipeBox = new SwipeBox(view)
        {
            CreateSwipeItems = CreateSwipeItems,
            TappedCommand = new Command(bc =>
            {
                _viewModel!.OpenDetail.Execute(bc);
            })
        };
        // Registering the same recipient twice throws in WeakReferenceMessenger, hence the check.
        if (!WeakReferenceMessenger.Default.IsRegistered<RefreshScanItemMessage>(swipeBox))
        {
            WeakReferenceMessenger.Default.Register<RefreshScanItemMessage>(swipeBox, (r, m) =>
            {
                // Reference comparison, so only the row whose current binding context is the
                // message's item rebuilds its swipe items.
                if (m.Value == (ScanItemViewModel)((SwipeBox)r).BindingContext)
                {
                    CreateSwipeItems((SwipeBox)r);
                }
            });
        }
        return swipeBox.CreateContextMenus();
    }

    /// <summary>
    /// Rows with ScanResultFailure get only a left delete item. Other rows get a left undo item,
    /// hidden while UndoDisabled is true, and a right "•••" item that opens the menu. Without a
    /// ScanItemViewModel binding context, nothing changes.
    /// </summary>
    private void CreateSwipeItems(SwipeBox swipeView)
    {

        var sd = swipeView.BindingContext as ScanItemViewModel;
        if (sd == null)
        {
            return;
        }
        try
        {
            // Both sides are cleared first so repeated calls from RefreshScanItemMessage do not
            // stack duplicate items.
            swipeView.LeftItems.Clear();
            swipeView.RightItems.Clear();
            if (sd.ScanResultFailure)
            {
                var deleteSwipeItem = SwipeBox.CreateSwipeItem(_viewModel!,
                   nameof(ActiveScanViewModel.DeleteScanItemCommand), swipeView.BindingContext, "", null, Util.GetLocalized("Scan_Btn_DeleteScan"), Util.CyritiaColors.Red, Microsoft.Maui.Controls.Application.Current.Resources["White"] as Microsoft.Maui.Graphics.Color, true);
                deleteSwipeItem.SetBinding(IsEnabledProperty, nameof(ScanItemViewModel.ScanResultFailure));
                deleteSwipeItem.SetBinding(IsVisibleProperty, nameof(ScanItemViewModel.ScanResultFailure));
                swipeView.LeftItems.Add(deleteSwipeItem);
            }
            else
            {
                var swipeItem = SwipeBox.CreateSwipeItem(_viewModel!,
                        nameof(ActiveScanViewModel.UndoScanItemCommand), swipeView.BindingContext, "", null, Util.GetLocalized("Scan_Btn_UndoScan"), Microsoft.Maui.Controls.Application.Current.Resources["White"] as Microsoft.Maui.Graphics.Color, Microsoft.Maui.Controls.Application.Current.Resources["Black"] as Microsoft.Maui.Graphics.Color, true);
                swipeItem.SetBinding(IsEnabledProperty, nameof(ScanItemViewModel.UndoDisabled),
                        converter: new InverseBoolConverter());
                swipeItem.SetBinding(IsVisibleProperty, nameof(ScanItemViewModel.UndoDisabled),
                    converter: new InverseBoolConverter());
                swipeView.LeftItems.Add(swipeItem);

                var menuSwipeItem = SwipeBox.CreateSwipeItem(_viewModel!.Menu,
                        nameof(MenuViewModel.OpenCommand), swipeView.BindingContext, "", null, "•••", Microsoft.Maui.Controls.Application.Current.Resources["Gray2"] as Microsoft.Maui.Graphics.Color, Microsoft.Maui.Controls.Application.Current.Resources["Black"] as Microsoft.Maui.Graphics.Color, false);
                menuSwipeItem.SetBinding(IsEnabledProperty, nameof(ScanItemViewModel.ScanResultFailure),
                        converter: new InverseBoolConverter());
                menuSwipeItem.SetBinding(IsVisibleProperty, nameof(ScanItemViewModel.ScanResultFailure),
                    converter: new InverseBoolConverter());
                swipeView.RightItems.Add(menuSwipeItem);
            }
        }
        catch (Exception ex)
        {
            Util.LogError(ex);
        }
    }
    protected async override void OnAppearing()
    {
        base.OnAppearing();

        // Closes all three menus, then reopens only Menu if MenuScanItem is still set.
        _viewModel!.Menu.IsOpen = _viewModel.PackageMenu.IsOpen = _viewModel.MissingPackagesMenu.IsOpen = false;
        if (_viewModel.MenuScanItem != null)
        {
            _viewModel.Menu.OpenCommand.Execute(_viewModel.MenuScanItem);
        }
        Shell.Current.Navigating += Current_Navigating;
        ScrollView.Scrolled += SwipeBox.OnScrollSetIsScrolling;
        if (!WeakReferenceMessenger.Default.IsRegistered<ScanResultMessage>(this))
        {
            WeakReferenceMessenger.Default.Register<ScanResultMessage>(this, (r, m) =>
            {
                _viewModel.RegisterNewScan(m.Value);
            });
        }
        if (!WeakReferenceMessenger.Default.IsRegistered<RecreateViewsMessage>(this))
        {
            WeakReferenceMessenger.Default.Register<RecreateViewsMessage>(this, (r, m) =>
            {
                RecreateTemplate();
            });
        }
        if (!WeakReferenceMessenger.Default.IsRegistered<ScrollToBottomMessage>(this))
        {
            WeakReferenceMessenger.Default.Register<ScrollToBottomMessage>(this, (r, m) =>
            {
                // Dispatched because scrolling touches UI; it scrolls only when the content is
                // taller than the viewport.
                Dispatcher.DispatchAsync(async () =>
                {
                    if (ScrollView.ContentSize.Height > ScrollView.Height)
                    {
                        await ScrollView.ScrollToAsync(0, ScrollView.ContentSize.Height, true);
                    }
                });
            });
        }
        App.BlockNavigation = true;
        FocusInput();
        // The camera starts last, after subscriptions are in place, so its detections reach
        // OnDetectionFinished with handlers ready.
        await CameraView.OnAppearing();
    }

    /// <summary>
    /// Unregisters the shipment selector's binding context when navigation leaves this page: a ".."
    /// target; a pop, pop-to-root or remove; or an uncancelled section change from a location
    /// naming this page to one that does not.
    /// </summary>
    private void Current_Navigating(object sender, ShellNavigatingEventArgs e)
    {
        if (e.Target.Location.OriginalString == ".." || e.Source is ShellNavigationSource.Pop
            or ShellNavigationSource.PopToRoot or ShellNavigationSource.Remove
            || (e.Source == ShellNavigationSource.ShellSectionChanged
            && e.Current.Location?.ToString().Contains(nameof(ActiveScanPage)) == true
            && e.Target.Location?.ToString().Contains(nameof(ActiveScanPage)) == false
            && !e.Cancelled))
        {
            WeakReferenceMessenger.Default.Unregister<ToggleSelectShipmentMenuMessage>(ShipmentListSelect.BindingContext);
        }
    }

    /// <summary>
    /// Hides the camera and releases the view model; members that use _viewModel! fail once it is
    /// null, so the page must not be used after this.
    /// </summary>
    public void Dispose()
    {
        _viewModel!.ShowCamera = false;
        _viewModel.Dispose();
        _viewModel = null;
    }
    /// <summary>
    /// Undoes the subscriptions from OnAppearing; the shipment selector registration is handled in
    /// Current_Navigating instead.
    /// </summary>
    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        Shell.Current.Navigating -= Current_Navigating;
        ScrollView.Scrolled -= SwipeBox.OnScrollSetIsScrolling;
        WeakReferenceMessenger.Default.Unregister<ScanResultMessage>(this);
        WeakReferenceMessenger.Default.Unregister<RecreateViewsMessage>(this);
        WeakReferenceMessenger.Default.Unregister<ScrollToBottomMessage>(this);
    }

    protected override bool OnBackButtonPressed()
    {
        // Returning true consumes the back press. Example: items [failure, success] give true and
        // show the error; a list that is empty or holds only failures falls through to the default
        // behaviour.
        if (_viewModel!.ScanItems.Any(sd => !sd.ScanResultFailure))
        {
            _viewModel.ErrorMessage = Util.GetLocalized("Common_CantGoBack");
            return true;
        }
        return base.OnBackButtonPressed();
    }
    protected void SearchEntry_Completed(object? sender, EventArgs e)
    {
        _viewModel!.SearchCommand.Execute(null);
        FocusInput();
    }
    private void RecreateTemplate()
    {
        try
        {
            // A factory DataTemplate makes every newly created row go through CreateItemTemplate;
            // background colours are recomputed after the swap.
            BindableLayout.SetItemTemplate(ItemList, new DataTemplate(CreateItemTemplate));
            _viewModel!.UpdateScanItemBackgroundColors();
        }
        catch (Exception ex)
        {
            Util.LogError(ex);
        }
    }
    

    /// <summary>
    /// Only the first value enumerated from the set is used; a null set, an empty set or an empty
    /// value is ignored. Example: reads "A", "A", "B" within one window leave counts A:2, B:1.
    /// </summary>
    private void OnDetectionFinished(HashSet<BarcodeResult>? results)
    {
        var str = results?.FirstOrDefault()?.DisplayValue;
        if (!string.IsNullOrEmpty(str))
        {
            _viewModel!.PauseScanning = true;
            lock (_poolingResults)
            {
                if (!_poolingResults.TryAdd(str, 1))
                {
                    _poolingResults[str]++;
                }
            }
            if (!_poolingTimer.Enabled)
            {
                _poolingTimer.Start();
            }
            if (!_cameraPauseTimer.Enabled)
            {
                _cameraPauseTimer.Start();
            }
        }
    }

    private void PoolingTimer_Elapsed(object? sender, System.Timers.ElapsedEventArgs e)
    {
        _viewModel!.PauseScanning = true;
        lock (_poolingResults)
        {
            // The highest count wins, and MaxBy keeps the first entry seen on a tie; with A:2,
            // B:1, "A" is registered once and B is dropped.
            var result = _poolingResults.MaxBy(x => x.Value).Key;

            if (result != null && !string.IsNullOrEmpty(result))
            {
                _viewModel!.RegisterNewScan(result);
            }
            // Counts are cleared inside the lock so the next window starts from zero.
            _poolingResults.Clear();
        }
        _viewModel!.PauseScanning = false;
    }
}
