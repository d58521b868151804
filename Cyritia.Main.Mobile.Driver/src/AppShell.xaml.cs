/*
 * The app's Shell registers routes for pages outside the tab structure, hides the navigation bar
 * and applies iOS presentation settings. It listens for OpenUrlMessage: it parses a server from
 * the intercepted URL, offers to store it, then opens the settings page modally. Navigation is
 * cancelled while App.BlockNavigation is set. Each completed navigation broadcasts
 * UpdateBarsVisibilityMessage and recomputes whether the scan tab is shown from the
 * "ScanPermission" setting. SwitchtoTab lets other code select a tab by index on the main thread.
 */
using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.Managers;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.SyncData;
using Cyritia.Main.Mobile.Driver.Messages;
using Cyritia.Main.Mobile.Driver.Views;

namespace Cyritia.Main.Mobile.Driver;

public partial class AppShell : Shell
{
    ServerProxy _serverProxy;

    /// <summary>
    /// Every read builds a new command; it navigates up one level with animation.
    /// </summary>
    public System.Windows.Input.ICommand BackCommand => new AsyncRelayCommand(() => Shell.Current.GoToAsync("..", true));
    /// <summary>
    /// Resolved from DependencyService on first access and cached in _serverProxy afterwards.
    /// </summary>
    public ServerProxy ServerProxy => _serverProxy ?? (_serverProxy = DependencyService.Get<ServerProxy>());

    public AppShell()
    {
        InitializeComponent();

        // Registering these routes lets pages be reached by name through GoToAsync even though
        // they are not Shell items.
        Routing.RegisterRoute(nameof(ItemDetailPage), typeof(ItemDetailPage));
        Routing.RegisterRoute(nameof(SignaturePage), typeof(SignaturePage));
        Routing.RegisterRoute(nameof(LoginPage), typeof(LoginPage));
        Routing.RegisterRoute(nameof(ProfilePage), typeof(ProfilePage));
        Routing.RegisterRoute(nameof(MessagesPage), typeof(MessagesPage));
        Routing.RegisterRoute(nameof(ShipmentChangesPage), typeof(ShipmentChangesPage));
        Routing.RegisterRoute(nameof(AppSettingsPage), typeof(AppSettingsPage));
        Routing.RegisterRoute(nameof(ActiveScanPage), typeof(ActiveScanPage));
        Routing.RegisterRoute(nameof(ActionPage), typeof(ActionPage));
        Routing.RegisterRoute(nameof(AttachImagePage), typeof(AttachImagePage));
        Routing.RegisterRoute(nameof(MapPage), typeof(MapPage));
        Routing.RegisterRoute(nameof(ItemsPage), typeof(ItemsPage));
        Routing.RegisterRoute(nameof(AddPackageByScanningPage), typeof(AddPackageByScanningPage));

        Shell.SetNavBarIsVisible(this, false);

        this.On<iOS>().SetPrefersHomeIndicatorAutoHidden(true);
        this.On<iOS>().SetPreferredStatusBarUpdateAnimation(UIStatusBarAnimation.Slide);

        // Set up a handler for the OpenUrlMessage.
        WeakReferenceMessenger.Default.Register<OpenUrlMessage>(this, (r, m) =>
        {
            try
            {
                // The OpenUrlMessage.Value property will contain the intercepted URL.
                // The server is parsed out of it and stored in the StorageManager once the user confirms it.
                var settings = Util.GetServer(m.Value);
                // Captured here so the main-thread lambda below can decide between asking for
                // confirmation and going straight to the settings page.
                var hasServer = !String.IsNullOrWhiteSpace(settings.server);
                if (!hasServer)
                {
                    // The alert is not awaited, so execution continues and the settings page is
                    // still opened below.
                    DisplayAlert("Couldn't parse server configuration", "Contact dispatch", "OK");
                }

                // The confirmation and the modal push run on the main thread. The server is stored
                // only when the user taps OK, and AppSettingsPage opens whichever button is
                // chosen.
                Task.Run(async () =>
                {
                    await MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        if (hasServer)
                        {
                            var accepted = await DisplayAlert("Change server", $"Connect to server {settings.server}?", "OK", "Cancel");
                            if (accepted)
                            {
                                StorageManager.Instance.Server = settings.server;
                            }
                        }

                        await Navigation.PushModalAsync(new AppSettingsPage());
                    });
                });
            }
            catch (Exception e)
            {
                // Logs exceptions raised while parsing the URL or queueing the work.
                CoreFunctionality.Util.LogError(e, null);
            }
        });
    }

    protected override void OnNavigating(ShellNavigatingEventArgs args)
    {
        // While this flag is set, every Shell navigation request is cancelled, including back
        // navigation.
        if (App.BlockNavigation)
        {
            args.Cancel();
        }
        else
        {
            base.OnNavigating(args);
        }
    }

    protected override void OnNavigated(ShellNavigatedEventArgs args)
    {
        base.OnNavigated(args);

        // Sent after each completed navigation so subscribers can reset their bar state.
        WeakReferenceMessenger.Default.Send<UpdateBarsVisibilityMessage>(new UpdateBarsVisibilityMessage(1.0f));
        RefreshTabVisibility();
    }

    public void RefreshTabVisibility()
    {
        // Defaults to true, so the scan tab stays visible unless the stored setting turns it off.
        var isFeatureAvailable = ServerProxy.DataContainer.GetSetting("ScanPermission", true);
        if (isFeatureAvailable != ScanTab.IsVisible)
        {
            // Assigned only when the value differs, which avoids redundant layout updates.
            ScanTab.IsVisible = isFeatureAvailable;
        }
    }

    public void SwitchtoTab(int tabIndex)
    {
        // Marshalled to the main thread and not awaited, so callers on any thread return at once.
        // For example, SwitchtoTab(1) selects MapTab, while an index outside 0–3 leaves the
        // current tab unchanged.
        MainThread.InvokeOnMainThreadAsync(() =>
        {
            switch (tabIndex)
            {
                case 0:
                    ShellTabs.CurrentItem = ItemsTab;
                    break;
                case 1:
                    ShellTabs.CurrentItem = MapTab;
                    break;
                case 2:
                    ShellTabs.CurrentItem = ScanTab;
                    break;
                case 3:
                    ShellTabs.CurrentItem = ChatTab;
                    break;
            }
        });
    }
}
