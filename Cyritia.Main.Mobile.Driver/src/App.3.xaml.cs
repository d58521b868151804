/*
 * Sets up the MAUI app: loads its XAML, requests the background sync fetch, and opens each new
 * window on a fresh login page.
 */
using Cyritia.Main.Mobile.Driver.Features.Login.View;
using Cyritia.Main.Mobile.SyncData.Automated;
using Sentry.Maui;

namespace Cyritia.Main.Mobile.Driver;

public partial class App : Application
{
    public App()
    {
        InitializeComponent();
        
        AppSyncHandler.StartBackgroundFetchIfNotAlreadyStarted();
    }

    protected override Window CreateWindow(IActivationState? activationState)
        => new(new LoginPage());
}
