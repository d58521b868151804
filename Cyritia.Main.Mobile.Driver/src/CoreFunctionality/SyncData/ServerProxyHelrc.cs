/*
 * Decides whether the server's reported version is newer than this app, and wraps that result as
 * data for the NewVersionRequired event.
 */
using Cyritia.Main.Mobile.Driver.CoreFunctionality.SyncData;

namespace Cyritia.Main.Mobile.Driver.CoreFunctionality.SyncData
{
    public class UpdateCheckResult
    {
        public int Major { get; set; }
        public int Minor { get; set; }
        public int Build { get; set; }

        public bool UpdateRequired
        {
            get
            {
                // Compares major, then minor, then build. For example, server 2.1.0 against app
                // 2.0.9 is newer by minor, while 1.9.9 against 2.0.0 is not.
                if (Major > AppInfo.Version.Major ||
                    (Major >= AppInfo.Version.Major && Minor > AppInfo.Version.Minor) ||
                    (Major >= AppInfo.Version.Major && Minor >= AppInfo.Version.Minor && Build > AppInfo.Version.Build))
                {
                    return true;
                }

                return false;
            }
        }        
    }
}

namespace Cyritia.Main.Mobile.Driver.CoreFunctionality
{
    public class VersionEventArgs : EventArgs
    {
        public UpdateCheckResult UpdateCheck { get; set; }
        public bool Result { get; set; }

        public VersionEventArgs(UpdateCheckResult updateCheck)
        {
            this.UpdateCheck = updateCheck;
        }
    }
}
