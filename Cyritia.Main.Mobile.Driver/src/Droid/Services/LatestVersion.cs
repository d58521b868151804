/*
 * Checks whether the installed app is older than the version shown on its Play Store page, and
 * opens that page. LookupApp downloads the page HTML and pulls out the version and release notes
 * with generated regexes. GetVersionNumber caches that result, and IsUsingLatestVersion compares
 * it with the installed version. Lookup and parse failures count as up to date.
 */
using System;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Android.Content;
using Android.Net;
using Android.Runtime;
using Cyritia.Main.Mobile.Driver.CoreFunctionality;
using Cyritia.Main.Mobile.Driver.Services;
using Version = System.Version;
using Uri = Android.Net.Uri;

namespace Cyritia.Main.Mobile.Driver.Droid.Services;

[Preserve(AllMembers = true)]
public partial class LatestVersion : ILatestVersion
{
    /// <summary>
    /// Filled on the first GetVersionNumber call and reused afterwards, so later offsets are
    /// ignored and the page is fetched at most once per instance.
    /// </summary>
    StoreApp? _app = null;

    public string BundleId => Microsoft.Maui.ApplicationModel.AppInfo.PackageName;
    public string? StoreCountryCode { get; set; }
    public string InstalledVersion => Microsoft.Maui.ApplicationModel.VersionTracking.CurrentVersion;

    public async Task<bool> IsUsingLatestVersion()
    {
        try
        {
            var latestVersionNumber = await GetVersionNumber();
            // Version.Parse compares component by component. A store "2.4.1" against an installed
            // "2.4.0" gives 1, so this returns false; equal or older store versions return true.
            return latestVersionNumber is null || Version.Parse(latestVersionNumber).CompareTo(Version.Parse(InstalledVersion)) <= 0;
        }
        catch (Exception ex)
        {
            // Any failure, including a version string that cannot be parsed, is logged and
            // reported as up to date.
            ex.LogError();
        }
        return true;
    }

    public async Task<string> GetVersionNumber(int offset = 0)
    {
        _app ??= await LookupApp(offset);
        return _app!.Version;
    }

    public Task OpenAppInStore()
    {
        try
        {
            // attempt to open in play store
            var intent = new Intent(Intent.ActionView, Uri.Parse("market://details?id=" + BundleId));
            // Restricting the intent to the store package makes StartActivity throw
            // ActivityNotFoundException when that app is missing, which triggers the web fallback.
            intent.SetPackage("com.android.vending");
            // NewTask is required because the activity is started from the application context
            // rather than from an activity.
            intent.SetFlags(ActivityFlags.NewTask);
            Android.App.Application.Context.StartActivity(intent);
        }
        catch (ActivityNotFoundException)
        {
            // if there is no app, use web url
            var intent = new Intent(Intent.ActionView, Uri.Parse("https://play.google.com/store/apps/details?id=" + BundleId));
            intent.SetFlags(ActivityFlags.NewTask);
            Android.App.Application.Context.StartActivity(intent);
        }

        return Task.FromResult(true);
    }

    public async Task<StoreApp?> LookupApp(int versionOffset = 0)
    {
        if (versionOffset != 0)
            return null;

        var url = $"https://play.google.com/store/apps/details?id={BundleId}&hl=en";
        using var request = new HttpRequestMessage(HttpMethod.Get, url);
        using var handler = new HttpClientHandler();
        using var client = new HttpClient(handler);

        using var responseMsg = await client.SendAsync(request, HttpCompletionOption.ResponseContentRead);

        if (!responseMsg.IsSuccessStatusCode)
        {
            return new StoreApp { IsLatest = true };
        }

        try
        {
            var content = responseMsg.Content == null ? null : await responseMsg.Content.ReadAsStringAsync();
            var number = ParseVersionNumber(content);

            // A missed regex match gives "0.0.0", which compares at or below a usual installed
            // version, so IsLatest comes out true.
            var result = new StoreApp()
            {
                Version = number,
                Url = $"https://play.google.com/store/apps/details?id={BundleId}",
                ReleaseNotes = ParseReleaseNotes(content),
                IsLatest = Version.Parse(number).CompareTo(Version.Parse(InstalledVersion)) <= 0,
            };
            return result;
        }
        catch (Exception ex)
        {
            ex.LogError();
        }
        return new StoreApp { IsLatest = true, Version = "0.0.0" };
    }

    [GeneratedRegex("<div[^>]*>Current Version</div><span[^>]*><div[^>]*><span[^>]*>(.*?)<")]
    private static partial Regex MyRegex();

    [GeneratedRegex("<h2[^>]*>What&#39;s New</h2>.*<div.*itemprop=\"description\"[^>]*><span([^>]*>)(.+?)</span>")]
    private static partial Regex MyRegex1();

    internal static string ParseVersionNumber(string? content)
    {
        // Group 1 holds the text after the Current Version label, up to the next '<'.
        var match = MyRegex().Match(content!).Groups[1];
        if (!match.Success)
            return "0.0.0";
        return match.Value.Trim();
    }

    internal static string ParseReleaseNotes(string? content)
    {
        var match = MyRegex1().Match(content!).Groups[2];
        if (!match.Success)
            return string.Empty;
        // Doubled breaks are replaced first so each becomes two newlines, not four. For example,
        // "a<br>b" becomes "a", two newlines, then "b".
        return match.Value.Trim().Replace("<br><br>", Environment.NewLine + Environment.NewLine).Replace("<br>", Environment.NewLine + Environment.NewLine);
    }
}
