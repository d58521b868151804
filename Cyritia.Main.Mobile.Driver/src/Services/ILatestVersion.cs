using System.Threading.Tasks;

namespace Cyritia.Main.Mobile.Driver.Services
{
    /// <summary>
    /// The app's entry in the platform's store.
    /// </summary>
    public class StoreApp
    {
        public string Version { get; set; }
        public string Url { get; set; }
        public string ReleaseNotes { get; set; }
        public bool IsLatest { get; set; }
    }

    public interface ILatestVersion
    {
        /// <summary>
        /// The app's store entry; IsLatest tells whether the installed version is the latest.
        /// </summary>
        Task<StoreApp> LookupApp(int versionOffset = 0);
    }
}
