namespace Cyritia.Main.Mobile.Driver.Services
{
    public interface IDevice
    {
        /// <summary>
        /// The platform's id for this device.
        /// </summary>
        string GetIdentifier();
    }
}
