/*
 * Logs in through the login screen against the test server and checks what the server sends back:
 * the first sync's shipments and resource id, the vehicle menu that keeps Login disabled, and the
 * wrong-password message. Each test starts and ends with ResetToLogin, so the shared harness of
 * the "App" collection is back on the login page for the next test.
 */
using Cyritia.Main.Mobile.Driver.CoreFunctionality;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.SyncData;
using Cyritia.Main.Mobile.Driver.ViewModels;
using Microsoft.Maui.Controls;
using Xunit;

namespace Cyritia.Main.Mobile.Tests;

/// <summary>
/// The app's sync client (SessionManager, ServerProxy, SynchronizeWorker, MethodsSocketProxy)
/// against the replacement server and its seed: the logon's answers and the first sync.
/// </summary>
[Collection("App")]
public class ServerSyncTests(AppHarness app)
{
    [Fact]
    public void FirstSyncBringsTheUsersShipments()
    {
        app.ResetToLogin();
        // The failure message carries the rendered page and the log, so a failed login shows where
        // the app stopped.
        Assert.True(app.Login(), app.Render() + "\n" + app.Log);
        var container = DependencyService.Get<ServerProxy>().DataContainer;
        // Sync runs in the background after login, so the test waits for four shipments before it
        // reads the container.
        Assert.True(app.WaitFor(() => container.Shipments.Count >= 4), app.Log);

        // driver1's four seeded shipments, each with its own status list; driver2's stays out.
        Assert.Equal(["FB1001", "FB1002", "FB1003", "FB1004"], container.Shipments.Select(s => s.SHI_FreightBill).Order());
        // Each shipment's current status id must be present in that shipment's own status list.
        Assert.All(container.Shipments, s => Assert.Contains(s.ShipmentStatus, x => x.SHS_Id == s.SHI_SHS_Id));
        Assert.Equal(31, DependencyService.Get<PersistentData>().RES_Id);
        app.ResetToLogin();
    }

    [Fact]
    public void LoginStaysDisabledWhileTheVehicleIsChosen()
    {
        app.ResetToLogin();
        app.TypeCredentials(AppHarness.User, AppHarness.Password);
        // Typing the credentials opens the secondary resource menu, and the button state is read
        // only once that menu is open.
        Assert.True(app.WaitFor(() => app.CurrentPage.BindingContext is LoginViewModel { SecondaryResourceMenuOpen: true }), app.Render());
        app.Settle();
        Assert.Contains("(button) Login (disabled)", app.Render());
        app.Tap(AppHarness.Vehicle);
        Assert.True(app.WaitFor(() => app.CurrentPage is Driver.Views.ItemsPage), app.Render());
        app.ResetToLogin();
    }

    [Fact]
    public void WrongPasswordTakesTheWrongPasswordPath()
    {
        app.ResetToLogin();
        app.TypeCredentials(AppHarness.User, "not-the-password");
        // The property pattern waits for both conditions at once: the login has finished and a
        // warning text has been set.
        Assert.True(app.WaitFor(() => app.CurrentPage.BindingContext is LoginViewModel { LoginRunning: false, WarningMessage2.Length: > 0 }), app.Render());
        Assert.Equal(Util.GetLocalized("Login_Text_LoginWrongPassword"), app.OnUi(() => ((LoginViewModel)app.CurrentPage.BindingContext).WarningMessage2));
        app.ResetToLogin();
    }
}
