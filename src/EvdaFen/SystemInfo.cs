/*
 * Each member returns the matching UnityEngine.SystemInfo value unchanged. The engine type is
 * named in full because, inside this class, SystemInfo refers to the class itself.
 */
using UnityEngine;

namespace EvdaFen
{
	/// <summary>
	/// The device the game runs on, as the engine reports it.
	/// </summary>
	public static class SystemInfo
	{
		public static string DeviceUniqueIdentifier
		{
			get { return UnityEngine.SystemInfo.deviceUniqueIdentifier; }
		}

		public static string DeviceModel
		{
			get { return UnityEngine.SystemInfo.deviceModel; }
		}

		public static string GraphicsDeviceName
		{
			get { return UnityEngine.SystemInfo.graphicsDeviceName; }
		}

		public static UnityEngine.Rendering.GraphicsDeviceType GraphicsDeviceType
		{
			get { return UnityEngine.SystemInfo.graphicsDeviceType; }
		}

		public static int ProcessorCount
		{
			get { return UnityEngine.SystemInfo.processorCount; }
		}

		/// <summary>
		/// True when the graphics device supports the format, such as the RGB24 and RGBA32 that the
		/// jpeg and png decoders produce.
		/// </summary>
		public static bool SupportsTextureFormat(TextureFormat format)
		{
			return UnityEngine.SystemInfo.SupportsTextureFormat(format);
		}
	}
}
