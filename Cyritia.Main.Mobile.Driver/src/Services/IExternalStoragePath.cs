namespace Cyritia.Main.Mobile.Driver.Services
{
    public interface IExternalStoragePath
    {
        /// <summary>
        /// Root of the device's shared storage, where other apps pick up files.
        /// </summary>
        string GetExternalStoragePath();
    }
}
