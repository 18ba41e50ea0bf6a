/// <summary>Loads the images the UI shows; ExceptionCallback hears the file name of an image that is missing.</summary>
public static class UITextureLoader
{
	public static System.Action<string> ExceptionCallback;
}
