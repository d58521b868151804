/*
 * Builds a login screen in code and forwards user input to the LoginViewModel held in
 * BindingContext. InitializeComponent creates the visual tree, binds its controls to view-model
 * properties and commands, and hooks entry and button events to the helper handlers. Those
 * handlers copy entry text into the view model or run its LoginCommand. A scanned barcode is
 * checked through NfcBarcodeReader and the title model before NFC is locked and
 * DoLoginByNfcCommand runs. The scanner subscription follows the page's visibility: it is added in
 * the constructor and on appearing, and removed on disappearing.
 */
using System;
using System.Collections.Generic;
using CommunityToolkit.Maui.Behaviors;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Core.Primitives;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Controls.Xaml.Internals;
using Cyritia.Main.Mobile.Driver.Controls;
using Cyritia.Main.Mobile.Driver.Extensions;
using Cyritia.Main.Mobile.Driver.MarkupExtensions;
using Cyritia.Main.Mobile.Driver.Models;
using Cyritia.Main.Mobile.Driver.Shared;
using Cyritia.Main.Mobile.Driver.ViewModels;
using Cyritia.Main.Mobile.Driver.Views.Menus;
using Cyritia.Main.Mobile.Driver.Views.Misc;
using Cyritia.Main.Mobile.Driver.Views.Screens;
using Cyritia.Main.Mobile.Driver.Views.Screens.Preload;
using Cyritia.Main.Mobile.Driver.Views.Screens.Sync;
using SimpleToolkit.Core;
using SkiaSharp.Extended.UI.Controls;
using SkiaSharp.Extended.UI.Controls.Converters;

namespace Cyritia.Main.Mobile.Driver.Views;

public partial class LoginPage : ContentPage
{
    /// <summary>
    /// These fields are assigned in InitializeComponent; null! only silences nullable warnings, so
    /// they must not be read before the constructor has called it.
    /// </summary>
    private Border Disclaimer = null!;
    private StackLayout LoginFrame = null!;
    private StackLayout HostNotUp = null!;
    private Border UsernameBox = null!;
    private Entry UsernameEntry = null!;
    private Border PasswordBox = null!;
    private Entry PasswordEntry = null!;
    private Button LoginButton = null!;
    private ContentButton SettingsButton = null!;
    private SKLottieView CyritiaLogo = null!;
    private Image CyritiaLogoText = null!;
    private Label LabsLabel = null!;

    public LoginPage()
    {
        InitializeComponent();

        BarcodeScannerWrapper.BarcodeScanned += BarcodeScanned;
    }

    #region METHODS

    protected override void OnAppearing()
    {
        base.OnAppearing();

        // Removing first keeps exactly one subscription even though the constructor already added
        // the same handler; removing a delegate that is not subscribed does nothing.
        BarcodeScannerWrapper.BarcodeScanned -= BarcodeScanned;
        BarcodeScannerWrapper.BarcodeScanned += BarcodeScanned;

        BottomMenuView.Close(true);
        ErrorPopup.Close();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();

        // Unsubscribing stops scans made while another page is shown from reaching this page's
        // login logic.
        BarcodeScannerWrapper.BarcodeScanned -= BarcodeScanned;

        BottomMenuView.Close(true);
        ErrorPopup.Close();
    }

    private async void BarcodeScanned(string storageId)
    {
        if (BindingContext is not LoginViewModel vm)
            return;

        (_, _, var result, _, _) = await NfcBarcodeReader.DoRead(storageId);
        // This check comes after the read, so a scan that completes while a warning is showing is
        // dropped instead of replacing that warning.
        if (WarningPopup.IsOpen)
            return;

        if (!result || vm.TitleModel == null)
        {
            WarningPopup.Title = "Login_Error_ResultNull_WrongStorageId_Title";
            WarningPopup.Text = "Login_Error_ResultNull_WrongStorageId_Text";
            WarningPopup.Show();
            return;
        }

        // A title that was read successfully but whose embedded Cn differs from the registry's
        // value is rejected with its own warning.
        if (vm.TitleModel.EmbeddedCyritiaCn != CyritiaRegistry.CyritiaCn)
        {
            WarningPopup.Title = "Login_Error_ResultNotNull_WrongCn_Title";
            WarningPopup.Text = "Login_Error_ResultNotNull_WrongCn_Text";
            WarningPopup.Show();
            return;
        }

        // NFC is locked, and the lock is awaited, before the login command runs.
        await DependencyService.Get<INfcService>().LockNfc();

        vm.DoLoginByNfcCommand?.Execute(BindingContext);
    }

    #endregion METHODS

    #region HELPER METHODS

    private void Username_Completed(object? sender, EventArgs? e) => PasswordEntry.Focus();

    /// <summary>
    /// Pressing Enter on the password field logs in only when the LoginEnabled binding has enabled
    /// the button; otherwise focus just moves to the button.
    /// </summary>
    private void Password_Completed(object? sender, EventArgs? e)
    {
        LoginButton.Focus();
        if (!LoginButton.IsEnabled)
            return;

        Login_Tapped(sender, new TappedEventArgs(null));
    }

    /// <summary>
    /// Does nothing when BindingContext is not a LoginViewModel, for example before the context is
    /// set.
    /// </summary>
    private void Username_Changed(object? sender, TextChangedEventArgs e)
    {
        var vm = BindingContext as LoginViewModel;
        if (vm == null)
            return;

        vm.Username = e.NewTextValue;
    }

    private void Password_Changed(object? sender, TextChangedEventArgs e)
    {
        var vm = BindingContext as LoginViewModel;
        if (vm == null)
            return;

        vm.Password = e.NewTextValue;
    }

    private void Login_Tapped(object? sender, EventArgs e)
    {
        var vm = BindingContext as LoginViewModel;
        vm?.LoginCommand?.Execute(sender);
    }

    /// <summary>
    /// Looks only in application-level resources and returns null when there is no current
    /// Application or the key is missing.
    /// </summary>
    private static object? FindResource(string key)
    {
        object? value = null;
        Application.Current?.Resources.TryGetValue(key, out value);
        return value;
    }

    /// <summary>
    /// Copies the resource value once, so unlike SetDynamicResource the property does not follow
    /// later changes to that resource.
    /// </summary>
    private static void SetResource(BindableObject target, BindableProperty property, string key)
    {
        target.SetValue(property, FindResource(key));
    }

    /// <summary>
    /// Supplies an IProvideValueTarget, as XAML would, so GetTerm sees the target object and
    /// property before producing the string.
    /// </summary>
    private static void SetTerm(BindableObject target, BindableProperty property, string tag)
    {
        var serviceProvider = new XamlServiceProvider();
        serviceProvider.Add(typeof(IProvideValueTarget), new ValueTargetProvider(target, property));
        target.SetValue(property, ((IMarkupExtension<string>)new GetTerm { Tag = tag }).ProvideValue(serviceProvider));
    }

    #endregion HELPER METHODS

    #region LAYOUT

    /// <summary>
    /// Later children of the single-row root grid are drawn above earlier ones, so the menu and
    /// popups added last overlay the form. Content is assigned only after the whole tree is built.
    /// </summary>
    private void InitializeComponent()
    {
        SetResource(this, VisualElement.BackgroundColorProperty, "CyritiaGreen");
        Shell.SetNavBarIsVisible(this, false);
        Shell.SetTabBarIsVisible(this, false);
        SetValue(Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, false);
        HideSoftInputOnTapped = true;
        NavigationPage.SetHasNavigationBar(this, false);
        AutomationId = "LoginView";

        var statusBar = new StatusBarBehavior { StatusBarStyle = StatusBarStyle.LightContent };
        SetResource(statusBar, StatusBarBehavior.StatusBarColorProperty, "CyritiaGreen");
        Behaviors.Add(statusBar);

        var root = new Grid { RowDefinitions = { new RowDefinition(GridLength.Star) } };

        // disclaimer
        Disclaimer = new Border
        {
            IsVisible = true,
            Opacity = 0,
            VerticalOptions = LayoutOptions.Start,
            StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = new CornerRadius(3) },
            Padding = new Thickness(15),
            Margin = new Thickness(15, 70, 15, 0)
        };
        SetResource(Disclaimer, VisualElement.BackgroundColorProperty, "GreenTransparent");
        Disclaimer.SetDynamicResource(Border.StrokeProperty, "CyritiaGreen1");
        var disclaimerLabel = new SuperLabel { FontSize = 12 };
        SetTerm(disclaimerLabel, Label.TextProperty, "Labs_Disclaimer");
        SetResource(disclaimerLabel, Label.TextColorProperty, "White");
        Disclaimer.Content = disclaimerLabel;
        root.Children.Add(Disclaimer);

        // login frame
        LoginFrame = new StackLayout
        {
            VerticalOptions = LayoutOptions.Center,
            Padding = new Thickness(15, 0),
            Spacing = 10,
            Margin = new Thickness(0, 0, 0, 50)
        };

        HostNotUp = new StackLayout { Margin = new Thickness(0, 0, 0, 17), Opacity = 0 };
        HostNotUp.SetBinding(VisualElement.IsVisibleProperty,
            new Binding(nameof(LoginViewModel.HostIsUp), converter: (IValueConverter?)FindResource("InverseBool")));

        var hostStatus = new StackLayout
        {
            HorizontalOptions = LayoutOptions.StartAndExpand,
            Orientation = StackOrientation.Horizontal,
            Spacing = 0,
            Margin = new Thickness(0)
        };
        var hostIndicator = new Frame
        {
            Margin = new Thickness(0, 3, 0, 0),
            CornerRadius = 30,
            Scale = 0.66,
            Rotation = 0,
            MinimumHeightRequest = 5,
            MinimumWidthRequest = 5
        };
        SetResource(hostIndicator, VisualElement.BackgroundColorProperty, "CyritiaRed");
        hostIndicator.SetDynamicResource(Frame.BorderColorProperty, "CyritiaOrange");
        hostStatus.Children.Add(hostIndicator);

        var hostTexts = new StackLayout { Spacing = 0 };
        CompressedLayout.SetIsHeadless(hostTexts, true);
        var serverLabel = new Label
        {
            StyleClass = new List<string> { "Header" },
            Margin = new Thickness(5, 5, 0, 0),
            VerticalOptions = LayoutOptions.End,
            FontSize = 14
        };
        SetResource(serverLabel, Label.TextColorProperty, "White");
        serverLabel.SetBinding(Label.TextProperty, new Binding(nameof(LoginViewModel.FullServerUrl)));
        hostTexts.Children.Add(serverLabel);
        var notReachableLabel = new Label
        {
            Margin = new Thickness(5, 0, 0, 0),
            VerticalOptions = LayoutOptions.Start,
            FontSize = 14
        };
        SetTerm(notReachableLabel, Label.TextProperty, "Server_NotReachable");
        SetResource(notReachableLabel, Label.TextColorProperty, "White");
        hostTexts.Children.Add(notReachableLabel);
        hostStatus.Children.Add(hostTexts);
        HostNotUp.Children.Add(hostStatus);

        var hostDetail = new StackLayout { Margin = new Thickness(2.5, 5, 10, 0) };
        CompressedLayout.SetIsHeadless(hostDetail, true);
        var hostDetailLabel = new Label();
        SetTerm(hostDetailLabel, Label.TextProperty, "Server_NotReachable_Detail");
        SetResource(hostDetailLabel, Label.TextColorProperty, "White");
        hostDetail.Children.Add(hostDetailLabel);
        HostNotUp.Children.Add(hostDetail);
        LoginFrame.Children.Add(HostNotUp);

        // username
        UsernameBox = new Border { StrokeThickness = 1, Padding = new Thickness(8, 0) };
        UsernameBox.SetAppTheme(VisualElement.BackgroundColorProperty, FindResource("White"), FindResource("Gray4.5"));
        UsernameBox.SetDynamicResource(Border.StrokeProperty, "CyritiaGray-2");
        UsernameEntry = new Entry
        {
            AutomationId = "UsernameEntry",
            BackgroundColor = Colors.Transparent,
            HeightRequest = 42
        };
        UsernameEntry.SetBinding(Entry.TextProperty, new Binding(nameof(LoginViewModel.Username)));
        SetTerm(UsernameEntry, Entry.PlaceholderProperty, "Login_Text_Username");
        UsernameEntry.Completed += Username_Completed;
        UsernameEntry.TextChanged += Username_Changed;
        UsernameEntry.SetBinding(VisualElement.IsEnabledProperty, new Binding(nameof(LoginViewModel.GeneralEnabled)));
        UsernameBox.Content = UsernameEntry;
        LoginFrame.Children.Add(UsernameBox);

        // password
        PasswordBox = new Border { StrokeThickness = 1, Padding = new Thickness(8, 0) };
        PasswordBox.SetAppTheme(VisualElement.BackgroundColorProperty, FindResource("White"), FindResource("Gray4.5"));
        PasswordBox.SetDynamicResource(Border.StrokeProperty, "CyritiaGray-2");
        PasswordEntry = new Entry
        {
            AutomationId = "PasswordEntry",
            BackgroundColor = Colors.Transparent,
            HeightRequest = 42,
            IsPassword = true
        };
        PasswordEntry.SetBinding(Entry.TextProperty, new Binding(nameof(LoginViewModel.Password)));
        SetTerm(PasswordEntry, Entry.PlaceholderProperty, "Login_Text_Password");
        PasswordEntry.Completed += Password_Completed;
        PasswordEntry.TextChanged += Password_Changed;
        PasswordEntry.SetBinding(VisualElement.IsEnabledProperty, new Binding(nameof(LoginViewModel.GeneralEnabled)));
        PasswordBox.Content = PasswordEntry;
        LoginFrame.Children.Add(PasswordBox);

        // login button
        LoginButton = new Button
        {
            AutomationId = "LoginButton",
            VerticalOptions = LayoutOptions.Center,
            Opacity = 0,
            Margin = new Thickness(0, 25, 0, 0),
            BorderWidth = 0.75
        };
        SetTerm(LoginButton, Button.TextProperty, "Login_Btn_Login");
        SetResource(LoginButton, VisualElement.BackgroundColorProperty, "CyritiaMint");
        SetResource(LoginButton, Button.BorderColorProperty, "CyritiaMintAttention");
        SetResource(LoginButton, Button.TextColorProperty, "Yellow");
        LoginButton.SetValue(Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific.VisualElement.CanBecomeFirstResponderProperty, true);
        LoginButton.Pressed += Login_Tapped;
        LoginButton.SetBinding(VisualElement.IsEnabledProperty, new Binding(nameof(LoginViewModel.LoginEnabled)));
        var loginTap = new TapGestureRecognizer();
        loginTap.Tapped += Login_Tapped;
        LoginButton.GestureRecognizers.Add(loginTap);
        LoginFrame.Children.Add(LoginButton);
        root.Children.Add(LoginFrame);

        // settings button
        SettingsButton = new ContentButton
        {
            AutomationId = "SettingsButton",
            Margin = new Thickness(0, 15, 15, 0),
            VerticalOptions = LayoutOptions.Start,
            HorizontalOptions = LayoutOptions.EndAndExpand
        };
        SettingsButton.SetBinding(ContentButton.CommandProperty, new Binding(nameof(LoginViewModel.SettingsCommand)));
        SettingsButton.SetBinding(VisualElement.IsEnabledProperty, new Binding(nameof(LoginViewModel.GeneralEnabled)));
        var settingsContent = new StackLayout { Orientation = StackOrientation.Horizontal };
        var settingsLabel = new Label
        {
            FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
            VerticalOptions = LayoutOptions.Center
        };
        SetResource(settingsLabel, Label.TextColorProperty, "CyritiaYellowLogo");
        SetTerm(settingsLabel, Label.TextProperty, "Login_Btn_Settings");
        settingsContent.Children.Add(settingsLabel);
        var settingsIcon = new Icon
        {
            Source = ImageSource.FromFile("settings.png"),
            HeightRequest = 25,
            WidthRequest = 25,
            Margin = new Thickness(3, 3, 0, 0)
        };
        SetResource(settingsIcon, Icon.TintColorProperty, "CyritiaYellowLogo");
        settingsContent.Children.Add(settingsIcon);
        SettingsButton.SetValue(Border.ContentProperty, settingsContent);
        root.Children.Add(SettingsButton);

        // logo
        var logoBox = new Grid
        {
            InputTransparent = true,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            Margin = new Thickness(0, 60, 0, 0),
            HeightRequest = 250,
            WidthRequest = 250
        };
        CyritiaLogo = new SKLottieView { RepeatCount = 0 };
        CyritiaLogo.SetValue(SKLottieView.SourceProperty, new SKLottieImageSourceConverter().ConvertFromInvariantString("logo.json"));
        logoBox.Children.Add(CyritiaLogo);
        root.Children.Add(logoBox);

        CyritiaLogoText = new Image
        {
            Source = ImageSource.FromFile("cyritia_logo_text.png"),
            HorizontalOptions = LayoutOptions.Start,
            VerticalOptions = LayoutOptions.Start,
            Opacity = 0,
            WidthRequest = 100,
            Margin = new Thickness(15, 22, 0, 0)
        };
        root.Children.Add(CyritiaLogoText);

        LabsLabel = new Label
        {
            IsVisible = true,
            Text = "LABS",
            HorizontalOptions = LayoutOptions.Start,
            VerticalOptions = LayoutOptions.Start,
            FontFamily = "RobotoBold",
            FontSize = 14,
            Margin = new Thickness(116, 24, 0, 0)
        };
        SetResource(LabsLabel, Label.TextColorProperty, "Gray0");
        root.Children.Add(LabsLabel);

        // busy indicator
        var busyIndicator = new ActivityIndicator { StyleClass = new List<string> { "BusyIndicatorReplacement" } };
        busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding(nameof(LoginViewModel.LoginRunning)));
        busyIndicator.SetBinding(VisualElement.IsEnabledProperty, new Binding(nameof(LoginViewModel.LoginRunning)));
        busyIndicator.SetBinding(VisualElement.IsVisibleProperty, new MultiBinding
        {
            Converter = (IMultiValueConverter?)FindResource("AllTrue"),
            Bindings =
            {
                new Binding(nameof(LoginViewModel.LoginRunning)),
                new Binding(nameof(LoginViewModel.ManualLogin))
            }
        });
        root.Children.Add(busyIndicator);

        // secondary resource menu
        var secondaryResourceMenu = new BottomMenuView();
        secondaryResourceMenu.SetBinding(BottomMenuView.ItemsSourceProperty, new Binding(nameof(LoginViewModel.SecondaryResourceMenuItems)));
        secondaryResourceMenu.SetValue(BottomMenuView.ChunkSizeProperty, 20);
        secondaryResourceMenu.SetBinding(BottomMenuView.IsOpenProperty, new Binding(nameof(LoginViewModel.SecondaryResourceMenuOpen)));
        secondaryResourceMenu.SetValue(BottomMenuView.ShowSearchProperty, true);
        secondaryResourceMenu.SetBinding(BottomMenuView.CloseCommandProperty, new Binding(nameof(LoginViewModel.AcceptSecondaryResourceCommand)));
        secondaryResourceMenu.SetBinding(BottomMenuView.HideCloseProperty,
            new Binding(nameof(LoginViewModel.SecondaryResourceMenuOptional), BindingMode.OneWay, (IValueConverter?)FindResource("InverseBool")));
        root.Children.Add(secondaryResourceMenu);

        // error popup
        var errorPopup = new ErrorPopup { Margin = new Thickness(0) };
        SetTerm(errorPopup, BottomPopup.TitleProperty, "Login_Error_Title");
        errorPopup.SetBinding(BottomPopup.CloseCommandProperty, new Binding(nameof(LoginViewModel.ConfirmErrorCommand)));
        errorPopup.SetBinding(BottomPopup.DoneCommandProperty, new Binding(nameof(LoginViewModel.ConfirmErrorCommand)));
        errorPopup.SetValue(BottomPopup.HideCloseProperty, true);
        root.Children.Add(errorPopup);

        // initial setup popup
        var setupPopup = new WarningPopup { Margin = new Thickness(0) };
        setupPopup.SetBinding(BottomPopup.IsOpenProperty, new Binding(nameof(LoginViewModel.ShowMessage)));
        setupPopup.SetBinding(BottomPopup.DoneCommandProperty, new Binding(nameof(LoginViewModel.SettingsCommand)));
        setupPopup.SetBinding(BottomPopup.CloseCommandProperty, new Binding(nameof(LoginViewModel.SettingsCommand)));
        setupPopup.SetValue(BottomPopup.IsModalProperty, false);
        SetTerm(setupPopup, BottomPopup.TitleProperty, "Login_Title_InitialSetup");
        SetTerm(setupPopup, BottomPopup.TextProperty, "Login_Text_InitialSetup");
        root.Children.Add(setupPopup);

        // warning popup
        var warningPopup = new WarningPopup { Margin = new Thickness(0) };
        warningPopup.SetBinding(BottomPopup.IsOpenProperty, new Binding(nameof(LoginViewModel.ShowWarning2)));
        SetTerm(warningPopup, BottomPopup.TitleProperty, "Login_Error_Title");
        warningPopup.SetDynamicResource(BottomPopup.HighlightColorProperty, "CyritiaBlue");
        warningPopup.SetBinding(BottomPopup.TextProperty, new Binding(nameof(LoginViewModel.WarningMessage2)));
        warningPopup.SetBinding(BottomPopup.CloseCommandProperty, new Binding(nameof(LoginViewModel.ConfirmErrorCommand)));
        warningPopup.SetBinding(BottomPopup.DoneCommandProperty, new Binding(nameof(LoginViewModel.ConfirmErrorCommand)));
        warningPopup.SetValue(BottomPopup.HideCloseProperty, true);
        root.Children.Add(warningPopup);

        Content = root;
    }

    #endregion LAYOUT
}
