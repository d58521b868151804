using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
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
/// One app per test process, started as stubs/DriverHost starts it (its own platform code:
/// UI thread, Essentials, DependencyService stand-ins, window), against the replacement server
/// (stubs/DriverServer, seed.json) on a free loopback port. Tests in [Collection("App")] get it
/// through their constructor; the app is left as the last test left it (ResetToLogin goes back).
/// </summary>
public sealed class AppHarness : IDisposable
{
    public const string User = "driver1", Password = "pass1", Vehicle = "Truck 1";

    readonly WebApplication _server;
    readonly LogWriter _log = new();

    public string ServerUrl { get; }
    public string DataDir { get; }
    public Window Window => Host._window;
    public App App => (App)Application.Current;

    public AppHarness()
    {
        // Test classes that set process-wide stand-ins (Preferences) in a static constructor run
        // it now, so the platform installed below is the one that stays.
        foreach (var type in typeof(AppHarness).Assembly.GetTypes().Where(t => t.TypeInitializer != null && !t.ContainsGenericParameters && t != typeof(AppHarness)))
            RuntimeHelpers.RunClassConstructor(type.TypeHandle);

        var port = FreePort();
        _server = DriverServer.ServerHost.Build(port, Path.Combine(AppContext.BaseDirectory, "seed.json"));
        _server.StartAsync().GetAwaiter().GetResult();
        ServerUrl = $"http://127.0.0.1:{port}/mobile";

        Console.SetOut(_log);
        var meta = typeof(Host).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().ToDictionary(a => a.Key, a => a.Value);
        DataDir = Directory.CreateTempSubdirectory("cyritia-app-").FullName;
        DriverHost.Platform.DataDir = DataDir;
        DriverHost.Platform.AppDir = meta["AppDir"];
        Host._ui = new DriverHost.UiThread();
        DriverHost.Platform.Install(Host._ui, typeof(MauiProgram).Assembly);
        OnUi(Host.Start);
        Assert.True(WaitFor(() => CurrentPage is LoginPage), "the app shows no login page:\n" + Log);
    }

    static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>Everything the host printed (platform calls, notifications, "! error" lines for UI-thread exceptions).</summary>
    public string Log => _log.ToString();

    /// <summary>Runs the action on the app's UI thread and waits; its exception is thrown here.</summary>
    public void OnUi(Action action) => OnUi<object>(() => { action(); return null; });

    public T OnUi<T>(Func<T> func)
    {
        if (Host._ui.IsCurrent) return func();
        T result = default;
        Exception error = null;
        Host._ui.Invoke(() => { try { result = func(); } catch (Exception e) { error = e; } });
        if (error != null) ExceptionDispatchInfoThrow(error);
        return result;
    }

    static void ExceptionDispatchInfoThrow(Exception e) => System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e).Throw();

    /// <summary>Checks the condition on the UI thread until it holds (true) or the time is up (false).</summary>
    public bool WaitFor(Func<bool> condition, double seconds = 20)
    {
        var end = DateTime.UtcNow.AddSeconds(seconds);
        while (true)
        {
            if (OnUi(condition)) return true;
            if (DateTime.UtcNow > end) return false;
            Thread.Sleep(25);
        }
    }

    /// <summary>Waits until the UI thread has had no work for a quarter second.</summary>
    public void Settle(double seconds = 5) => Host._ui.WaitIdle(TimeSpan.FromSeconds(seconds));

    /// <summary>The page a person sees: the top modal page, else the shell's current page.</summary>
    public Page CurrentPage => OnUi(() => Screen.CurrentPage);

    /// <summary>The current page (with any dialog on top) as the host draws it.</summary>
    public string Render() => OnUi(() => { DriverHost.Dialogs.Install(Window); return Screen.Render(); });

    /// <summary>Elements of type T on the current page (call on the UI thread, e.g. inside OnUi).</summary>
    public static IEnumerable<T> Find<T>(Element root) where T : Element =>
        ((IVisualTreeElement)root).GetVisualTreeDescendants().OfType<T>();

    /// <summary>What a finger does on the element / typing into an entry (and pressing enter), as the host does.</summary>
    public static void Tap(Element element) => Screen.Tap(new DriverHost.Target(element));
    public static void Type(Element element, string text) => Screen.Type(new DriverHost.Target(element), text);

    /// <summary>Answers the top dialog (DisplayAlert/ActionSheet) with the button whose label contains the text.</summary>
    public bool AnswerDialog(string button = null) => OnUi(() =>
    {
        DriverHost.Dialogs.Install(Window);
        if (Screen.Dialogs.Count == 0) return false;
        var buttons = Screen.Dialogs[^1].Buttons;
        (button == null ? buttons[0] : buttons.First(b => b.Label.Contains(button, StringComparison.OrdinalIgnoreCase))).Answer();
        return true;
    });

    /// <summary>
    /// Logs in on the login page as a driver does: the server setting, user and password typed
    /// into the page's entries, the login button, then the vehicle from the menu (null: no vehicle
    /// menu expected). Returns once the shell's work list shows; false when it doesn't.
    /// </summary>
    public bool Login(string user = User, string password = Password, string vehicle = Vehicle)
    {
        TypeCredentials(user, password);
        if (!WaitFor(() => CurrentPage is not LoginPage || ((LoginViewModel)CurrentPage.BindingContext).SecondaryResourceMenuOpen))
            return false;
        if (vehicle != null)
            OnUi(() =>
            {
                var vm = (LoginViewModel)CurrentPage.BindingContext;
                var item = vm.SecondaryResourceMenuItems.SelectMany(g => g.MenuItems).Last(m => m.PrimaryText == vehicle);
                item.Command.Execute(item.CommandParameter);
            });
        return WaitFor(() => CurrentPage is ItemsPage);
    }

    /// <summary>Types the server, user and password on the login page and taps Login; returns at once.</summary>
    public void TypeCredentials(string user, string password)
    {
        Assert.True(WaitFor(() => CurrentPage is LoginPage), "no login page");
        AnswerDialog();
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

    /// <summary>Back to a fresh login page: a logged-in driver logs out as the work list's menu does.</summary>
    public void ResetToLogin()
    {
        AnswerDialog();
        if (CurrentPage is LoginPage page)
            OnUi(() => ((LoginViewModel)page.BindingContext).ConfirmErrorCommand.Execute(null));
        else
            OnUi(() => ItemsViewModel.StaticItemsViewModel.Logout.Execute(null));
        Assert.True(WaitFor(() => CurrentPage is LoginPage { BindingContext: LoginViewModel { LoginRunning: false } }), "no login page after reset:\n" + Log);
    }

    public void Dispose()
    {
        _server.StopAsync().GetAwaiter().GetResult();
        try { Directory.Delete(DataDir, true); } catch (IOException) { }
    }

    // Keeps what the host prints (it writes to the console).
    sealed class LogWriter : TextWriter
    {
        readonly StringBuilder _text = new();
        public override Encoding Encoding => Encoding.UTF8;
        public override void Write(char value) { lock (_text) _text.Append(value); }
        public override void Write(string value) { lock (_text) _text.Append(value); }
        public override string ToString() { lock (_text) return _text.ToString(); }
    }
}
