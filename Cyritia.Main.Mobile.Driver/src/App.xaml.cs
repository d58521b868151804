/*
 * Sets up the MAUI application. The constructor wires the shared object creator, registers
 * services with DependencyService, resolves the session, persistence, server and loader objects
 * from the injected provider, and prepares theme tracking and an hourly logout-reminder timer
 * before showing AppShell. The lifecycle overrides then use that state: OnStart logs out any
 * leftover session, hooks battery and safe-area handling and pushes the login page; OnSleep and
 * OnResume start and stop the reminder timer and handle the flashlight; CleanUp stops the session.
 * ApplyTheme rewrites the shared color resources for light or dark mode and compares against
 * CurrentTheme, updated last, to decide whether the light palette must be restored.
 */
using Microsoft.Maui.ApplicationModel;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific;
using Microsoft.Maui.Graphics;
using Cyritia.Main.Mobile.SyncData;
using Cyritia.Main.Mobile.Driver.CoreFunctionality;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.Managers;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.SyncData;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.Shipments.Designs;
using Cyritia.Main.Mobile.Driver.DataMobile;
using Cyritia.Main.Mobile.Driver.Messages;
using Cyritia.Main.Mobile.Driver.Services;
using static Cyritia.Main.Mobile.Driver.ViewModels.ItemsViewModel;
using Cyritia.Main.Mobile.Driver.Views;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Storage;
using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Messaging;
using Application = Microsoft.Maui.Controls.Application;
using ObjectCreator = Cyritia.Main.Mobile.SyncData.ObjectCreator;
using ResourceStatusLog = Cyritia.Main.Mobile.SyncData.ResourceStatusLog;
using Cyritia.Main.Mobile.Driver.ViewModels;

namespace Cyritia.Main.Mobile.Driver;

public partial class App : Microsoft.Maui.Controls.Application
{
    public const string SentryDsn = "https://public-key-placeholder@o0.ingest.sentry.io/0";

    private SessionManager _sessionManager;
    private PersistentData _persistentData;
    private ServerProxy _serverProxy;
    private Loader _loader;
    public static int TabHeight { get; set; }
    public static int TabHeightExtra { get; set; }
    public static double SafeAreaHeightTop { get; set; }
    public static double SafeAreaHeightBottom { get; set; }
    /// <summary>
    /// True while OpenMenus holds at least one entry, so it drops back to false as soon as the
    /// collection is empty.
    /// </summary>
    public static bool HasOpenMenu => OpenMenus.Count > 0;
    /// <summary>
    /// Set once in the constructor from the system theme, then only at the end of ApplyTheme, so
    /// during ApplyTheme it still holds the previous theme.
    /// </summary>
    public static AppTheme CurrentTheme { get; private set; }
    public static int MemoryLeaksDetected { get; set; } = 0;
    public static bool BlockNavigation { get; set; } = false;
    /// <summary>
    /// Created in the constructor but not started there; OnSleep starts it and OnResume stops it,
    /// so reminders only fire while the app is in the background.
    /// </summary>
    public static IDispatcherTimer LogoutReminderTimer { get; set; }

    public App(System.IServiceProvider serviceProvider, ILogger<App> logger)
    {
        // Assigned before any other work in the constructor, so everything after it that goes
        // through the shared SyncData ObjectCreator already gets the DataMobile implementation.
        ObjectCreator.InjectedObjectOrDefault = new DataMobile.ObjectCreator();

        InitializeComponent();

        // These registrations serve DependencyService.Get calls; the four fields below are
        // resolved from the injected service provider instead, which is a separate container.
        DependencyService.Register<Loader>();
        DependencyService.Register<DataStore>();
        DependencyService.Register<SessionManager>();
        DependencyService.Register<PersistentData>();
        DependencyService.Register<LocationManager>();
        DependencyService.Register<ServerProxy>();
        DependencyService.Register<SyncDataLog>();
        DependencyService.Register<ShellTabbarBadgeManager>();

        // GetService returns null for a type the provider does not know, so a missing registration
        // shows up at the Initialize call below as a null reference.
        _loader = serviceProvider.GetService<Loader>();
        _persistentData = serviceProvider.GetService<PersistentData>();
        _sessionManager = serviceProvider.GetService<SessionManager>();
        _serverProxy = serviceProvider.GetService<ServerProxy>();
        _sessionManager.Initialize(false);

        VersionTracking.Track();

        // Written on every construction, so whatever value was stored during the previous session
        // is reset to false at each launch.
        Preferences.Set("CompactDisplayView", false); // people are too dumb to switch back

        On<iOS>().SetEnableAccessibilityScalingForNamedFontSizes(false);

        // Every later system theme switch goes through ApplyTheme; the initial theme is only
        // recorded here and applied in OnStart.
        Application.Current.RequestedThemeChanged += (_, a) =>
        {
            ApplyTheme(a.RequestedTheme);
        };
        // Seeding CurrentTheme with the starting theme makes the first ApplyTheme call in OnStart
        // skip the light remapping when the app starts in light mode, keeping the XAML defaults.
        CurrentTheme = Current.RequestedTheme;

        LogoutReminderTimer = Dispatcher.CreateTimer();
        LogoutReminderTimer.IsRepeating = true;
        // With IsRepeating set, one notification goes out every 60 minutes for as long as the
        // timer runs, e.g. three reminders after three hours in the background.
        LogoutReminderTimer.Interval = TimeSpan.FromMinutes(60);
        LogoutReminderTimer.Tick += (sender, args) =>
        {
            DependencyService.Get<INotificationManager>().SendNotification(Util.GetLocalized("LogoutReminder_Title"), Util.GetLocalized("LogoutReminder_Text"), NotificationCategory.Logout);
        };

        MainPage = new AppShell();
    }

    protected override async void OnStart()
    {
        ApplyTheme(Current.RequestedTheme);

        // Clears notifications queued earlier, such as pending logout reminders, before the new
        // session starts.
        DependencyService.Get<INotificationManager>().CancelPendingNotifications();

        // A non-empty ACD_Guid at start means stored session data is still present, so the app
        // reports work start and then logs out and clears the persisted data.
        if (!string.IsNullOrEmpty(_persistentData.ACD_Guid))
        {
            _serverProxy.SetResourceStatus(ResourceStatusLog.RST_ResourceStatusType.StartWork, Preferences.Get("RES_Id", 0), Preferences.Get("VHC_Id", 0), true); // call this when going into the app without fiddling with the vehicle selection
            // Because of ConfigureAwait(false) the rest of OnStart may continue off the UI thread;
            // the later UI work goes through MainThread and Dispatcher so it still runs on the UI
            // thread.
            await Task.Run(() => _sessionManager.LogoutAndClearPersistentData()).ConfigureAwait(false);
        }

        Battery.BatteryInfoChanged += (_, args) =>
        { // automatically keep the phone awake when it's charging
            // Any power source other than Battery, such as AC, USB or wireless, keeps the screen
            // on.
            DeviceDisplay.KeepScreenOn = args.PowerSource switch
            {
                BatteryPowerSource.Battery => false,
                _ => true
            };
        };

        if (DeviceInfo.Platform == DevicePlatform.iOS)
        {
            // The safe-area insets are read on the main thread and stored in the static properties
            // for layout code to use.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                var safeAreaService = DependencyService.Get<IDeviceSafeInsetsService>();
                App.SafeAreaHeightBottom = safeAreaService.GetSafeAreaBottom();
                App.SafeAreaHeightTop = safeAreaService.GetSafeAreaTop();
            });
        }

        // Use the current built-in font scale
        if (!Cyritia.Main.Mobile.Driver.CoreFunctionality.Managers.StorageManager.Instance.InitializedFontSizeScaling &&
            Cyritia.Main.Mobile.Driver.CoreFunctionality.Managers.StorageManager.Instance.FontSizeScaling == 1.0)
        {
            // A missing font scale service falls back to 1.0; e.g. a system scale of 1.3 is stored
            // as 1.3 and the flag is set, so later launches keep the stored value instead of
            // reading the system scale again.
            double fontScale = DependencyService.Get<IFontScaleService>()?.GetFontScale() ?? 1.0;
            Cyritia.Main.Mobile.Driver.CoreFunctionality.Managers.StorageManager.Instance.FontSizeScaling = fontScale;
            Cyritia.Main.Mobile.Driver.CoreFunctionality.Managers.StorageManager.Instance.InitializedFontSizeScaling = true;
        }

        await Dispatcher.DispatchAsync(async () =>
        {
            // The login page is pushed modally on every start, on top of the AppShell created in
            // the constructor.
            await Shell.Current.Navigation.PushModalAsync(new LoginPage());
        });
    }

    protected override void CleanUp()
    {
        // Pending notifications are cancelled before the session is stopped, then the base cleanup
        // runs last.
        DependencyService.Get<INotificationManager>().CancelPendingNotifications();

        _sessionManager.Stop();

        base.CleanUp();
    }

    protected override async void OnSleep()
    {
        Util.AddBreadcrumb("App sleep");

        // The light is switched off when the app goes to sleep; OnResume switches it back on when
        // HardwareManager.ShouldRestoreState is set.
        if (HardwareManager.FlashlightOn)
        {
            await HardwareManager.SetFlashlight(false, true);
        }

        // All three conditions must hold: logged in, no active items, and iOS; otherwise no logout
        // reminder is scheduled.
        if (_sessionManager.LoggedIn && ItemsViewModel.StaticItemsViewModel.ActiveItems.Count == 0 && DeviceInfo.Platform == DevicePlatform.iOS)
        {
            LogoutReminderTimer.Start();
        }

        InForeground = false;
    }

    protected override async void OnResume()
    {
        InForeground = true;

        // Only checked when the session reports connected and logged on and ACD_Guid is not the
        // empty string; the check runs on the thread pool so the resume path does not block the UI
        // thread.
        if (_sessionManager.ConnectedAndLoggedOn && _persistentData.ACD_Guid != string.Empty)
        {
            await Task.Run(() => _serverProxy.VerifyConnection()); // Just to check if we're really still connected, because Microsoft just marks themselves as connected in the background apparently
        }

        if (HardwareManager.ShouldRestoreState)
        {
            await HardwareManager.SetFlashlight(true, false);
        }

        // Stopping on every resume ends the hourly reminders whether or not OnSleep started the
        // timer.
        LogoutReminderTimer.Stop();

        Util.AddBreadcrumb("App resume");
    }

    protected override void OnAppLinkRequestReceived(Uri uri)
    {
        // The absolute URI is broadcast through the weak-reference messenger; if no recipient is
        // registered for OpenUrlMessage, the message is dropped.
        WeakReferenceMessenger.Default.Send(new OpenUrlMessage(uri.AbsoluteUri));

        base.OnAppLinkRequestReceived(uri);
    }

    private void ApplyTheme(AppTheme theme)
    {
        // Subscribers receive the new theme before the resources are rewritten.
        WeakReferenceMessenger.Default.Send(new AppThemeChangedMessage(theme));
        ResourceDictionary allColors = Application.Current.Resources;
        if (theme == AppTheme.Dark)
        {
            // The dark palette inverts the gray scale: each light-end key takes a dark base key
            // and the reverse, so CyritiaWhite becomes Black and CyritiaBlack becomes White.
            // Several neighbours share a base value, e.g. CyritiaGray2.5 and CyritiaGray2 both map
            // to Gray-0.5.
            allColors["CyritiaGray5"] = allColors["Gray-4"];
            allColors["CyritiaGray4"] = allColors["Gray-3"];
            allColors["CyritiaGray3.5"] = allColors["Gray-2"];
            allColors["CyritiaGray3"] = allColors["Gray-1"];
            allColors["CyritiaGray2.5"] = allColors["Gray-0.5"];
            allColors["CyritiaGray2"] = allColors["Gray-0.5"];
            allColors["CyritiaGray1.5"] = allColors["Gray0"];
            allColors["CyritiaGray1"] = allColors["Gray0.5"];
            allColors["CyritiaGray0.5"] = allColors["Gray0.5"];
            allColors["CyritiaGray0"] = allColors["Gray1"];
            allColors["CyritiaGray-0.5"] = allColors["Gray1.5"];
            allColors["CyritiaGray-1"] = allColors["Gray2"];
            allColors["CyritiaGray-1.5"] = allColors["Gray3"];
            allColors["CyritiaGray-2"] = allColors["Gray3.5"];
            allColors["CyritiaGray-2.5"] = allColors["Gray4"];
            allColors["CyritiaGray-3"] = allColors["Gray4"];
            allColors["CyritiaGray-3.5"] = allColors["Gray5"];
            allColors["CyritiaGray-4"] = allColors["Black"];
            allColors["CyritiaGray-5"] = allColors["Black"];
            allColors["CyritiaWhite"] = allColors["Black"];
            allColors["CyritiaBlack"] = allColors["White"];
            // Dark variants are derived from the base keys, never from the Cyritia keys, so
            // applying dark twice does not compound the luminosity or saturation shift.
            allColors["CyritiaGreenDynamic"] = ((Color)allColors["GreenDynamic"]).AddLuminosity(0.4f).WithSaturation(0.13f);
            // AddLuminosity shifts the base lightness by the given amount while WithSaturation
            // sets an absolute value, e.g. a base lightness of 0.3 becomes 0.7 here, and
            // saturation becomes 0.23 whatever the base had.
            allColors["CyritiaGreenTransparent"] = ((Color)allColors["GreenTransparent"]).AddLuminosity(0.4f).WithSaturation(0.23f);
            allColors["CyritiaMint"] = ((Color)allColors["Mint"]).AddLuminosity(-0.125f).WithSaturation(0.3f);
            allColors["CyritiaMintAttention"] = ((Color)allColors["MintAttention"]).AddLuminosity(-0.2f).WithSaturation(0.3f);
            allColors["CyritiaMintLight"] = ((Color)allColors["MintLight"]).AddLuminosity(-0.2f).WithSaturation(0.3f);
            allColors["CyritiaYellow"] = ((Color)allColors["Yellow"]).AddLuminosity(-0.2f).WithSaturation(0.22f);
            allColors["CyritiaOrange"] = ((Color)allColors["Orange"]).AddLuminosity(0.2f).WithSaturation(0.5f);
            allColors["CyritiaOrangeAlt"] = ((Color)allColors["OrangeAlt"]).AddLuminosity(-0.1f).WithSaturation(0.4f);
            allColors["CyritiaRed"] = ((Color)allColors["Red"]).AddLuminosity(0.2f);
            allColors["CyritiaBlue"] = ((Color)allColors["Blue"]).AddLuminosity(-0.1f).WithSaturation(0.3f);
            allColors["NavBar"] = allColors["NavBarBlack"];
            allColors["NavBarTransparent"] = allColors["NavBarTransparentBlack"];
            allColors["SelectionBorder"] = allColors["Purple"];
            allColors["Separator"] = allColors["Black"];
            allColors["PopupBackgroundSemiTransparent"] = allColors["PopupBackgroundSemiTransparentDark"];
            allColors["PopupBackgroundLessTransparent"] = allColors["PopupBackgroundLessTransparentDark"];
        }
        else if ((theme == AppTheme.Light && CurrentTheme != AppTheme.Light) || (theme == AppTheme.Unspecified && CurrentTheme != AppTheme.Unspecified))
        {
            allColors["CyritiaGray5"] = allColors["Gray5"];
            allColors["CyritiaGray4"] = allColors["Gray4"];
            allColors["CyritiaGray3.5"] = allColors["Gray3.5"];
            allColors["CyritiaGray3"] = allColors["Gray3"];
            allColors["CyritiaGray2.5"] = allColors["Gray2.5"];
            allColors["CyritiaGray2"] = allColors["Gray2"];
            allColors["CyritiaGray1.5"] = allColors["Gray1.5"];
            allColors["CyritiaGray1"] = allColors["Gray1"];
            allColors["CyritiaGray0.5"] = allColors["Gray0.5"];
            allColors["CyritiaGray0"] = allColors["Gray0"];
            allColors["CyritiaGray-0.5"] = allColors["Gray-0.5"];
            allColors["CyritiaGray-1"] = allColors["Gray-1"];
            allColors["CyritiaGray-1.5"] = allColors["Gray-1.5"];
            allColors["CyritiaGray-2"] = allColors["Gray-2"];
            allColors["CyritiaGray-2.5"] = allColors["Gray-2.5"];
            allColors["CyritiaGray-3"] = allColors["Gray-3"];
            allColors["CyritiaGray-3.5"] = allColors["Gray-3.5"];
            allColors["CyritiaGray-4"] = allColors["Gray-4"];
            allColors["CyritiaGray-5"] = allColors["Gray-5"];
            allColors["CyritiaWhite"] = allColors["White"];
            allColors["CyritiaBlack"] = allColors["Black"];
            allColors["CyritiaGreenTransparent"] = allColors["GreenTransparent"];
            allColors["CyritiaGreenDynamic"] = allColors["GreenDynamic"];
            allColors["CyritiaMint"] = allColors["Mint"];
            allColors["CyritiaMintAttention"] = allColors["MintAttention"];
            allColors["CyritiaMintLight"] = allColors["MintLight"];
            allColors["CyritiaYellow"] = allColors["Yellow"];
            allColors["CyritiaOrange"] = allColors["Orange"];
            allColors["CyritiaOrangeAlt"] = allColors["OrangeAlt"];
            allColors["CyritiaRed"] = allColors["Red"];
            allColors["CyritiaBlue"] = allColors["Blue"];
            allColors["NavBar"] = allColors["NavBarWhite"];
            allColors["NavBarTransparent"] = allColors["NavBarTransparentWhite"];
            allColors["SelectionBorder"] = allColors["GreenTransparent"];
            allColors["Separator"] = allColors["Gray-4"];
            allColors["PopupBackgroundSemiTransparent"] = allColors["PopupBackgroundSemiTransparentLight"];
            allColors["PopupBackgroundLessTransparent"] = allColors["PopupBackgroundLessTransparentLight"];
        }
        // These notifications fire for every theme passed in, including when neither branch above
        // changed any resource.
        OnPropertyChanged("Green");
        OnPropertyChanged("Green1");
        OnPropertyChanged("Mint");
        OnPropertyChanged("MintAttention");
        OnPropertyChanged("Yellow");
        OnPropertyChanged("Orange");
        OnPropertyChanged("OrangeAlt");
        OnPropertyChanged("Red");
        OnPropertyChanged("Blue");
        OnPropertyChanged("LinkBlue");
        OnPropertyChanged("Gray5");
        OnPropertyChanged("Gray4_5");
        OnPropertyChanged("Gray4");
        OnPropertyChanged("Gray3_5");
        OnPropertyChanged("Gray3");
        OnPropertyChanged("Gray2_5");
        OnPropertyChanged("Gray2");
        OnPropertyChanged("Gray1_5");
        OnPropertyChanged("Gray1");
        OnPropertyChanged("Gray0_5");
        OnPropertyChanged("Gray0");
        OnPropertyChanged("GrayNegative0_5");
        OnPropertyChanged("GrayNegative1");
        OnPropertyChanged("GrayNegative1_5");
        OnPropertyChanged("GrayNegative2");
        OnPropertyChanged("GrayNegative2_5");
        OnPropertyChanged("GrayNegative3");
        OnPropertyChanged("GrayNegative4");
        OnPropertyChanged("GrayNegative5");
        OnPropertyChanged("Black");
        OnPropertyChanged("White");
        OnPropertyChanged("Transparent");
        // Reloading the default design and asking views and menus to rebuild picks up the
        // rewritten resources in already created views.
        _loader.Load(_loader.DefaultDesignName);
        WeakReferenceMessenger.Default.Send(new RecreateViewsMessage(recreateMenus: true));
        // Updated last on purpose: the light-branch check above compares against the previous
        // theme, so assigning it earlier would stop the light palette from ever being restored
        // after dark mode.
        CurrentTheme = theme;
    }
}
