// Stand-in for the NativeMedia package (not served by any registry here): only the types and
// members the app calls. There is no gallery: PickAsync hands on to MAUI's
// MediaPicker.PickPhotoAsync, so whatever serves the MediaPicker supplies the file.
namespace NativeMedia
{
	public enum MediaFileType { Image }

	public class MediaPickResult
	{
		public IEnumerable<FileResult> Files { get; init; }
	}

	public static class MediaGallery
	{
		// The picker hands back one photo at most; a cancelled pick gives no files.
		public static async Task<MediaPickResult> PickAsync(int selectionLimit, MediaFileType type)
		{
			var file = await MediaPicker.PickPhotoAsync();
			return new MediaPickResult { Files = file == null ? [] : [file] };
		}
	}
}
