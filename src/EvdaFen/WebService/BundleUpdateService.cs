using EvdaFen.IO;

namespace EvdaFen.WebService
{
	/// <summary>
	/// Settings every part of the bundle update shares, and the qualities a check for update asks
	/// the server for.
	/// </summary>
	public static class BundleUpdateService
	{
		/// <summary>Which version hash the server answers with; sent with the check for update.</summary>
		public enum VersionHashMode
		{
		}

		public enum TextureQuality
		{
			hd_pvretc1
		}

		/// <summary>The image scale; its name less the leading underscore ("2x") is what the server knows.</summary>
		public enum ImageQuality
		{
			_2x
		}

		/// <summary>
		/// Milliseconds an extraction waits after each step, which throttles extraction, and how
		/// often a download polls for a free extraction slot.
		/// </summary>
		public static int ExtractTimeout = 10;

		/// <summary>Milliseconds a move of extracted files waits after each step.</summary>
		public static int CopyAndMoveTimeout = 0;

		public static int ZipBufferSize = 131072;

		/// <summary>Free bytes on the device where the game keeps its downloaded content.</summary>
		public static long DiskSpaceAvailable
		{
			get { return PlatformFileUtilities.Instance.GetAvailableSpaceInBytes(StoragePath.Instance.SecureDocumentPath); }
		}
	}
}
