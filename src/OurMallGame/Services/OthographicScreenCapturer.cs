namespace OurMallGame.Services
{
    /// <summary>
    /// The capturer on the orthographic (dress-up) camera.
    /// </summary>
    public class OthographicScreenCapturer : ScreenCapturer
    {
    }
}
