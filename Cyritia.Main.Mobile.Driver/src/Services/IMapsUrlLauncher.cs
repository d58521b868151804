using System.Threading.Tasks;

namespace Cyritia.Main.Mobile.Driver.Services
{
    public interface IMapsUrlLauncher
    {
        /// <summary>
        /// Opens the platform's maps app at the address.
        /// </summary>
        Task Launch(string address);
    }
}
