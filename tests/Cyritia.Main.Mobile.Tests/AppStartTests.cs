using System.Resources;
using Cyritia.Main.Mobile.Driver;
using Cyritia.Main.Mobile.Driver.ViewModels;
using Cyritia.Main.Mobile.Driver.Views;
using Microsoft.Maui.Controls;
using Xunit;

namespace Cyritia.Main.Mobile.Tests;

/// <summary>
/// The app as the host starts it: its login page on top of the shell, the shell and its pages made
/// after the app's own service registration, each tab page with its view model, the texts from the resx.
/// </summary>
[Collection("App")]
public class AppStartTests(AppHarness app)
{
    // MauiProgram, the App's window and OnStart, as the platform runs them, end on the login page.
    [Fact]
    public void StartShowsTheLoginPageOverTheShell()
    {
        Assert.IsType<LoginPage>(app.StartPage);
        Assert.IsType<LoginViewModel>(app.StartPage.BindingContext);
        Assert.IsType<AppShell>(app.Window.Page);
        Assert.DoesNotContain("\n! ", "\n" + app.StartLog);
    }

    // The shell and an existing page with its view model, made as the app makes them
    // (the shell as App's constructor does, the page through the shell's route) once the app registered its services.
    [Fact]
    public void ShellAndItemDetailPageAreMadeAfterTheAppsRegistration()
    {
        app.OnUi(() =>
        {
            var shell = new AppShell();
            try
            {
                Assert.Equal(["items", "map", "scan", "chat"], shell.Items.Single().Items.Select(t => t.Route));
                var page = Routing.GetOrCreateContent(nameof(ItemDetailPage), app.Window.Handler.MauiContext.Services);
                Assert.IsType<ItemDetailViewModel>(Assert.IsType<ItemDetailPage>(page).BindingContext);
            }
            finally
            {
                CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default.UnregisterAll(shell);
            }
        });
    }

    // Each tab page loads with its view model as the shell switches to it, and the login page's
    // texts read through GetTerm come from the app's resx.
    [Fact]
    public void TabPagesLoadWithTheirViewModels()
    {
        app.ResetToLogin();
        Assert.True(app.Login(), app.Render() + "\n" + app.Log);
        var mark = app.Log.Length;
        foreach (var (route, page, vm) in new[]
        {
            ("map", typeof(MapPage), typeof(MapPageViewModel)),
            ("scan", typeof(ScanPage), typeof(ScanViewModel)),
            ("chat", typeof(MessagesPage), typeof(MessagesViewModel)),
            ("items", typeof(ItemsPage), typeof(ItemsViewModel)),
        })
        {
            app.Tab(route);
            Assert.True(app.WaitFor(() => page.IsInstanceOfType(app.CurrentPage)), route + ": " + app.Render());
            Assert.IsType(vm, app.OnUi(() => app.CurrentPage.BindingContext));
        }
        Assert.Empty(app.Errors(mark));
        app.ResetToLogin();
    }

    [Fact]
    public void LoginPageTextsComeFromTheResx()
    {
        var resx = new ResourceManager("Cyritia.Main.Mobile.Driver.AppResources", typeof(App).Assembly);
        var login = app.OnUi(() => AppHarness.Find<Button>(app.StartPage).Single(b => b.AutomationId == "LoginButton").Text);
        Assert.Equal(resx.GetString("Login_Btn_Login"), login);
        Assert.NotEqual("Login_Btn_Login", login);
    }
}
