// Stand-in for the Unity engine (UnityEngine.SystemInfo): what the device's graphics support, by
// platform: desktops take DXT, Android ETC, iOS PVRTC and ETC; every platform takes RGB24 and RGBA32.
// The memory size is this machine's.
namespace UnityEngine
{
	public static class SystemInfo
	{
		/// <summary>The memory the process may use, in megabytes.</summary>
		public static int systemMemorySize
		{
			get { return (int)(System.GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); }
		}

		public static bool SupportsTextureFormat(TextureFormat format)
		{
			bool android = Application.platform == RuntimePlatform.Android;
			bool ios = Application.platform == RuntimePlatform.IPhonePlayer;
			switch (format)
			{
				case TextureFormat.RGB24:
				case TextureFormat.RGBA32:
					return true;
				case TextureFormat.DXT1:
				case TextureFormat.DXT5:
					return !android && !ios;
				case TextureFormat.PVRTC_RGB2:
				case TextureFormat.PVRTC_RGBA2:
				case TextureFormat.PVRTC_RGB4:
				case TextureFormat.PVRTC_RGBA4:
					return ios;
				default:
					return android || ios;
			}
		}

		/// <summary>A stable id of this machine and user (hex SHA-1), as Unity's desktop player makes one.</summary>
		public static string deviceUniqueIdentifier
		{
			get
			{
				byte[] hash = System.Security.Cryptography.SHA1.HashData(System.Text.Encoding.UTF8.GetBytes(System.Environment.MachineName + "/" + System.Environment.UserName));
				return System.Convert.ToHexString(hash).ToLowerInvariant();
			}
		}

		public static string deviceModel
		{
			get { return "PC (" + System.Runtime.InteropServices.RuntimeInformation.OSDescription + ")"; }
		}

		public static string graphicsDeviceName
		{
			get { return "Null Device"; }
		}

		public static Rendering.GraphicsDeviceType graphicsDeviceType
		{
			get { return Rendering.GraphicsDeviceType.Null; }
		}

		public static int processorCount
		{
			get { return System.Environment.ProcessorCount; }
		}
	}
}
