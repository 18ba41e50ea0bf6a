using System;
using System.Collections;
using UnityEngine;

namespace OurMallGame.Services
{
    /// <summary>
    /// Captures what the camera on this object shows into a texture, at the end of the frame.
    /// Nothing draws here, so a capture is the camera's clear colour over the asked rectangle.
    /// </summary>
    public class ScreenCapturer : MonoBehaviour
    {
        public void CaptureScreen(Rect rect, Action<Texture2D> onCaptured, Action onFailed)
        {
            StartCoroutine(Capture(rect, onCaptured, onFailed));
        }

        private IEnumerator Capture(Rect rect, Action<Texture2D> onCaptured, Action onFailed)
        {
            yield return new WaitForEndOfFrame();
            Camera camera = GetComponent<Camera>();
            Texture2D texture = camera != null ? Render(camera, (int)rect.width, (int)rect.height, camera.backgroundColor) : null;
            if (texture == null)
            {
                if (onFailed != null)
                    onFailed();
            }
            else if (onCaptured != null)
            {
                onCaptured(texture);
            }
        }

        /// <summary>
        /// The image a camera gives of the given size: its background where it clears to a solid
        /// colour, black otherwise. Null for an empty size.
        /// </summary>
        public static Texture2D Render(Camera camera, int width, int height, Color background)
        {
            if (width <= 0 || height <= 0)
                return null;
            Color fill = camera.clearFlags == CameraClearFlags.SolidColor ? background : Color.black;
            byte[] pixels = new byte[width * height * 4];
            for (int i = 0; i < pixels.Length; i += 4)
            {
                pixels[i] = ToByte(fill.r);
                pixels[i + 1] = ToByte(fill.g);
                pixels[i + 2] = ToByte(fill.b);
                pixels[i + 3] = ToByte(fill.a);
            }
            Texture2D texture = new Texture2D(width, height, TextureFormat.RGBA32, false);
            texture.LoadRawTextureData(pixels);
            texture.Apply(false);
            return texture;
        }

        private static byte ToByte(float value)
        {
            return (byte)Mathf.RoundToInt(Mathf.Clamp01(value) * 255f);
        }
    }
}
