/*
 * Holds a base64-encoded image with its name, size and ids, and decodes it to bytes on first
 * request.
 */
using System;

namespace Cyritia.Main.Mobile.SyncData
{
    public class Image
    {
        public int OFF_Id { get; set; }
        public int IMG_Id { get; set; }
        public string IMG_Name { get; set; }
        public string IMG_Data { get; set; }
        public int IMG_Width { get; set; }
        public int IMG_Height { get; set; }
        public byte[] ImageData { get; set; }

        public byte[] GetImage()
        {
            // Decodes IMG_Data once and caches the bytes, so later calls return that cache.
            if (ImageData == null)
            {
                ImageData = Convert.FromBase64String(IMG_Data);
            }
            return ImageData;
        }
    }
}
