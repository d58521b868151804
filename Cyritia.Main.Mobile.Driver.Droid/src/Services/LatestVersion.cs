/*
 * Checks whether the installed build is the newest store release. It fetches the package's store
 * web page and pulls the version and release notes out of the HTML with regular expressions, then
 * compares versions with System.Version. The first successful lookup is cached in _app for later
 * GetVersionNumber calls. OpenAppInStore opens the store app and falls back to the web page when
 * that fails. The assembly attribute registers the class with the Xamarin.Forms DependencyService,
 * and Preserve keeps its members through linking.
 */
using Android.App;
using Android.Content;
using Android.Net;
using Android.Runtime;
using AppInfo = Xamarin.Essentials.AppInfo;
using Cyritia.Main.Mobile.Driver.CoreFunctionality;
using Cyritia.Main.Mobile.Driver.Services;
using System;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using VersionTracking = Xamarin.Essentials.VersionTracking;

[assembly: Xamarin.Forms.Dependency(typeof(Cyritia.Main.Mobile.Driver.Droid.Services.LatestVersion))]
namespace Cyritia.Main.Mobile.Driver.Droid.Services
{
    [Preserve(AllMembers = true)]
    public class LatestVersion : Cyritia.Main.Mobile.Driver.Services.ILatestVersion
    {
        private StoreApp _app;

        public string BundleId => AppInfo.PackageName;
        public string StoreCountryCode { get; set; }

        public string InstalledVersion => VersionTracking.CurrentVersion;

        public async Task<bool> IsUsingLatestVersion()
        {
            try
            {
                var storeVersion = await GetVersionNumber();
                // A result of zero or less means up to date. For example, store "2.1.0" against
                // installed "2.1.3" is negative and returns true, equal versions give zero and
                // return true, and only a newer store version returns false.
                return Version.Parse(storeVersion).CompareTo(Version.Parse(InstalledVersion)) <= 0;
            }
            catch(Exception ex)
            {
                Util.LogError(ex);
                return true; //we dont't want to bombard user if we have an issue with parsing version
            }
        }

        public async Task<string> GetVersionNumber(int offset = 0)
        {
            // A null lookup result is not stored, so the next call tries again. The offset only
            // has an effect while nothing is cached.
            _app ??= await LookupApp(offset);
            return _app.Version;
        }

        public Task OpenAppInStore()
        {
            try
            {
                Intent intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse("market://details?id=" + BundleId));
                // Pins the intent to the store app. If that app is missing, StartActivity throws
                // ActivityNotFoundException and the catch opens the web page instead.
                intent.SetPackage("com.android.vending");
                // NewTask is needed because the activity is started from the application context
                // rather than from an activity.
                intent.SetFlags(ActivityFlags.NewTask);
                Application.Context.StartActivity(intent);
            }
            catch (ActivityNotFoundException)
            {
                var uri = Android.Net.Uri.Parse("https://play.google.com/store/apps/details?id=" + BundleId);

                Intent intent = new Intent(Intent.ActionView, uri);
                intent.SetFlags(ActivityFlags.NewTask);
                Application.Context.StartActivity(intent);
            }

            // The work is done synchronously, so an already completed task is returned.
            return Task.FromResult(true);
        }

        public async Task<StoreApp> LookupApp(int versionOffset = 0)
        {
            // Any nonzero offset yields null.
            if (versionOffset != 0)
                return null; //no previous versions on Andorid store

            // The hl=en parameter asks for the English page, whose "Current Version" and "What's
            // New" headings the regular expressions match.
            string APP_URL = "https://play.google.com/store/apps/details?id=" + BundleId + "&hl=en";
            
            using (var request = new HttpRequestMessage(HttpMethod.Get, $"{APP_URL}"))
            using (var handler = new HttpClientHandler())
            using (var httpClient = new HttpClient(handler))
            using (var responseMsg = await httpClient.SendAsync(request))
            {
                var resultHtml = string.Empty;
                var success = responseMsg.IsSuccessStatusCode;

                try
                {
                    // A null body reaches the parsers, and any exception they throw is caught
                    // below.
                    resultHtml = responseMsg.Content is null ? null : await responseMsg.Content.ReadAsStringAsync();

                    var version = LookupVersion(resultHtml);
                    var app = new StoreApp()
                    {
                        Version = version,
                        Url = "https://play.google.com/store/apps/details?id=" + BundleId,
                        ReleaseNotes = GetReleaseNotes(resultHtml),
                        IsLatest = Version.Parse(version).CompareTo(Version.Parse(InstalledVersion)) <= 0
                    };
                    return app;
                }
                catch(Exception ex)
                {
                    // Any failure is logged and gives null, which GetVersionNumber does not cache.
                    Util.LogError(ex);
                    return null;
                }
            }
        }

        internal static string LookupVersion(string content)
        {
            // Captures the text inside the first nested span after the "Current Version" label.
            var versionGroup = Regex.Match(content, "<div[^>]*>Current Version</div><span[^>]*><div[^>]*><span[^>]*>(.*?)<")
                                    .Groups[1];

            // A missing match gives "0.0.0". That parses and is never newer than the installed
            // version, so such a lookup reports the app as latest.
            return !versionGroup.Success
                       ? "0.0.0"
                       : versionGroup.Value.Trim();
        }

        internal static string GetReleaseNotes(string content)
        {
            // Group 2 is the span text after the description div that follows the "What's New"
            // heading, whose apostrophe appears HTML-encoded in the raw page.
            var noteGroup = Regex.Match(content, "<h2[^>]*>What&#39;s New</h2>.*<div.*itemprop=\"description\"[^>]*><span([^>]*>)(.+?)</span>")
                                     .Groups[2];

            // Double breaks are replaced first, so "a<br><br>b" and "a<br>b" both become a and b
            // separated by two newlines, not four.
            return !noteGroup.Success
                       ? string.Empty
                       : noteGroup.Value.Trim().Replace("<br><br>", Environment.NewLine + Environment.NewLine)
                                 .Replace("<br>", Environment.NewLine + Environment.NewLine);
        }
    }
}
