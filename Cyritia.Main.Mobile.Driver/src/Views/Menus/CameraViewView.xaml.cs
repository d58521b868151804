/*
 * Wraps a barcode-scanning CameraView in a content view so that a hosting page can set scanner
 * options through bindable properties. The camera is not created in the constructor. It is built
 * once, in OnAppearing, after camera permission is granted: the current property values are copied
 * onto it and it is added to CameraGrid. After that, only ShowScan, TorchOn, CameraExpanded,
 * CameraHeight and the detection command are forwarded to the live camera through change
 * callbacks. OnDisappearing pauses capture, and Dispose releases the platform handler.
 */
using System.Windows.Input;
using BarcodeScanning;
using Microsoft.Maui.ApplicationModel;
using Cyritia.Main.Mobile.Driver.CoreFunctionality;

namespace Cyritia.Main.Mobile.Driver.Views.Menus;

public partial class CameraViewView : ContentView
{
    #region Bindable Properties
    /// <summary>
    /// The default is a fixed enum value given by number. With one-way binding the host's value
    /// flows in, but it reaches the camera only when OnAppearing builds it, because this property
    /// has no change callback.
    /// </summary>
    public static readonly BindableProperty BarcodeSymbologiesProperty = BindableProperty.Create("BarcodeSymbologies",
        typeof(BarcodeFormats), typeof(CameraViewView),
        (BarcodeFormats)131072, BindingMode.OneWay);
    public BarcodeFormats BarcodeSymbologies
    {
        get => (BarcodeFormats)GetValue(BarcodeSymbologiesProperty);
        set => SetValue(BarcodeSymbologiesProperty, value);
    }

    /// <summary>
    /// OneWayToSource pushes this property's value back to the binding source rather than reading
    /// it from there. The value is applied only at build time.
    /// </summary>
    public static readonly BindableProperty CaptureQualityProperty = BindableProperty.Create("CaptureQuality",
        typeof(CaptureQuality), typeof(CameraViewView),
        CaptureQuality.Medium, BindingMode.OneWayToSource);
    public CaptureQuality CaptureQuality
    {
        get => (CaptureQuality)GetValue(CaptureQualityProperty);
        set => SetValue(CaptureQualityProperty, value);
    }

    /// <summary>
    /// Drives CameraEnabled and IsVisible together, so a hidden camera is also not capturing. The
    /// callback forwards changes once the camera exists.
    /// </summary>
    public static readonly BindableProperty ShowScanProperty = BindableProperty.Create("ShowScan",
        typeof(bool), typeof(CameraViewView),
        false, BindingMode.OneWay, propertyChanged: ShowScanChanged);
    public bool ShowScan
    {
        get => (bool)GetValue(ShowScanProperty);
        set => SetValue(ShowScanProperty, value);
    }

    public static readonly BindableProperty OnDetectionFinishedCommandProperty = BindableProperty.Create("OnDetectionFinishedCommand",
        typeof(ICommand), typeof(CameraViewView),
        null, BindingMode.OneWay, propertyChanged: OnDetectionFinishedCommandChanged);
    public ICommand OnDetectionFinishedCommand
    {
        get => (ICommand)GetValue(OnDetectionFinishedCommandProperty);
        set => SetValue(OnDetectionFinishedCommandProperty, value);
    }

    /// <summary>
    /// Both height and width default to -1. Height changes are forwarded as HeightRequest, while
    /// CameraWidth is read only when the camera is built.
    /// </summary>
    public static readonly BindableProperty CameraHeightProperty = BindableProperty.Create("CameraHeight",
        typeof(double), typeof(CameraViewView),
        -1d, BindingMode.OneWay, propertyChanged: CameraHeightChanged);
    public double CameraHeight
    {
        get => (double)GetValue(CameraHeightProperty);
        set => SetValue(CameraHeightProperty, value);
    }

    public static readonly BindableProperty CameraWidthProperty = BindableProperty.Create("CameraWidth",
        typeof(double), typeof(CameraViewView),
        -1d, BindingMode.OneWayToSource);
    public double CameraWidth
    {
        get => (double)GetValue(CameraWidthProperty);
        set => SetValue(CameraWidthProperty, value);
    }

    public static readonly BindableProperty PoolingIntervalProperty = BindableProperty.Create("PoolingInterval",
        typeof(int), typeof(CameraViewView),
        0, BindingMode.OneWayToSource);
    public int PoolingInterval
    {
        get => (int)GetValue(PoolingIntervalProperty);
        set => SetValue(PoolingIntervalProperty, value);
    }

    public static readonly BindableProperty TapToFocusEnabledProperty = BindableProperty.Create("TapToFocusEnabled",
        typeof(bool), typeof(CameraViewView),
        false, BindingMode.OneWayToSource);
    public bool TapToFocusEnabled
    {
        get => (bool)GetValue(TapToFocusEnabledProperty);
        set => SetValue(TapToFocusEnabledProperty, value);
    }

    public static readonly BindableProperty VibrationOnDetectedProperty = BindableProperty.Create("VibrationOnDetected",
        typeof(bool), typeof(CameraViewView),
        false, BindingMode.OneWayToSource);
    public bool VibrationOnDetected
    {
        get => (bool)GetValue(VibrationOnDetectedProperty);
        set => SetValue(VibrationOnDetectedProperty, value);
    }

    public static readonly BindableProperty AimModeProperty = BindableProperty.Create("AimMode",
        typeof(bool), typeof(CameraViewView),
        false, BindingMode.OneWayToSource);
    public bool AimMode
    {
        get => (bool)GetValue(AimModeProperty);
        set => SetValue(AimModeProperty, value);
    }

    public static readonly BindableProperty TorchOnProperty = BindableProperty.Create("TorchOn",
        typeof(bool), typeof(CameraViewView),
        false, BindingMode.OneWayToSource, propertyChanged: TorchOnChanged);
    public bool TorchOn
    {
        get => (bool)GetValue(TorchOnProperty);
        set => SetValue(TorchOnProperty, value);
    }

    public static readonly BindableProperty CameraExpandedProperty = BindableProperty.Create("CameraExpanded",
        typeof(bool), typeof(CameraViewView),
        false, BindingMode.OneWayToSource, propertyChanged: CameraExpandedChanged);
    public bool CameraExpanded
    {
        get => (bool)GetValue(CameraExpandedProperty);
        set => SetValue(CameraExpandedProperty, value);
    }
    #endregion

    #region Bindable property functions
    /// <summary>
    /// Like the other change callbacks below, this does nothing until OnAppearing has created
    /// CameraView. A value set earlier stays in the bindable property, and the options copied in
    /// OnAppearing are applied when the camera is built.
    /// </summary>
    private static void CameraExpandedChanged(BindableObject bindable, object oldValue, object newValue)
    {
        CameraViewView view = (CameraViewView)bindable;
        if (view.CameraView != null)
        {
            view.CameraView!.CameraExpanded = (bool)newValue;
        }
    }

    private static void CameraHeightChanged(BindableObject bindable, object oldValue, object newValue)
    {
        CameraViewView view = (CameraViewView)bindable;
        if (view.CameraView != null)
        {
            view.CameraView!.HeightRequest = (double)newValue;
        }
    }

    /// <summary>
    /// Example: setting ShowScan to false hides the camera and stops capture. Setting it back to
    /// true shows the camera and re-enables capture, which also undoes the pause made by
    /// OnDisappearing.
    /// </summary>
    private static void ShowScanChanged(BindableObject bindable, object oldValue, object newValue)
    {
        CameraViewView view = (CameraViewView)bindable;
        if (view.CameraView != null)
        {
            view.CameraView!.CameraEnabled = (bool)newValue;
            view.CameraView!.IsVisible = (bool)newValue;
        }
    }

    private static void TorchOnChanged(BindableObject bindable, object oldValue, object newValue)
    {
        CameraViewView view = (CameraViewView)bindable;
        if (view.CameraView != null)
        {
            view.CameraView!.TorchOn = (bool)newValue;
        }
    }

    /// <summary>
    /// Replacing the command after the build swaps it on the live camera, and a null value is
    /// passed through unchanged.
    /// </summary>
    private static void OnDetectionFinishedCommandChanged(BindableObject bindable, object oldValue, object newValue)
    {
        CameraViewView view = (CameraViewView)bindable;
        if (view.CameraView != null)
        {
            view.CameraView!.OnDetectionFinishedCommand = (ICommand)newValue;
        }
    }
    #endregion

    //Public-not-bindable properties
    public CameraView CameraView;

    /// <summary>
    /// Only loads the XAML. CameraView stays null until OnAppearing succeeds, which is why every
    /// use of it is null-checked.
    /// </summary>
    public CameraViewView()
    {
        InitializeComponent();
    }

    ///<summary>
    ///Asynchronously call this function OUTSIDE
    ///any blocking function e.g. Device.InvokeOnMainThread
    ///in the OnAppearing() of the page hosting this View
    ///</summary>
    public async Task OnAppearing()
    {
        // The empty-grid check is the guard against building twice. Because of short-circuit
        // evaluation, permission is requested only while the grid is empty, and the camera is
        // built only if Util.GrantMe returns true. A refused permission leaves the grid empty, so
        // the next OnAppearing asks again.
        if ((CameraGrid.Count == 0) && (await Util.GrantMe(new Permissions.Camera(), true)))
        {
            CameraView = new CameraView
            {
                TapToFocusEnabled = TapToFocusEnabled,
                VibrationOnDetected = VibrationOnDetected,
                CaptureQuality = CaptureQuality,
                VerticalOptions = this.VerticalOptions,
                BarcodeSymbologies = BarcodeSymbologies,
                HeightRequest = CameraHeight,
                WidthRequest = CameraWidth,
                CameraEnabled = ShowScan,
                IsVisible = ShowScan,
                AimMode = AimMode,
                TorchOn = TorchOn,
                PoolingInterval = PoolingInterval

            };
            // The command is assigned after the initializer, and then the view is added to the
            // grid. From then on the grid is non-empty, so later calls take the else branch.
            CameraView.OnDetectionFinishedCommand = OnDetectionFinishedCommand;

            CameraGrid.Add(CameraView);
        }
        else if (CameraView != null)
        {
            // Re-entry path: the camera already exists, so only capture is switched to match
            // ShowScan. The other options are not copied again.
            CameraView.CameraEnabled = ShowScan;
        }
    }

    public void OnDisappearing()
    {
        if (CameraView != null)
        {
            // Only capture is stopped, and the view stays in the grid. The next OnAppearing then
            // finds the grid non-empty and does not rebuild or re-ask permission, and turns capture
            // back on when ShowScan is true. Setting ShowScan to true also turns capture back on.
            CameraView.CameraEnabled = false;
        }
    }

    /// <summary>
    /// Disconnects the platform handler and drops the reference. Afterwards the change callbacks
    /// and OnDisappearing find CameraView null and skip it.
    /// </summary>
    public void Dispose()
    {
        if (CameraView != null)
        {
            CameraView.Handler?.DisconnectHandler();
            CameraView = null;
        }
    }
}
