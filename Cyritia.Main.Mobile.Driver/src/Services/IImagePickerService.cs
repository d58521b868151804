/*
 * Contract for asynchronously obtaining a stream of a picked image's data.
 */
using System.IO;
using System.Threading.Tasks;

namespace Cyritia.Main.Mobile.Driver.Services
{
    public interface IImagePickerService
    {
        Task<Stream> GetImageStreamAsync();
    }
}
