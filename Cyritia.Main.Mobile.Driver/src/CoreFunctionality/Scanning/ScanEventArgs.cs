/*
 * Carries one ScanData instance, set at construction and replaceable through its setter.
 */
namespace Cyritia.Main.Mobile.Driver.CoreFunctionality.Scanning
{
    public class ScanEventArgs
    {
        public ScanData ScanData { get; set; }

        public ScanEventArgs(ScanData scanData)
        {
            this.ScanData = scanData;
        }
    }
}
