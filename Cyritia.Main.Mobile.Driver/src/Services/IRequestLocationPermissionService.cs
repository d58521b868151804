using System.Threading.Tasks;

namespace Cyritia.Main.Mobile.Driver.Services
{
    public interface IRequestLocationPermissionService
    {
        /// <summary>
        /// Asks for location access where it is missing; true when it is granted.
        /// </summary>
        Task<bool> EnsureGranted();
    }
}
