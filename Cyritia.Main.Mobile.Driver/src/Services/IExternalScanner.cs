namespace Cyritia.Main.Mobile.Driver.Services
{
    /// <summary>
    /// A device's built-in barcode scanner.
    /// </summary>
    public interface IExternalScanner
    {
        void Start();

        void Stop();
    }
}
