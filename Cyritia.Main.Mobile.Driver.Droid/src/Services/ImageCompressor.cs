/*
 * Decodes the image bytes to a Bitmap and re-encodes it as JPEG at quality 20 out of 100. The
 * output is JPEG whatever the input format was.
 */
using Android.Graphics;
using Cyritia.Main.Mobile.Driver.Services;
using System.IO;

namespace Cyritia.Main.Mobile.Driver.Droid.Services
{
    public class ImageCompressor : IImageCompressor
    {
        public byte[] CompressImage(byte[] data)
        {
            Bitmap bitmap = BitmapFactory.DecodeByteArray(data, 0, data.Length);
            using (MemoryStream ms = new MemoryStream())
            {
                bitmap.Compress(Bitmap.CompressFormat.Jpeg, 20, ms);

                return ms.ToArray();
            }
        }
    }
}
