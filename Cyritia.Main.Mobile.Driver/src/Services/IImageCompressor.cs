/*
 * Contract that takes raw image bytes and returns compressed bytes, leaving the method to
 * implementations.
 */
namespace Cyritia.Main.Mobile.Driver.Services
{
    public interface IImageCompressor
    {
        byte[] CompressImage(byte[] data);
    }
}
