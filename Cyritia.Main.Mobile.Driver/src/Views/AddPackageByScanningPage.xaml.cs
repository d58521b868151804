/*
 * Code-behind for a page that adds packages from camera barcode detections, a search entry, or
 * incoming ScanResultMessage values while the page is visible. Camera detections are pooled. Each
 * detection pauses scanning, counts its decoded text in a shared dictionary, and starts two
 * one-shot timers. The 50 ms timer resumes scanning. The 1000 ms timer passes the most frequently
 * seen text to the view model and clears the counts. List items are built in code as bordered
 * cards showing SPA_PackageId, with tap-to-edit and a swipe-to-delete action.
 */
using BarcodeScanning;
using CommunityToolkit.Mvvm.Messaging;
using static Cyritia.Main.Mobile.Driver.CoreFunctionality.Util;
using Cyritia.Main.Mobile.Driver.Messages;
using Cyritia.Main.Mobile.Driver.ViewModels;
using Cyritia.Main.Mobile.Driver.Views.Menus;
using Cyritia.Main.Mobile.SyncData;
using System.Linq;
using System.Timers;
using System.Windows.Input;
using Sentry;

namespace Cyritia.Main.Mobile.Driver.Views;

public partial class AddPackageByScanningPage : IDisposable
{
    private AddPackageByScanningViewModel _viewModel;

    /// <summary>
    /// One-shot 50 ms timer that re-enables scanning shortly after a detection paused it.
    /// </summary>
    private readonly System.Timers.Timer _cameraPauseTimer;
    private const double _poolingInterval = 1000.0;
    private readonly System.Timers.Timer _poolingTimer;
    /// <summary>
    /// Counts how often each barcode text was detected in the current pooling window. Access is
    /// locked because Elapsed handlers run on thread-pool threads while detections arrive
    /// separately.
    /// </summary>
    private Dictionary<string, int> _poolingResults;

    /// <summary>
    /// Each read of this property builds a new Command instance.
    /// </summary>
    public ICommand DetectionFinishedCommand => new Command<HashSet<BarcodeResult>>((results) => OnDetectionFinished(results));
    public AddPackageByScanningPage()
    {
        // AutoReset false makes both timers one-shot, so they run again only when
        // OnDetectionFinished restarts them.
        _cameraPauseTimer = new System.Timers.Timer() { AutoReset = false, Interval = 50 };
        _poolingTimer = new System.Timers.Timer() { AutoReset = false, Interval = _poolingInterval };
        _poolingResults = new Dictionary<string, int>();
        InitializeComponent();
        BindingContext = _viewModel = new AddPackageByScanningViewModel();
        RecreateTemplate();
        // Handlers are attached after the view model exists, since both of them dereference it.
        _poolingTimer.Elapsed += PoolingTimer_Elapsed;
        _cameraPauseTimer.Elapsed += _cameraPauseTimer_Elapsed;
    }

    private void _cameraPauseTimer_Elapsed(object? sender, ElapsedEventArgs e)
    {
        _viewModel.PauseScanning = false;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();

        // The guard keeps repeated appearances from registering the same recipient twice;
        // OnDisappearing removes this registration.
        if (!WeakReferenceMessenger.Default.IsRegistered<ScanResultMessage>(this))
        {
            WeakReferenceMessenger.Default.Register<ScanResultMessage>(this, (r, m) =>
            {
                _viewModel.AddNewPackage(m.Value);
            });
        }

        App.BlockNavigation = true;
        await CameraView.OnAppearing();
    }

    public void Dispose()
    {
        _viewModel.ShowCamera = false;
        _viewModel.Dispose();
        _viewModel = null;
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        // Only the ScanResultMessage registration is removed here; the RefreshScanItemMessage one
        // from CreateItemTemplate stays.
        WeakReferenceMessenger.Default.Unregister<ScanResultMessage>(this);
    }

    /// <summary>
    /// Runs the search when the entry completes, then reapplies the focus rule so input can
    /// continue.
    /// </summary>
    protected void SearchEntry_Completed(object sender, EventArgs e)
    {
        _viewModel.SearchCommand.Execute(null);
        FocusInput();
    }

    private void FocusInput()
    {
        // Keyboard focus stays on the entry only when the view model reports a Bluetooth scanner;
        // otherwise the entry is unfocused.
        if (_viewModel.HasBTScanner)
        {
            SearchEntry.Focus();
        }
        else
        {
            SearchEntry.Unfocus();
        }
    }

    protected void SearchEntry_Loaded(object sender, EventArgs e)
    {
        FocusInput();
    }

    /// <summary>
    /// Factory for one list item. A shadowed grid (radius 7 on Android, 3 elsewhere) holds a
    /// green-stroked border around a label bound to SPA_PackageId. All of it is wrapped in a
    /// SwipeBox whose tap executes EditPackage with the item's binding context.
    /// </summary>
    private SwipeView CreateItemTemplate()
    {
        var content1 = new Grid
        {
            RowDefinitions = new RowDefinitionCollection(),
            ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition { Width = GridLength.Star },
            },
            RowSpacing = 0,
            ColumnSpacing = 0,
            IsClippedToBounds = false,
            Padding = new Thickness(4, 1.33, 4, 2.67),
            Shadow = new Shadow
            {
                Brush = CyritiaColors.Black,
                Opacity = 0.08f,
                Radius = Microsoft.Maui.Devices.DeviceInfo.Platform == Microsoft.Maui.Devices.DevicePlatform.Android ? 7 : 3,
                Offset = new Point(2, 2),
            }
        };

        var content1Child1 = new Grid
        {
            RowDefinitions = new RowDefinitionCollection(),
            ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition { Width = GridLength.Star },
            },
            RowSpacing = 0,
            ColumnSpacing = 0,
            IsClippedToBounds = false,
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center
        };

        var labelPackageId = new Label
        {
            FontSize = 20,
            FontAttributes = FontAttributes.None,
            FontFamily = CyritiaFonts.RobotoBold,
            HorizontalOptions = LayoutOptions.Fill,
            HorizontalTextAlignment = TextAlignment.Start,
        };

        content1Child1.Children.Add(labelPackageId);

        var content1Child1Border = new Border
        {
            BackgroundColor = CyritiaColors.GrayNegative4,
            Stroke = CyritiaColors.Green1,
            StrokeThickness = 5,
            Padding = new Thickness(0, 0, 0, 0),
            Margin = new Thickness(0, 0, 4, 4),
            Content = content1Child1,
            StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle
            {
                CornerRadius = new CornerRadius(10, 10, 10, 10)
            }
        };

        content1.Children.Add(content1Child1Border);

        labelPackageId.SetBinding(Label.TextProperty, "SPA_PackageId");

        var item = new SwipeBox(content1) {
            CreateSwipeItems = CreateSwipeItems,
            TappedCommand = new Command<object>((bc) =>
            {
                _viewModel.EditPackage.Execute(bc);
            })
        };

        // Because of this guard, only the handler capturing the first item built is registered;
        // items created later add no handler of their own.
        if(!WeakReferenceMessenger.Default.IsRegistered<RefreshScanItemMessage>(this))
        {
            WeakReferenceMessenger.Default.Register<RefreshScanItemMessage>(this, (r, m) =>
            {
                // Reference comparison: swipe items are rebuilt only when the message carries this
                // exact bound object.
                if((object)m.Value == item.BindingContext)
                {
                    CreateSwipeItems(item);
                }
            });
        }

        return item.CreateContextMenus();
    }

    private void CreateSwipeItems(SwipeBox swipeView)
    {
        // Only ShipmentPackage contexts get swipe actions.
        if (swipeView.BindingContext is not ShipmentPackage p)
        {
            return;
        }

        try
        {
            // Both sides are cleared first so a refresh rebuilds the actions instead of appending
            // duplicates.
            swipeView.LeftItems.Clear();
            swipeView.RightItems.Clear();

            // The delete action binds DeletePackageCommand with the package as its parameter, on a
            // red background.
            var removeItem = SwipeBox.CreateSwipeItem(_viewModel, nameof(_viewModel.DeletePackageCommand),
                swipeView.BindingContext!, "", null, Util.GetLocalized("Scan_Btn_DeleteScan"), CyritiaColors.Red, Application.Current.Resources["White"] as Color, true);

            swipeView.LeftItems.Add(removeItem);
        }
        catch (Exception ex)
        {
            Util.LogError(ex);
        }
    }

    private void RecreateTemplate()
    {
        try
        {
            // The DataTemplate calls CreateItemTemplate once for every item it materializes.
            BindableLayout.SetItemTemplate(ItemList, new DataTemplate(CreateItemTemplate));
        }
        catch (Exception ex)
        {
            Util.LogError(ex);
        }
    }

    private void OnDetectionFinished(HashSet<BarcodeResult> results)
    {
        // Only one result from the set is used, and HashSet enumeration order is not defined.
        var barcode = results?.FirstOrDefault()?.DisplayValue;

        if (!String.IsNullOrEmpty(barcode))
        {
            _viewModel.PauseScanning = true;

            lock (_poolingResults)
            {
                // TryAdd fails for a text already present, which is then incremented; detections
                // "A", "A", "B" give A=2, B=1.
                if (!_poolingResults.TryAdd(barcode, 1))
                {
                    _poolingResults[barcode] += 1;
                }
            }

            // The timer starts only if it is idle, so the window runs 1000 ms from the first
            // detection and is not extended by later ones.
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

    private void PoolingTimer_Elapsed(object? sender, ElapsedEventArgs e)
    {
        _viewModel.PauseScanning = true;

        lock (_poolingResults)
        {
            // MaxBy takes the highest count, so A=2, B=1 selects "A"; on a tie, the entry
            // enumerated first wins.
            var bestMatch = _poolingResults.MaxBy(x => x.Value).Key;

            if (bestMatch is not null && !String.IsNullOrEmpty(bestMatch))
            {
                _viewModel.AddNewPackage(bestMatch);
            }

            // Counts are cleared under the same lock so the next window starts empty.
            _poolingResults.Clear();
        }

        _viewModel.PauseScanning = false;
    }
}
