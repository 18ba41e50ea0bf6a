using System;
using System.IO;
using System.Linq;

namespace EvdaFen.Efa
{
	/// <summary>
	/// The kinds of file an .efa archive holds, told by their names.
	/// </summary>
	public static class StringExtensionMethods
	{
		private static readonly string[] ImageExtensions = { ".png", ".jpg", ".jpeg", ".pvr" };

		/// <summary>
		/// The asset's definition file, an XML document.
		/// </summary>
		public static bool HasDefinitionFileExtension(this string path)
		{
			return path.EndsWith(".xml", StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// An image the texture decoders read: PNG, JPEG or PVR.
		/// </summary>
		public static bool HasImageExtension(this string path)
		{
			return ImageExtensions.Any(extension => path.EndsWith(extension, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// For example "textures/shirt.png" gives "textures/shirt"; other paths are returned as they are.
		/// </summary>
		public static string GetPathWithoutImageExtension(this string path)
		{
			return path.HasImageExtension() ? path.Substring(0, path.Length - Path.GetExtension(path).Length) : path;
		}
	}
}
