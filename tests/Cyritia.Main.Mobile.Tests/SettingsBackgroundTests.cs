/*
 * Tests the settings page, configuration links and background work through the shared app harness.
 * Settings tests type or scan server addresses and check what StorageManager keeps, then restore
 * the server and font scale in finally blocks so later tests in the collection start from the
 * harness's values. The restart test uses reflection to swap the harness's private server for a
 * new one on the same port with a state file. Notification tests post to the server's HTTP
 * endpoints and read the app log from a mark taken before the posts.
 */
using System.Reflection;
using System.Text.Json;
using CommunityToolkit.Mvvm.Messaging;
using Cyritia.Main.Mobile.Driver;
using Cyritia.Main.Mobile.Driver.CoreFunctionality;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.Managers;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.SyncData;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.SyncData.SocketV2;
using Cyritia.Main.Mobile.Driver.Messages;
using Cyritia.Main.Mobile.Driver.ViewModels;
using Cyritia.Main.Mobile.Driver.Views;
using Microsoft.AspNetCore.Builder;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Xunit;
using RST = Cyritia.Main.Mobile.SyncData.ResourceStatusLog.RST_ResourceStatusType;

namespace Cyritia.Main.Mobile.Tests;

/// <summary>
/// The settings page (AppSettingsViewModel, StorageManager), a configuration link
/// (App → OpenUrlMessage → AppShell), and the background work: sync across a server restart
/// (SessionManager, SynchronizeWorker, ConnectionStatusView), notifications, the theme switch.
/// </summary>
[Collection("App")]
public class SettingsBackgroundTests(AppHarness app)
{
    /// <summary>
    /// This is the singleton the settings view model writes to, and tests read it directly to see
    /// what was stored.
    /// </summary>
    static StorageManager Storage => StorageManager.Instance;

    /// <summary>
    /// Waits for a page of type T to be on top and returns it; on failure the message names the
    /// type and renders the screen.
    /// </summary>
    T OnTop<T>() where T : Page
    {
        Assert.True(app.WaitFor(() => app.CurrentPage is T), typeof(T).Name + ":\n" + app.Render());
        return (T)app.CurrentPage;
    }

    [Fact]
    public void SettingsPage_StoresTypedAndScannedServers_RefusesOthers_AndSaves()
    {
        app.ResetToLogin();
        app.Tap("Settings");
        var vm = (AppSettingsViewModel)OnTop<AppSettingsPage>().BindingContext;
        try
        {
            // A plain name typed into the entry is stored as the server.
            app.Type("(entry)", "acme");
            Assert.Equal("acme", Storage.Server);

            // An ftp address leaves the stored server as it was and sets the scan-failed message
            // instead.
            app.Type("(entry)", "ftp://acme.example/mobile");
            Assert.Equal("acme", Storage.Server);
            Assert.Equal(Util.GetLocalized("AppSettings_Text_ScanFailed"), vm.ErrorMessage);

            // A settings QR code, as the device's scanner delivers it.
            app.OnUi(() => WeakReferenceMessenger.Default.Send(new ScanResultMessage($"https://cyritia.com/configuration?server={Uri.EscapeDataString(app.ServerUrl)}&identifier=dev1")));
            // The link's escaped server parameter is decoded and stored exactly as the harness
            // URL.
            Assert.Equal(app.ServerUrl, Storage.Server);

            // The view model writes the scale to storage straight away, before Save is tapped.
            app.OnUi(() => vm.FontSizeScaling = 1.2);
            Assert.Equal(1.2, Storage.FontSizeScaling);
            app.Tap("Save");
            OnTop<LoginPage>();
        }
        finally
        {
            // Restoring in finally means a failed assertion cannot leave another server or scale
            // behind for later tests.
            Storage.Server = app.ServerUrl;
            Storage.FontSizeScaling = 1;
        }
    }

    [Fact]
    public void SettingsPage_OnAPhoneWithoutScanner_ReadsTheServerWithTheCamera()
    {
        // The manufacturer is swapped for this test and put back in finally; with this value,
        // emptying the entry brings up the camera view, which the render shows as a scan prompt.
        var manufacturer = DriverHost.Platform.Manufacturer;
        DriverHost.Platform.Manufacturer = "Google";
        try
        {
            app.ResetToLogin();
            app.Tap("Settings");
            OnTop<AppSettingsPage>();
            app.Type("(entry)", "");
            Assert.True(app.WaitFor(() => app.Render().Contains("(camera: scan CODE)")), app.Render());
            var code = $"https://cyritia.com/configuration?server={Uri.EscapeDataString(app.ServerUrl)}&identifier=dev1";
            // The host's private static Scan method is called by reflection on the UI thread,
            // which delivers the code the way the camera would.
            app.OnUi(() => typeof(DriverHost.Host).GetMethod("Scan", BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, [code]));
            Assert.Equal(app.ServerUrl, Storage.Server);
            app.Tap("Save");
            OnTop<LoginPage>();
        }
        finally
        {
            DriverHost.Platform.Manufacturer = manufacturer;
            Storage.Server = app.ServerUrl;
        }
    }

    [Fact]
    public void FontSizeNearOne_SnapsToOne_AndOnlyAChangeToOneResetsIt()
    {
        app.ResetToLogin();
        var vm = app.OnUi(() => new AppSettingsViewModel());
        int resets = 0;
        var recipient = new object();
        // Counts FontSizeResetMessage sends; the plain object recipient is unregistered in finally
        // so the handler does not outlive the test.
        WeakReferenceMessenger.Default.Register<FontSizeResetMessage>(recipient, (_, _) => resets++);
        try
        {
            // 1.3 and then 1.01: the second value is stored as 1.0, and that single change to one
            // sends exactly one reset.
            app.OnUi(() => vm.FontSizeScaling = 1.3);
            app.OnUi(() => vm.FontSizeScaling = 1.01);
            Assert.Equal((1.0, 1), (Storage.FontSizeScaling, resets));

            // After 0.99 and then 1.0125 the count stays at one, and 1.0125 is stored unrounded,
            // so it falls outside the snapping range.
            app.OnUi(() => vm.FontSizeScaling = 0.99);
            app.OnUi(() => vm.FontSizeScaling = 1.0125);
            Assert.Equal((1.0125, 1), (Storage.FontSizeScaling, resets));
        }
        finally
        {
            WeakReferenceMessenger.Default.UnregisterAll(recipient);
            Storage.FontSizeScaling = 1;
        }
    }

    [Fact]
    public void ConfigurationLink_AsksToChangeTheServer_StoresItOnOk_AndOpensSettings()
    {
        app.ResetToLogin();
        try
        {
            // Feeds the link in as an app link request, the way the platform passes a link that
            // opens the app.
            app.OnUi(() => Application.Current.SendOnAppLinkRequestReceived(new Uri("https://cyritia.com/configuration?server=acme&identifier=dev1")));
            Assert.True(app.WaitFor(() => app.Render().Contains("Connect to server acme?")), app.Render());
            // Answering OK stores the link's server and opens the settings page.
            Assert.True(app.AnswerDialog("OK"));
            OnTop<AppSettingsPage>();
            Assert.Equal("acme", Storage.Server);
        }
        finally
        {
            Storage.Server = app.ServerUrl;
            app.ResetToLogin();
        }
    }

    /// <summary>
    /// The harness keeps its running server in a private field; reading and writing that field by
    /// reflection lets this class stop the server and put a new one in its place.
    /// </summary>
    static readonly FieldInfo HarnessServer = typeof(AppHarness).GetField("_server", BindingFlags.NonPublic | BindingFlags.Instance);

    /// <summary>Stops the app's server; started again (on the same address) with the state file, when given.</summary>
    void StopServer() => ((WebApplication)HarnessServer.GetValue(app)).StopAsync().GetAwaiter().GetResult();

    void StartServer(string state)
    {
        // Builds a server on the port of the harness URL with the same seed and the given state
        // file, starts it synchronously, and stores it in the harness field so the next stop finds
        // the new instance.
        var server = DriverServer.ServerHost.Build(new Uri(app.ServerUrl).Port, Path.Combine(AppContext.BaseDirectory, "seed.json"), state);
        server.StartAsync().GetAwaiter().GetResult();
        HarnessServer.SetValue(app, server);
    }

    [Fact]
    public void StatusChangedWhileTheServerIsDown_ReachesItAfterItRestarts()
    {
        app.ResetToLogin();
        // The server is restarted with the state file before login, so the same file is in use
        // across the outage that follows.
        var state = Path.Combine(app.DataDir, "server-state.json");
        StopServer();
        StartServer(state);
        Assert.True(app.Login(), app.Render() + "\n" + app.Log);
        var proxy = DependencyService.Get<ServerProxy>();
        var banner = app.OnUi(() => AppHarness.Find<ConnectionStatusView>(app.CurrentPage).Single());
        // The work status reported at login (SessionManager.Login) reaches the server.
        Assert.True(app.WaitFor(() => app.Store.Data.ResourceStatusLog.ToArray().Any(r => r.RSL_RES_Id == 31 && r.RSL_RST_Id == RST.StartWork && !r.RSL_Outgoing)));
        Assert.True(app.WaitFor(() => proxy.DataContainer.Shipments.Count >= 4), app.Log);

        StopServer();
        // The banner must show the connecting text before the status is set, so the change is made
        // while the app is disconnected.
        Assert.True(app.WaitFor(() => banner.IsVisible && banner.Text == Util.GetLocalized("ConnectionStatus_Connecting")), banner.Text);
        var shipment = proxy.DataContainer.Shipments.First(s => s.SHI_FreightBill == "FB1004");
        // Picks a delivery status other than the current one, so setting it is a real change.
        var status = shipment.ShipmentStatus.First(s => s.SHS_Id != shipment.SHI_SHS_Id && s.SHS_Delivery);
        app.OnUiAsync(() => proxy.SynchronizeWorker.SetShipmentStatus(shipment, status, true));

        StartServer(state);
        // The wait needs both conditions at once: the banner is hidden and the proxy reports
        // ConnectedAndLoggedOn.
        Assert.True(app.WaitFor(() => !banner.IsVisible && proxy.ConnectionStatus == MethodsSocketProxy.ConnectionStatusType.ConnectedAndLoggedOn, 40), banner.Text);
        // Dispatch writes; the server's push makes the app sync, which also sends what was queued.
        var mark = app.Log.Length;
        Assert.True(app.Http.PostAsync("messages?user=driver1", new StringContent("""{"Text": "Back online"}""")).Result.IsSuccessStatusCode);
        Assert.True(app.WaitFor(() => app.Store.Data.Shipments.ToArray().Single(s => s.SHI_FreightBill == "FB1004").SHI_SHS_Id == status.SHS_Id), app.Log[mark..]);
        Assert.True(app.WaitFor(() => app.Log[mark..].Contains("Chat/New") && app.Log[mark..].Contains("Back online")), app.Log[mark..]);
        // Ends on a fresh server, since this test changed a shipment's status on the current one.
        app.ResetToLogin(freshServer: true);
    }

    [Fact]
    public void NewChangedAndRevokedShipments_AreNotified_AChangeOnce()
    {
        app.ResetToLogin();
        Assert.True(app.Login(), app.Render() + "\n" + app.Log);
        var mark = app.Log.Length;
        var added = app.Http.PostAsync("shipments?user=driver1", new StringContent("""
            {"SHI_FreightBill": "FB1900", "SHI_SHS_Id": 11, "AddressFrom": {"Type": "From", "ADR_AddrLine1": "Quay 3", "ADR_Street": "Kajen"},
             "AddressTo": {"Type": "To", "ADR_AddrLine1": "Depot North", "ADR_Street": "Norrvägen"}}
            """)).Result;
        // The response names the id with the casing shI_Id, and that exact name is what gets read.
        var id = JsonDocument.Parse(added.Content.ReadAsStringAsync().Result).RootElement.GetProperty("shI_Id").GetInt32();
        // The new shipment is expected in the log as Shipment/New together with its pickup address
        // line.
        Assert.True(app.WaitFor(() => app.Log[mark..].Contains("Shipment/New") && app.Log[mark..].Contains("Quay 3")), app.Log[mark..]);

        // The office's change to it; the shipment sent again later (revoked) holds the change unaltered.
        Assert.True(app.Http.PostAsync($"shipments/{id}/changes", new StringContent("""{"SCH_Handled": true}""")).Result.IsSuccessStatusCode);
        Assert.True(app.WaitFor(() => app.Log[mark..].Contains("Shipment/Changed")), app.Log[mark..]);

        // Reassigning the shipment to driver2 takes it away from driver1, and the app logs that as
        // Shipment/Revoked.
        Assert.True(app.Http.PostAsync($"shipments/{id}/assign?user=driver2", null).Result.IsSuccessStatusCode);
        Assert.True(app.WaitFor(() => app.Log[mark..].Contains("Shipment/Revoked")), app.Log[mark..]);
        // Exactly one Changed entry after the mark: the revoked copy, which still holds the
        // change, does not log it a second time.
        Assert.Single(System.Text.RegularExpressions.Regex.Matches(app.Log[mark..], "Shipment/Changed"));
        app.ResetToLogin(freshServer: true);
    }

    [Fact]
    public void ThemeSwitch_SwapsTheColours_AndRecreatesTheViews()
    {
        app.ResetToLogin();
        int recreated = 0;
        var recipient = new object();
        WeakReferenceMessenger.Default.Register<RecreateViewsMessage>(recipient, (_, _) => recreated++);
        // Sets the host theme and raises ThemeChanged on the UI thread, as the platform does when
        // the system theme changes.
        void Theme(AppTheme theme) => app.OnUi(() => { DriverHost.Platform.Theme = theme; ((IApplication)Application.Current).ThemeChanged(); });
        var colours = Application.Current.Resources;
        try
        {
            Theme(AppTheme.Dark);
            // In dark mode the two brand colours swap values, so CyritiaWhite holds Black and
            // CyritiaBlack holds White, and each switch sends one RecreateViewsMessage.
            Assert.Equal((colours["Black"], colours["White"]), (colours["CyritiaWhite"], colours["CyritiaBlack"]));
            Assert.Equal(1, recreated);

            Theme(AppTheme.Light);
            Assert.Equal((colours["White"], colours["Black"]), (colours["CyritiaWhite"], colours["CyritiaBlack"]));
            Assert.Equal(2, recreated);
        }
        finally
        {
            WeakReferenceMessenger.Default.UnregisterAll(recipient);
            // Switching back to light leaves the default colours for later tests.
            Theme(AppTheme.Light);
        }
    }
}
