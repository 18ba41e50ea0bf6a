using System;
using System.Collections.Generic;

namespace EvdaFen.IO.Compression
{
	/// <summary>
	/// An archive opened for reading.
	/// </summary>
	public interface IZipFile : IDisposable
	{
		int BufferSize { get; set; }

		ICollection<IZipEntry> Entries { get; }

		/// <summary>
		/// Raised before and after each entry that ExtractAll writes.
		/// </summary>
		event EventHandler<ExtractProgressEventArgs> ExtractProgress;

		void ExtractAll(string path);
	}
}
