using System.IO;

namespace EvdaFen.IO.Compression
{
	/// <summary>
	/// One file (or folder) of an archive.
	/// </summary>
	public interface IZipEntry
	{
		/// <summary>
		/// The entry's path in the archive, with forward slashes.
		/// </summary>
		string FileName { get; }

		long UncompressedSize { get; }

		/// <summary>
		/// A stream of the entry's uncompressed bytes.
		/// </summary>
		Stream OpenReader();

		void Extract(Stream stream);

		/// <summary>
		/// Writes the entry under baseDirectory, at its path in the archive.
		/// </summary>
		void Extract(string baseDirectory);
	}
}
