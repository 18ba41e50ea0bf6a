// Stand-in for the game's save-to-gallery service interface (the device's photo album).
namespace EvdaFen.Services.SaveToGallery
{
	public interface ISaveToGalleryService
	{
		void SaveImageToPhotoAlbum(string path);
	}
}
