// Stand-in for the game's save-to-gallery service: the device's photo album is a Gallery folder
// under the persistent data path; saving copies the image file there.
using System.IO;
using UnityEngine;

namespace EvdaFen.Services.SaveToGallery
{
	public class SaveToGalleryService : ISaveToGalleryService
	{
		public static string GalleryFolder
		{
			get { return Path.Combine(Application.persistentDataPath, "Gallery"); }
		}

		public void SaveImageToPhotoAlbum(string path)
		{
			Directory.CreateDirectory(GalleryFolder);
			File.Copy(path, Path.Combine(GalleryFolder, Path.GetFileName(path)), true);
		}
	}
}
