using OurMallGame.Services;

/// <summary>
/// The camera a dress-up screen shows its character through: the preview character it makes,
/// face zoom, snapshot layout, and closing.
/// </summary>
public interface DressupCameraImpl
{
	DialogCharacter GetDialogCharacter();

	void AvatarZoomToFace();

	void AvatarResetZoom();

	void PrepareSnapshot();

	void RestoreAfterSnapshot();

	void OnClose();
}
