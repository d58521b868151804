using Cyritia.Main.Mobile.Driver.Views;
using Xunit;

namespace Cyritia.Main.Mobile.Tests;

/// <summary>The app as the host starts it: the login page on top, the shell and its pages made by the app's own services.</summary>
[Collection("App")]
public class AppStartTests(AppHarness app)
{
    [Fact]
    public void StartShowsLoginPageOnTop()
    {
        app.ResetToLogin();
        Assert.IsType<LoginPage>(app.CurrentPage);
        Assert.DoesNotContain("! error", app.Log);
    }

    [Fact]
    public void LoginReachesWorkList()
    {
        app.ResetToLogin();
        Assert.True(app.Login(), app.Render() + "\n" + app.Log);
        app.ResetToLogin();
    }
}
