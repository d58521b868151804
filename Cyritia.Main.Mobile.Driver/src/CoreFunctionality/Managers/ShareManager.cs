/*
 * Shares content through the platform share sheet: each method writes the content to a file in the
 * local application data folder, sends a share request for that file, logs any failure, and
 * deletes the file in its finally block.
 */
using Microsoft.Maui.ApplicationModel.DataTransfer;

namespace Cyritia.Main.Mobile.Driver.CoreFunctionality.Managers;
public class ShareManager
{
    public static async Task FileFromUrl(string url, string fileName = null)
    {
        fileName = fileName ?? url.Split('/').Last();
        var basePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        var filePath = Path.Combine(basePath, fileName);

        HttpClient http = new HttpClient();

        try
        {
            using (Stream stream = await http.GetStreamAsync(url))
            using (FileStream fileStream = File.Create(filePath))
            {
                await stream.CopyToAsync(fileStream);
            }

            await Share.RequestAsync(new ShareFileRequest
            {
                File = new ShareFile(filePath)
            });
        }
        catch (HttpRequestException ex)
        {
            Util.LogError(ex);
        }
        catch (Exception ex)
        {
            Util.LogError(ex);
        }
        finally
        {
            http.Dispose();
            File.Delete(filePath);
        }
    }

    public static async Task ImageFileFromBytes(byte[] data, string fileName)
    {
        // A name without a dot gets .jpg added, so photo becomes photo.jpg while photo.png stays
        // as it is.
        fileName = fileName.Contains('.') ? fileName : fileName + ".jpg";
        var basePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        var filePath = Path.Combine(basePath, fileName);

        try
        {
            await File.WriteAllBytesAsync(filePath, data);

            await Share.RequestAsync(new ShareFileRequest
            {
                File = new ShareFile(filePath)
            });
        }
        catch (Exception ex)
        {
            Util.LogError(ex);
        }
        finally
        {
            // A failure to delete the file is ignored, so cleanup never throws to the caller.
            try
            {
                File.Delete(filePath);
            }
            catch
            { }
        }
    }
}
