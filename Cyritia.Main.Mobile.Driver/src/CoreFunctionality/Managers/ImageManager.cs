/*
 * Gets photos from the camera or gallery on the main thread and turns each one into an in-memory
 * image that is shrunk, re-encoded and turned upright. TakePhoto, PickImage and PickImages each
 * pass the chosen file's stream to OrientImage. OrientImage first runs Compress on that stream,
 * then rewinds the same stream to read its orientation tag with SkiaSharp, so the source stream
 * must be seekable. HandleOrientation rotates the decoded bitmap, and the result is encoded again
 * into a new MemoryStream. Exceptions in any picker are logged and come back as null instead of
 * being thrown.
 */
using NativeMedia;
using SkiaSharp;

namespace Cyritia.Main.Mobile.Driver.CoreFunctionality.Managers;

public static class ImageManager
{
    public static async Task<MemoryStream> TakePhoto()
    {
        try
        {
            return await MainThread.InvokeOnMainThreadAsync<MemoryStream>(async () =>
            {
                var photo = await MediaPicker.CapturePhotoAsync();
                // When no photo comes back, the method returns null, the same value a logged
                // failure gives.
                if (photo != null)
                {
                    // The photo is read from its file: FileResult.OpenReadAsync has no platform part off the phone.
                    await using var stream = File.OpenRead(photo.FullPath);

                    return await OrientImage(stream);
                }

                return null;
            });
        }
        catch (Exception e)
        {
            Util.LogError(e);

            return null;
        }
    }

    public static async Task<MemoryStream> PickImage()
    {
        try
        {
            return await MainThread.InvokeOnMainThreadAsync<MemoryStream>(async () =>
            {
                Stream stream = null;
                var photo = await MediaPicker.PickPhotoAsync();
                if (photo != null)
                {
                    stream = File.OpenRead(photo.FullPath);
                }

                if (stream != null)
                {
                    return await OrientImage(stream);
                }
                
                return null;
            });
        }
        catch (Exception e)
        {
            Util.LogError(e);

            return null;
        }
    }

    public static async Task<List<MemoryStream>> PickImages()
    {
        try
        {
            return await MainThread.InvokeOnMainThreadAsync<List<MemoryStream>>(async () =>
            {
                var result = await MediaGallery.PickAsync(25, MediaFileType.Image);
                var files = result?.Files;
                var streams = new List<MemoryStream>();
                // If PickAsync gives no result, files is null and AsParallel throws. The catch
                // below then logs it, and the method returns null instead of an empty list.
                foreach (var file in files.AsParallel().AsOrdered())
                {
                    var stream = await file.OpenReadAsync();
                    if (stream != null)
                    {
                        var imageWStream = await OrientImage(stream);
                        if (imageWStream != null)
                        {
                            // Inserting at index 0 reverses the order: for files A, B, C the list
                            // ends as C, B, A. Images for which OrientImage returns null are left
                            // out without a gap.
                            streams.Insert(0, imageWStream);
                        }
                    }
                }

                return streams;
            });
        }
        catch (Exception e)
        {
            Util.LogError(e);

            return null;
        }
    }
    
    private static async Task<MemoryStream> OrientImage(Stream stream)
    {
        var compressedStream = await Compress(stream);
        if (compressedStream == null)
        {
            return null;
        }

        // Compress has read the source to its end, so the stream is rewound before SKCodec reads
        // the orientation from the original bytes. The pixels themselves come from the compressed
        // copy.
        stream.Seek(0, SeekOrigin.Begin);

        var orientation = SKCodec.Create(stream).EncodedOrigin;
        var bitmap = SKBitmap.Decode(compressedStream.ToArray());

        var ms2 = new MemoryStream();
        // SKImage.Encode with no arguments writes PNG, so the JPEG from Compress is encoded once
        // more. CopyToAsync leaves ms2 positioned at its end, so a caller must seek to 0 before
        // reading.
        await SKImage.FromPixels(HandleOrientation(bitmap, orientation).PeekPixels()).Encode()
            .AsStream()
            .CopyToAsync(ms2);

        return ms2;
    }

    private static SKBitmap HandleOrientation(SKBitmap bm, SKEncodedOrigin orientation)
    {
        switch (orientation)
        {
            // A 180 degree turn keeps width and height, so the bitmap is drawn onto a target of the
            // same size about its centre; for 1200x900 the pivot is (600, 450).
            case SKEncodedOrigin.BottomRight:
                var rotated180 = new SKBitmap(bm.Width, bm.Height);

                using (var surface = new SKCanvas(rotated180))
                {
                    surface.RotateDegrees(180, bm.Width / 2, bm.Height / 2);
                    surface.DrawBitmap(bm, 0, 0);
                }

                return rotated180;

            case SKEncodedOrigin.RightTop:
                // A quarter turn swaps the sides: a 1200x900 bitmap goes onto a 900x1200 target.
                // Rotating 90 degrees maps (x, y) to (-y, x), and the earlier shift by the new
                // width gives (900 - y, x), which keeps the picture inside the target.
                var rotated90 = new SKBitmap(bm.Height, bm.Width);

                using (var surface = new SKCanvas(rotated90))
                {
                    surface.Translate(rotated90.Width, 0);
                    surface.RotateDegrees(90);
                    surface.DrawBitmap(bm, 0, 0);
                }

                return rotated90;

            case SKEncodedOrigin.LeftBottom:
                // For the same 1200x900 source, (x, y) becomes (y, 1200 - x). The shift down by
                // the new height undoes the negative y that the 270 degree turn produces.
                var rotated270 = new SKBitmap(bm.Height, bm.Width);

                using (var surface = new SKCanvas(rotated270))
                {
                    surface.Translate(0, rotated270.Height);
                    surface.RotateDegrees(270);
                    surface.DrawBitmap(bm, 0, 0);
                }

                return rotated270;
        }

        // Any other origin, including the upright and mirrored ones, returns the input bitmap
        // unchanged.
        return bm;
    }

    private static async Task<MemoryStream> Compress(Stream stream)
    {
        // Read from a copy: off the phone Maui.Graphics closes the stream it reads, and
        // OrientImage reads the source again.
        var copy = new MemoryStream();
        await stream.CopyToAsync(copy);
        copy.Seek(0, SeekOrigin.Begin);
        var image = Microsoft.Maui.Graphics.Platform.PlatformImage.FromStream(copy);
        if (image != null)
        {
            using var memoryStream = new MemoryStream();
            Microsoft.Maui.Graphics.IImage normalizedImage;
            try
            {
                // The image is scaled so that its longer side is at most 1200 and its ratio is
                // kept: 4000x3000 becomes 1200x900.
                normalizedImage = image.Downsize(1200, true);
            }
            catch (PlatformNotSupportedException)
            {
                // Off the phone Maui.Graphics has no image code: the photo keeps its size and format.
                return new MemoryStream(copy.ToArray());
            }
            await normalizedImage.SaveAsync(memoryStream, Microsoft.Maui.Graphics.ImageFormat.Jpeg, 0.5f);

            // The bytes are copied into a fresh stream at position 0 because memoryStream is
            // disposed when the method returns.
            return new MemoryStream(memoryStream.ToArray());
        }

        // A null here makes OrientImage return null, so that image is dropped by every picker.
        return null;
    }
}
