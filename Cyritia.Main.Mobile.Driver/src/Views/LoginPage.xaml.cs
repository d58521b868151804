/*
 * Drives the login screen: an intro animation plays, then the page either reveals the username and
 * password form or starts an automatic login with the stored credentials. Messenger handlers
 * registered in the constructor tie view-model events to animations. On a successful login the
 * page animates out, calls FinishLogin and unregisters all four handlers. OnAppearing runs the
 * one-time setup of views, permissions, notifications and the server check. It stops repeating
 * that setup only once a server address is stored.
 */
using CommunityToolkit.Maui.Core.Platform;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui;
using Microsoft.Maui.Animations;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Storage;
using Cyritia.Main.Mobile.Driver.CoreFunctionality;
using Cyritia.Main.Mobile.Driver.Messages;
using Cyritia.Main.Mobile.Driver.Services;
using Cyritia.Main.Mobile.Driver.ViewModels;

using Animation = Microsoft.Maui.Controls.Animation;

namespace Cyritia.Main.Mobile.Driver.Views;

public partial class LoginPage : ContentPage
{
    /// <summary>
    /// Also serves as the BindingContext, and every method reads settings through its Storage.
    /// </summary>
    readonly LoginViewModel _vm;
    /// <summary>
    /// Becomes true only when Storage.Server is non-blank, so each OnAppearing before that repeats
    /// the full setup.
    /// </summary>
    bool _hasRun;
    /// <summary>
    /// Starts true and is set from HideDisclaimerMessage; it decides whether the form reveal fades
    /// the Disclaimer back in.
    /// </summary>
    bool _showDisclaimer;

    public LoginPage()
    {
        _showDisclaimer = true;

        InitializeComponent();
        BindingContext = _vm = new LoginViewModel();

        WeakReferenceMessenger.Default.Register<LoginAboutToCompleteMessage>(this, async (r, m) =>
        {
            await RunLoginAnimationsAndFinish();
        });

        // Both flags true: the form is shown even when credentials are saved, and the 1400 ms and
        // logo-fade waits are skipped.
        WeakReferenceMessenger.Default.Register<LoginFailedMessage>(this, async (r, m) =>
        {
            await SetupLoginViewsOrAutoLogin(true, true);
        });

        WeakReferenceMessenger.Default.Register<ClosingSettingsMessage>(this, (r, m) =>
        {
            // Reuses the appearing logic after settings close, so a server entered there can now
            // let the first-run setup finish.
            OnAppearing();
        });

        WeakReferenceMessenger.Default.Register<HideDisclaimerMessage>(this, async (r, m) =>
        {
            // The fade is awaited before the flag is stored; a message value of false keeps the
            // disclaimer eligible to reappear on the next reveal.
            await Disclaimer.FadeTo(0, 100, Easing.Linear);
            _showDisclaimer = !m.Value;
        });
    }

#pragma warning disable CA
    /// <summary>
    /// Adds spans in a fixed order: text before the first placeholder, the link, text between, the
    /// email, text after. For "Read {0} or mail {1}." the parts are "Read ", " or mail " and ".".
    /// With no placeholders, both link and email follow the whole template.
    /// </summary>
    private FormattedString CreateTextWithLink(string template, string linkText, string linkUrl, string emailText)
    {
        var formattedString = new FormattedString();

        // Split the template string by placeholders
        var parts = template.Split(new[] { "{0}", "{1}" }, StringSplitOptions.None);

        // Add the first part
        if (parts.Length > 0)
        {
            formattedString.Spans.Add(new Span { Text = parts[0] });
        }

        // Add the hyperlink
        var linkSpan = new Span
        {
            Text = linkText,
            TextColor = new Color(224, 107, 27),
            TextDecorations = TextDecorations.Underline
        };
        // Tapping the span opens linkUrl through the platform launcher.
        linkSpan.GestureRecognizers.Add(new TapGestureRecognizer
        {
            Command = new Command(async () => await Launcher.OpenAsync(linkUrl))
        });
        formattedString.Spans.Add(linkSpan);

        // Add the second part if exists
        if (parts.Length > 1)
        {
            formattedString.Spans.Add(new Span { Text = parts[1] });
        }

        // Add the email
        var emailSpan = new Span
        {
            Text = emailText, // Keep as is
            TextColor = new Color(224, 107, 27),
            TextDecorations = TextDecorations.Underline
        };
        // The tap opens a mailto: URI built from emailText.
        emailSpan.GestureRecognizers.Add(new TapGestureRecognizer
        {
            Command = new Command(async () => await Launcher.OpenAsync($"mailto:{emailText}"))
        });
        formattedString.Spans.Add(emailSpan);

        // Add remaining parts of the original string
        if (parts.Length > 2)
        {
            formattedString.Spans.Add(new Span { Text = parts[2] });
        }

        return formattedString;
    }
#pragma warning restore CA

    async Task RunLoginAnimationsAndFinish()
    {
        UsernameEntry.Unfocus();
        PasswordEntry.Unfocus();

        // The form was only revealed on the manual path, so only then is there anything to slide
        // away.
        if (_vm.ManualLogin)
        {
            // These fades are not awaited, so they run alongside the awaited 150 ms slide of
            // LoginFrame.
            if (Disclaimer.IsVisible) Disclaimer.FadeTo(0, 200, Easing.SinIn);
            if (HostNotUp.IsVisible) HostNotUp.FadeTo(0, 150);
            await LoginFrame.TranslateTo(0, 1000, 150, Easing.SinIn);
            SettingsButton.TranslateTo(0, -300, 150, Easing.SinIn);
            CyritiaLogoText.FadeTo(0, 100, Easing.SinIn);
            LabsLabel.FadeTo(0, 66, Easing.SinIn);
            await CyritiaLogoText.TranslateTo(0, -300, 100, Easing.SinIn);
        }

        // These are set directly so the elements also end up hidden on the auto-login path, where
        // no exit animation ran.
        CyritiaLogo.IsAnimationEnabled = false;

        CyritiaLogoText.Opacity = 0;
        Disclaimer.Opacity = 0;
        LabsLabel.Opacity = 0;

        SettingsButton.Opacity = 0;
        SettingsButton.IsVisible = false;

        // The handlers stay registered until FinishLogin completes.
        await _vm.FinishLogin();

        // Ensures we forget about the view model when operating
        WeakReferenceMessenger.Default.Unregister<LoginAboutToCompleteMessage>(this);
        WeakReferenceMessenger.Default.Unregister<LoginFailedMessage>(this);
        WeakReferenceMessenger.Default.Unregister<ClosingSettingsMessage>(this);
        WeakReferenceMessenger.Default.Unregister<HideDisclaimerMessage>(this);
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();

        // Puts the form in its collapsed start state before the view model refreshes.
        if (!_hasRun) SetupInitialView();
        _vm.OnAppearing();

        if (_hasRun) return;
        // Set before the awaits below, so a second OnAppearing arriving meanwhile returns early
        // once a server is stored.
        _hasRun = !string.IsNullOrWhiteSpace(_vm.Storage.Server);

        // A user who has never logged in always gets the manual form.
        await SetupLoginViewsOrAutoLogin(!_vm.Storage.HasEverLoggedIn);

        await EnsureLocationPermissionsOrWarn();

        WeakReferenceMessenger.Default.Send(new SetupNotificationsMessage(true));

        // Cleared only after the permission check, which reads FirstLaunch to decide whether to
        // show the location disclaimer.
        _vm.Storage.FirstLaunch = false;

        await EnsureServerSet();
    }
    protected override void OnDisappearing()
    {
        WeakReferenceMessenger.Default.Send(new LoginPageDisappearedMessage(true));
    }

    /// <summary>
    /// Always returns true, so the page is never popped; the app quits unless the secondary
    /// resource menu is open.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        if (!_vm.SecondaryResourceMenuOpen)
            Application.Current.Quit();

        return true;
    }

    async Task EnsureLocationPermissionsOrWarn()
    {
        // The camera permission is requested first, and a message is sent only if it is granted.
        var cameraGranted = await Util.GrantMe(new Permissions.Camera());
        if (cameraGranted) WeakReferenceMessenger.Default.Send(new CameraPermissionApprovedMessage(true));

        var backgroundStatus = await Util.CheckStatusAsync(new Permissions.LocationAlways());
        // True only when both the LocationAlways and LocationWhenInUse statuses are Denied.
        var foregroundOnly = backgroundStatus == PermissionStatus.Denied && await Util.CheckStatusAsync(new Permissions.LocationWhenInUse()) == PermissionStatus.Denied;

        var isiOS = DeviceInfo.Platform == DevicePlatform.iOS;
        var isAndroid = DeviceInfo.Platform == DevicePlatform.Android;
        // Android only. Example: not first launch, DisableGPS false, background status Granted, so
        // foregroundOnly is false and the disclaimer shows.
        var shouldDisplayDisclaimer = !isiOS && isAndroid && (_vm.Storage.FirstLaunch || (!foregroundOnly && !_vm.Storage.DisableGPS));

        if (shouldDisplayDisclaimer)
        {
            var accepted = await DisplayAlert(Util.GetLocalized("Disclaimer_Location_Title"), Util.GetLocalized("Disclaimer_Location_Text"), Util.GetLocalized("Common_Accept"), Util.GetLocalized("Common_Reject"));

            if (accepted)
            {
                // Rejecting the alert skips every location request.
                var disclaimedPermission = await DependencyService.Get<IRequestLocationPermissionService>().EnsureGranted();
                // Falls back to the LocationAlways request when the service reports failure,
                // outside first launch and with GPS enabled.
                if (!disclaimedPermission && !_vm.Storage.FirstLaunch && !_vm.Storage.DisableGPS)
                {
                    var backgroundGranted = await Util.GrantMe(new Permissions.LocationAlways());
                    if (!backgroundGranted)
                    {
                        await DisplayAlert(Util.GetLocalized("Permission_Title_Location"), Util.GetLocalized("Permission_Text_Location"), Util.GetLocalized("Common_Ok"));
                        // Opens the app's system settings so the permission can be granted by
                        // hand.
                        AppInfo.ShowSettingsUI();
                    }
                }
            }
        }
    }

    async Task EnsureServerSet()
    {
        if (string.IsNullOrWhiteSpace(_vm.Storage.Server))
        {
            // After 2.5 s with no server, ShowMessage is set on the main thread because this
            // continuation may not be on the UI thread.
            await Task.Delay(2500);
            MainThread.BeginInvokeOnMainThread(() => _vm.ShowMessage = true);
        }
    }

    void SetupInitialView()
    {
        // ScaleY 0 with offsets of 30 and -20 match the start values of the reveal animation, so
        // it starts without a jump.
        UsernameEntry.ScaleY = UsernameBox.ScaleY = 0;
        UsernameEntry.TranslationY = UsernameBox.TranslationY = 30;

        PasswordEntry.ScaleY = PasswordBox.ScaleY = 0;
        PasswordEntry.TranslationY = PasswordBox.TranslationY = -20;

        LoginButton.Opacity = 0;
        LoginFrame.Opacity = 0;
        SettingsButton.Opacity = 0;
        LabsLabel.Opacity = 0;

        // Fades the background's white alpha from 0 to 0.4 over 1600 ms.
        new Animation(
            callback: (x) => BackgroundColor = Color.FromRgba(255, 255, 255, x),
            start: 0,
            end: 0.4f,
            easing: Easing.Linear
        ).Commit(this, "BackgroundAnimation", length: 1600);

        BackgroundColor = Colors.Transparent;
    }

    async Task SetupLoginViewsOrAutoLogin(bool forceManual = false, bool refresh = false)
    {
        // The 1400 ms wait lets the intro logo animation play; the refresh path skips it.
        if (!refresh) await Task.Delay(1400); // Wait for animation to do its thing, when logging back in drop this out.

        // Manual login if it is already flagged or forced, saving is off, or the stored username
        // or password is blank.
        if (_vm.ManualLogin || forceManual || !_vm.Storage.SavePassword || string.IsNullOrWhiteSpace(_vm.Storage.Username) || string.IsNullOrWhiteSpace(_vm.Storage.Password))
        {
            if (!refresh)
            {
                await Task.Delay(500);
                new Animation(
                   callback: (x) => CyritiaLogo.Opacity = x,
                   start: 1,
                   end: 0,
                   easing: Easing.Linear
                ).Commit(this, "RemoveLogo", length: 220);
                // The 334 ms wait outlasts the 220 ms logo fade before the form appears.
                await Task.Delay(334);
            }
            else
            {
                CyritiaLogo.Opacity = 0;
            }

            // Each child's begin and end are fractions of the 1000 ms commit; 0.06 to 0.35 runs
            // from 60 ms to 350 ms, so fields and labels stagger in.
            Animation animation = new Animation();
            animation.Add(0.06, 0.35, new Animation((t) => UsernameEntry.ScaleY = UsernameBox.ScaleY = t, 0, 1, Easing.CubicInOut));
            animation.Add(0.13, 0.50, new Animation((t) => UsernameEntry.TranslationY = UsernameBox.TranslationY = t, 30, 0, Easing.BounceOut));
            animation.Add(0.08, 0.42, new Animation((t) => UsernameEntry.Opacity = UsernameBox.Opacity = t, 0, 1, Easing.SinIn));


            animation.Add(0.18, 0.65, new Animation((t) => PasswordEntry.ScaleY = PasswordBox.ScaleY = t, 0, 1, Easing.CubicInOut));
            animation.Add(0.30, 0.75, new Animation((t) => PasswordEntry.TranslationY = PasswordBox.TranslationY = t, -20, 0, Easing.BounceOut));
            animation.Add(0.20, 0.52, new Animation((t) => PasswordEntry.Opacity = PasswordBox.Opacity = t, 0, 1, Easing.SinIn));


            animation.Add(0, 0.60, new Animation((t) => LoginFrame.Opacity = t, 0, 1, Easing.Linear));
            animation.Add(0.45, 0.8, new Animation((t) => LoginButton.Opacity = t, 0, 1, Easing.Linear));

            animation.Add(0.37, 0.57, new Animation(x => CyritiaLogoText.Opacity = x, 0, 1, Easing.SinIn));
            animation.Add(0.30, 0.51, new Animation(x => CyritiaLogoText.Scale = x, 0.7, 1.2, Easing.SinInOut));
            animation.Add(0.45, 0.62, new Animation(x => CyritiaLogoText.TranslationY = x, 0, -12.5, Easing.SinInOut));
            animation.Add(0.35, 1.00, new Animation(x => HostNotUp.Opacity = x, 0, 1, Easing.SinInOut));

            animation.Add(0.60, 0.87, new Animation(x => SettingsButton.Opacity = x, 0, 1, Easing.CubicInOut));

            animation.Add(0.85, 1.0, new Animation(x => LabsLabel.Opacity = x, 0, 1, Easing.Linear));

            animation.Commit(this, "StartAnimation", length: 1000);

            // The disclaimer fades in 500 ms after the reveal starts, only if the flag is still
            // set.
            if (_showDisclaimer)
                Dispatcher.DispatchDelayed(TimeSpan.FromMilliseconds(500), () => { Disclaimer.FadeTo(1, 200, Easing.SinIn); });
        }
        else
        {
            // Saved credentials are complete, so the login starts without showing the form.
            await _vm.StartLogin();
        }
    }


    void Username_Completed(object sender, EventArgs e) => PasswordEntry.Focus();
    void Password_Completed(object sender, EventArgs e)
    {
        // The Enter key on the password field only submits while LoginEnabled allows it.
        if (_vm.LoginEnabled)
        {
            PasswordEntry.Unfocus();
            _vm.LoginCommand.Execute(true);
        }
    }

    /// <summary>
    /// Raised on every keystroke so the login button re-evaluates LoginEnabled.
    /// </summary>
    void Username_Changed(object sender, TextChangedEventArgs e) => _vm.OnPropertyChanged(nameof(LoginViewModel.LoginEnabled));
    void Password_Changed(object sender, TextChangedEventArgs e) => _vm.OnPropertyChanged(nameof(LoginViewModel.LoginEnabled));
    /// <summary>
    /// Hides the keyboard for both entries without awaiting, then runs LoginCommand with a null
    /// parameter, whereas Password_Completed passes true.
    /// </summary>
    void Login_Tapped(object sender, EventArgs e) { UsernameEntry.HideSoftInputAsync(CancellationToken.None); UsernameEntry.HideKeyboardAsync(CancellationToken.None); PasswordEntry.HideSoftInputAsync(CancellationToken.None); PasswordEntry.HideKeyboardAsync(CancellationToken.None); _vm.LoginCommand.Execute(null); }
}
