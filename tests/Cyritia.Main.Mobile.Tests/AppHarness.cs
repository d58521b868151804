using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using Cyritia.Main.Mobile.Driver;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.Managers;
using Cyritia.Main.Mobile.Driver.ViewModels;
using Cyritia.Main.Mobile.Driver.Views;
using Microsoft.AspNetCore.Builder;
using Microsoft.Maui.Controls;
using Xunit;
using Host = DriverHost.Host;
using Screen = DriverHost.Screen;

namespace Cyritia.Main.Mobile.Tests;

[CollectionDefinition("App")]
public class AppCollection : ICollectionFixture<AppHarness> { }

/// <summary>
/// One app per test process, started as stubs/DriverHost starts it (its own platform code: the UI
/// thread, the Essentials, the DependencyService stand-ins, the window, App.OnStart), against the
/// replacement server (stubs/DriverServer with its seed.json) on a free loopback port. Tests in
/// [Collection("App")] take it in their constructor. The app stays as the last test left it:
/// ResetToLogin brings it back to a settled login page, Login logs in through that page.
/// A job test: app.ResetToLogin(); Assert.True(app.Login()); then app.Tab("scan"), app.Tap("label"),
/// app.OnUi(() => vm.SomeCommand.Execute(null)), Assert.True(app.WaitFor(() => condition)),
/// Assert.Empty(app.Errors(mark)) with mark = app.Log.Length taken before.
/// </summary>
public sealed class AppHarness : IDisposable
{
    public const string User = "driver1", Password = "pass1", Vehicle = "Truck 1";

    readonly int _port;
    WebApplication _server;
    readonly LogWriter _log = new();
    Page _settledLogin;

    /// <summary>The app's server setting, and a client for the server's loopback endpoints (POST shipments, messages; GET dump).</summary>
    public string ServerUrl { get; }
    public HttpClient Http { get; }
    /// <summary>What the server holds (thread-safe as its hub uses it).</summary>
    public DriverServer.Store Store => (DriverServer.Store)_server.Services.GetService(typeof(DriverServer.Store));
    public string DataDir { get; }
    public Window Window => Host._window;
    /// <summary>The page on top once the app had started, and what the host printed until then.</summary>
    public Page StartPage { get; }
    public string StartLog { get; }

    public AppHarness()
    {
        // The server's request log stays out of the test output.
        Environment.SetEnvironmentVariable("Logging__LogLevel__Default", "Warning");
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        _port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        StartServer();
        ServerUrl = $"http://127.0.0.1:{_port}/mobile";
        Http = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{_port}/") };

        // As DriverHost's Main: the host prints to the console; here that goes to Log.
        Console.SetOut(_log);
        var meta = typeof(Host).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().ToDictionary(a => a.Key, a => a.Value);
        DataDir = Directory.CreateTempSubdirectory("cyritia-app-").FullName;
        DriverHost.Platform.DataDir = DataDir;
        DriverHost.Platform.AppDir = meta["AppDir"];
        Host._ui = new DriverHost.UiThread();
        DriverHost.Platform.Install(Host._ui, typeof(MauiProgram).Assembly);
        OnUi(Host.Start);
        WaitFor(() => CurrentPage is LoginPage);
        StartPage = CurrentPage;
        StartLog = Log;
        SettleLoginPage();
    }

    void StartServer()
    {
        _server = DriverServer.ServerHost.Build(_port, Path.Combine(AppContext.BaseDirectory, "seed.json"));
        _server.StartAsync().GetAwaiter().GetResult();
    }

    /// <summary>Everything the host printed: sync traces, platform calls, notifications, and a "! " line for each exception on the UI thread.</summary>
    public string Log => _log.ToString();

    /// <summary>The "! " lines (exceptions on the UI thread) printed after the mark (a Log.Length taken earlier).</summary>
    public string[] Errors(int mark = 0) => Log[mark..].Split('\n').Where(l => l.StartsWith("! ")).ToArray();

    /// <summary>Runs the function on the app's UI thread and waits for it; its exception is thrown here.</summary>
    public T OnUi<T>(Func<T> func)
    {
        if (Host._ui.IsCurrent) return func();
        T result = default;
        Exception error = null;
        Host._ui.Invoke(() => { try { result = func(); } catch (Exception e) { error = e; } });
        if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        return result;
    }

    public void OnUi(Action action) => OnUi<object>(() => { action(); return null; });

    /// <summary>Starts the async work on the UI thread (as a command's ExecuteAsync) and waits until it ends.</summary>
    public void OnUiAsync(Func<Task> work, double seconds = 20)
    {
        var task = OnUi(work);
        Assert.True(task.Wait(TimeSpan.FromSeconds(seconds)), "still running after " + seconds + " s");
    }

    /// <summary>Checks the condition on the UI thread until it holds (true) or the time is up (false).</summary>
    public bool WaitFor(Func<bool> condition, double seconds = 20)
    {
        var end = DateTime.UtcNow.AddSeconds(seconds);
        while (!OnUi(condition))
        {
            if (DateTime.UtcNow > end) return false;
            Thread.Sleep(25);
        }
        return true;
    }

    /// <summary>Waits until the UI thread has had no work for a quarter second (at most the given time).</summary>
    public void Settle(double seconds = 5) => Host._ui.WaitIdle(TimeSpan.FromSeconds(seconds));

    /// <summary>The page a person sees: the top modal page, else the shell's current page.</summary>
    public Page CurrentPage => OnUi(() => Screen.CurrentPage);

    /// <summary>The screen as the host draws it: an open dialog, else the current page; "[N] text" per element.</summary>
    public string Render() => OnUi(() => { DriverHost.Dialogs.Install(Window); return Screen.Render(); });

    /// <summary>
    /// As the host's "tap N" / "type N TEXT", on the first element of the screen whose line holds the
    /// label (an open dialog's buttons are the screen while it is open); then lets the app settle.
    /// </summary>
    public void Tap(string label) => OnTarget(label, Screen.Tap);
    public void Type(string label, string text) => OnTarget(label, t => Screen.Type(t, text));

    void OnTarget(string label, Action<DriverHost.Target> action)
    {
        OnUi(() =>
        {
            var lines = Render().Split('\n').Select(l => l.TrimStart()).ToList();
            var line = lines.FirstOrDefault(l => l.StartsWith('[') && l.Contains(label, StringComparison.OrdinalIgnoreCase))
                ?? throw new Xunit.Sdk.XunitException($"no \"{label}\" on the screen:\n{string.Join('\n', lines)}");
            action(Screen.Targets[int.Parse(line[1..line.IndexOf(']')]) - 1]);
        });
        Settle();
    }

    /// <summary>Asks (off the app's UI thread) until the condition holds (true) or 20 s are up (false).</summary>
    public static bool Until(Func<bool> condition)
    {
        var end = DateTime.UtcNow.AddSeconds(20);
        while (!condition())
        {
            if (DateTime.UtcNow > end) return false;
            Thread.Sleep(250);
        }
        return true;
    }

    /// <summary>The server's shipment, as its /dump shows it.</summary>
    public System.Text.Json.JsonElement Held(int SHI_Id)
    {
        using var dump = System.Text.Json.JsonDocument.Parse(Http.GetStringAsync("dump").Result);
        return dump.RootElement.GetProperty("Lists").GetProperty("Shipments").EnumerateArray().First(s => s.GetProperty("SHI_Id").GetInt32() == SHI_Id).Clone();
    }

    /// <summary>The name of the shipment's current status (a shipment from Held).</summary>
    public static string Status(System.Text.Json.JsonElement shipment) =>
        shipment.GetProperty("ShipmentStatus").EnumerateArray().First(s => s.GetProperty("SHS_Id").GetInt32() == shipment.GetProperty("SHI_SHS_Id").GetInt32()).GetProperty("SHS_Name").GetString();

    /// <summary>Elements of type T under the element, as laid out (call on the UI thread, e.g. inside OnUi).</summary>
    public static IEnumerable<T> Find<T>(Element root) where T : Element =>
        ((IVisualTreeElement)root).GetVisualTreeDescendants().OfType<T>();

    /// <summary>What a finger does on the element / typing into an entry and pressing enter, as the host does them (UI thread).</summary>
    public static void Tap(Element element) => Screen.Tap(new DriverHost.Target(element));
    public static void Type(Element element, string text) => Screen.Type(new DriverHost.Target(element), text);

    /// <summary>Switches the shell's tab (route items, map, scan or chat) as the host's "tab NAME" does.</summary>
    public void Tab(string route) => OnUi(() =>
    {
        var item = Shell.Current.CurrentItem;
        ((IShellItemController)item).ProposeSection(item.Items.First(s => s.Route == route));
    });

    /// <summary>Answers the open dialog with the button whose label holds the text (null: the first); false when none is open.</summary>
    public bool AnswerDialog(string button = null) => OnUi(() =>
    {
        DriverHost.Dialogs.Install(Window);
        if (Screen.Dialogs.Count == 0) return false;
        var buttons = Screen.Dialogs[^1].Buttons;
        (button == null ? buttons[0] : buttons.First(b => b.Label.Contains(button, StringComparison.OrdinalIgnoreCase))).Answer();
        return true;
    });

    /// <summary>
    /// Logs in on the login page as a driver does (see TypeCredentials), then picks the vehicle from
    /// the menu the app opens. True once the shell's work list (ItemsPage) shows.
    /// </summary>
    public bool Login(string user = User, string password = Password, string vehicle = Vehicle)
    {
        TypeCredentials(user, password);
        if (!WaitFor(() => CurrentPage is not LoginPage { BindingContext: LoginViewModel vm } || vm.SecondaryResourceMenuOpen
            || !vm.LoginRunning && (vm.ErrorMessage ?? vm.WarningMessage2) != null) || CurrentPage is LoginPage { BindingContext: LoginViewModel { SecondaryResourceMenuOpen: false } })
            return false;
        OnUi(() =>
        {
            if (CurrentPage.BindingContext is LoginViewModel { SecondaryResourceMenuOpen: true } vm)
            {
                var item = vm.SecondaryResourceMenuItems.SelectMany(g => g.MenuItems).Last(m => m.PrimaryText == vehicle);
                item.Command.Execute(item.CommandParameter);
            }
        });
        return WaitFor(() => CurrentPage is ItemsPage);
    }

    /// <summary>
    /// On the login page: the server setting (StorageManager.Server) points at the replacement
    /// server, user and password go into the page's entries, and its Login button is tapped. Returns at once.
    /// </summary>
    public void TypeCredentials(string user, string password)
    {
        Assert.True(WaitFor(() => CurrentPage is LoginPage), "no login page:\n" + Render());
        OnUi(() =>
        {
            StorageManager.Instance.Server = ServerUrl;
            var page = CurrentPage;
            var entries = Find<Entry>(page).ToList();
            entries.First(e => !e.IsPassword).Text = user;
            entries.First(e => e.IsPassword).Text = password;
            Tap(Find<Button>(page).First(b => b.AutomationId == "LoginButton"));
        });
    }

    /// <summary>
    /// Back to a settled login page: open dialogs answered, pages over the work list closed and its
    /// tab shown (an open scan session's navigation block lifted), a
    /// logged-in driver logged out through the work list's Logout command; a login page's error cleared.
    /// freshServer: the server then starts anew from its seed (on the same address).
    /// </summary>
    public void ResetToLogin(bool freshServer = false)
    {
        while (AnswerDialog()) { }
        if (CurrentPage is not LoginPage)
        {
            OnUiAsync(async () =>
            {
                // A scan session left open blocks every shell navigation until it is finished.
                App.BlockNavigation = false;
                while (Window.Navigation.ModalStack.LastOrDefault() is { } modal and not LoginPage)
                    await Window.Navigation.PopModalAsync(false);
                if (Window.Navigation.ModalStack.Count == 0)
                {
                    // Each tab back at its root, the work list's tab shown, as after the start.
                    var tabs = Shell.Current.CurrentItem;
                    foreach (var tab in tabs.Items.Where(t => t.Navigation.NavigationStack.Count > 1))
                        await tab.Navigation.PopToRootAsync(false);
                    tabs.CurrentItem = tabs.Items[0];
                    await ((CommunityToolkit.Mvvm.Input.IAsyncRelayCommand)ItemsViewModel.StaticItemsViewModel.Logout).ExecuteAsync(null);
                }
            });
        }
        Assert.True(WaitFor(() => CurrentPage is LoginPage { BindingContext: LoginViewModel { LoginRunning: false } }), "no login page after reset:\n" + Render());
        OnUi(() => ((LoginViewModel)CurrentPage.BindingContext).ConfirmErrorCommand.Execute(null));
        SettleLoginPage();
        if (freshServer)
        {
            _server.StopAsync().GetAwaiter().GetResult();
            StartServer();
        }
    }

    // A login page that appears asks about location use once its form is shown: the person accepts.
    void SettleLoginPage()
    {
        var page = CurrentPage;
        if (page == _settledLogin) return;
        if (WaitFor(() => { DriverHost.Dialogs.Install(Window); return Screen.Dialogs.Count > 0; }, 10))
            AnswerDialog("Accept");
        _settledLogin = page;
        Settle();
    }

    public void Dispose()
    {
        _server.StopAsync().GetAwaiter().GetResult();
        Http.Dispose();
        try { Directory.Delete(DataDir, true); } catch (IOException) { }
    }

    // Keeps what the host prints.
    sealed class LogWriter : TextWriter
    {
        readonly StringBuilder _text = new();
        public override Encoding Encoding => Encoding.UTF8;
        public override void Write(char value) { lock (_text) _text.Append(value); }
        public override void Write(string value) { lock (_text) _text.Append(value); }
        public override string ToString() { lock (_text) return _text.ToString(); }
    }
}
