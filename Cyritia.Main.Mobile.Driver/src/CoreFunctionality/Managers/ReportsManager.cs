using System.Diagnostics;
using Sentry;

namespace Cyritia.Main.Mobile.Driver.CoreFunctionality.Managers;
/// <summary>
/// The app's log: errors go to Sentry as handled exceptions, debug lines become breadcrumbs for
/// later reports. Both are also written to the debug output.
/// </summary>
public static class ReportsManager
{
    public static void LogError(Exception ex, string message = null)
    {
        if (ex == null)
            return;

        Debug.WriteLine($"ERROR {message} {ex}");
        SentrySdk.CaptureException(ex, scope =>
        {
            if (!string.IsNullOrWhiteSpace(message))
                scope.SetExtra("message", message);
        });
    }

    public static void LogDebug(string message, Exception ex = null)
    {
        Debug.WriteLine($"DEBUG {message} {ex}");
        SentrySdk.AddBreadcrumb(ex == null ? message : $"{message}: {ex.Message}", "debug", level: BreadcrumbLevel.Debug);
    }
}
