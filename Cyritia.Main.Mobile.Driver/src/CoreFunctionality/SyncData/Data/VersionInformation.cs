/*
 * Sealed result holder that pairs a Success flag with major, minor and build numbers; all four are
 * plain auto-properties.
 */
namespace Cyritia.Main.Mobile.Driver.CoreFunctionality.SyncData.Data
{
    public sealed class VersionInformation
    {
        public bool Success
        {
            get;
            set;

        }
        public int Major
        {
            get;
            set;
        }
        public int Minor
        {
            get;
            set;
        }
        public int Build
        {
            get;
            set;
        }


    }

}
