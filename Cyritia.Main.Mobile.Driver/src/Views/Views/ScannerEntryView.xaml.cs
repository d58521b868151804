/*
 * Captures a code from a camera scan, a messenger scan message or typed text and relays it to the
 * screen named by ResponseId as a ScanCommentResultMessage or LoadCarrierResultMessage. Scan
 * messages are received only after Loaded registers for them, and reception stops on Unloaded or
 * when a comment or load-carrier menu message reports false. The color properties are recomputed
 * on every read and refresh on screen only when a change notification is raised for them.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Messaging;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.Managers;
using Cyritia.Main.Mobile.Driver.Messages;

namespace Cyritia.Main.Mobile.Driver.Views.Views;

public partial class ScannerEntryView : ContentView
{
	/// <summary>
	/// TwoWay by default. The value picks which result message is sent, and any value other than
	/// the two literal strings sends none.
	/// </summary>
	public static readonly BindableProperty ResponseIdProperty =
		BindableProperty.Create(
			propertyName: nameof(ResponseId),
			returnType: typeof(string),
			declaringType: typeof(ScannerEntryView),
			defaultValue: null,
			defaultBindingMode: BindingMode.TwoWay);

    public string ResponseId
	{
		get => (string)GetValue(ResponseIdProperty);
		set => SetValue(ResponseIdProperty, value);
	}

	private string _latestScanResult;
    public string LatestScanResult
    {
        get => _latestScanResult;
        set
        {
            if (_latestScanResult != value)
            {
                _latestScanResult = value;
                OnPropertyChanged(nameof(LatestScanResult));
            }
        }
    }

	private bool _isScanning;
    /// <summary>
    /// The setter raises no change notification, so ToggleScanning raises notifications for
    /// IsScanning and ScanButtonColor itself.
    /// </summary>
    public bool IsScanning
    {
        get => _isScanning;
        set
        {
            if (_isScanning != value)
            {
                _isScanning = value;
            }
        }
    }

	public Color ScanButtonColor 
	{ 
		// Red only when not scanning and no hardware scanner is present; in every other case
		// transparent green.
		get => (!IsScanning && !HardwareManager.HasScanner)
            ? (Color)Application.Current?.Resources["CyritiaRed"]!
            : (Color)Application.Current?.Resources["CyritiaGreenTransparent"]!;
	}

	public Color BorderBackgroundColor
	{
		get
		{
			// Scanning takes precedence over the theme: the border is transparent while scanning,
			// otherwise gray chosen by theme.
			var isDarkTheme = App.CurrentTheme == AppTheme.Dark;
			if(IsScanning){
				return Colors.Transparent;
			}
			if(isDarkTheme){
				return CoreFunctionality.Util.CyritiaColors.GrayNegative1_5;
			}
            return CoreFunctionality.Util.CyritiaColors.Gray3;
		}
	}

    public ICommand ScanDetected => 
        new Command<HashSet<BarcodeScanning.BarcodeResult>>((result) =>
        {
            // A null or empty set is ignored. Only one barcode is used, and since HashSet order is
            // unspecified, which one is not defined when several are detected.
            if (result?.Count > 0)
            {
                LatestScanResult = result.FirstOrDefault().DisplayValue;
                OnPropertyChanged(nameof(LatestScanResult));

                if(ResponseId == "ScanCommentResult"){
                    WeakReferenceMessenger.Default.Send(new ScanCommentResultMessage(LatestScanResult));
                }
                if(ResponseId == "LoadCarrierResult"){
					WeakReferenceMessenger.Default.Send(new LoadCarrierResultMessage(LatestScanResult));
                }

                SoundManager.HapticOrVibrate(false);
            }
        });

    public ICommand ToggleScanning => new Command(() =>
    {
        IsScanning = !IsScanning;
        OnPropertyChanged(nameof(IsScanning));
        OnPropertyChanged(nameof(ScanButtonColor));
    });

    public ICommand Clear => new Command(() => {
        LatestScanResult = "";
        OnPropertyChanged(nameof(LatestScanResult));
    });

    public ScannerEntryView()
    {
        InitializeComponent();

		this.Loaded += OnLoaded;
		this.Unloaded += OnUnloaded;
    }

    void OnUnloaded(object sender, EventArgs e)
    {
        // Stops scan messages from reaching this view once it leaves the screen.
        WeakReferenceMessenger.Default.Unregister<ScanResultMessage>(this);
    }

	void OnLoaded(object sender, EventArgs e)
	{
        // The IsRegistered checks matter because Loaded can fire again, and the messenger throws
        // when the same recipient registers twice for one message type.
        if(!WeakReferenceMessenger.Default.IsRegistered<ScanResultMessage>(this)){
			WeakReferenceMessenger.Default.Register<ScanResultMessage>(this, (r, m) =>
			{
				LatestScanResult = m.Value;
				OnPropertyChanged(nameof(LatestScanResult));

				if(ResponseId == "ScanCommentResult"){
					WeakReferenceMessenger.Default.Send(new ScanCommentResultMessage(LatestScanResult));
				}
                if(ResponseId == "LoadCarrierResult"){
					WeakReferenceMessenger.Default.Send(new LoadCarrierResultMessage(LatestScanResult));
                }

				SoundManager.HapticOrVibrate(false);
			});
        }
        if(!WeakReferenceMessenger.Default.IsRegistered<ScanCommentMenuOpenMessage>(this)){
            WeakReferenceMessenger.Default.Register<ScanCommentMenuOpenMessage>(this, (r, m) => 
            {
                // A closing menu (false) stops scan results, while the menu handlers stay
                // registered; the next Loaded registers for scans again.
                if(m.Value == false)
                {
                    WeakReferenceMessenger.Default.Unregister<ScanResultMessage>(this);
                }
            });
        }
        if(!WeakReferenceMessenger.Default.IsRegistered<LoadCarrierMenuOpenMessage>(this)){
            WeakReferenceMessenger.Default.Register<LoadCarrierMenuOpenMessage>(this, (r, m) => 
            {
                if(m.Value == false)
                {
                    WeakReferenceMessenger.Default.Unregister<ScanResultMessage>(this);
                }
            });
        }
	}

    private void Entry_TextChanged(object sender, TextChangedEventArgs e)
    {
        // Relays the LatestScanResult property, not the event's new text.
        if(ResponseId == "ScanCommentResult"){
            WeakReferenceMessenger.Default.Send(new ScanCommentResultMessage(LatestScanResult));
        }
        if(ResponseId == "LoadCarrierResult"){
			WeakReferenceMessenger.Default.Send(new LoadCarrierResultMessage(LatestScanResult));
        }
    }

    private void Entry_Completed(object sender, EventArgs e)
    {
        // With a Bluetooth scanner, focus returns to the entry after Completed so the next scan's
        // input goes there.
        if(StorageManager.Instance.UseBTScanner){
            Entry.Focus();
        }
    }
}
