/*
 * Wraps a DotNetZip archive as an IZipFile. The constructor copies the archive's entries into
 * IZipEntry wrappers and subscribes to its extraction progress. OnExtractProgress passes that
 * progress on to ExtractProgress listeners as this namespace's before-entry and after-entry
 * events. BufferSize, ExtractAll, Dispose and each entry's members call straight through to
 * DotNetZip.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ionic.Zip;

namespace EvdaFen.IO.Compression
{
	/// <summary>
	/// A zip archive read through DotNetZip.
	/// </summary>
	public class ZipFile : IZipFile
	{
		private readonly Ionic.Zip.ZipFile zip;

		internal ZipFile(Ionic.Zip.ZipFile zip)
		{
			this.zip = zip;
			// ToList copies the entries once, so Entries does not follow later changes to the
			// inner archive's entry list.
			this.Entries = zip.Entries.Select(entry => (IZipEntry)new ZipFileEntry(entry)).ToList();
			// Progress from zip.ExtractAll reaches ExtractProgress listeners only through this
			// subscription.
			zip.ExtractProgress += this.OnExtractProgress;
		}

		/// <summary>
		/// Reads the archive called name from stream, which must stay open while the archive is used.
		/// </summary>
		public static ZipFile Read(string name, Stream stream)
		{
			return new ZipFile(Ionic.Zip.ZipFile.Read(stream));
		}

		public int BufferSize
		{
			get { return zip.BufferSize; }
			set { zip.BufferSize = value; }
		}

		public ICollection<IZipEntry> Entries { get; private set; }

		public event EventHandler<ExtractProgressEventArgs> ExtractProgress;

		public void ExtractAll(string path)
		{
			zip.ExtractAll(path);
		}

		public void Dispose()
		{
			zip.Dispose();
		}

		private void OnExtractProgress(object sender, Ionic.Zip.ExtractProgressEventArgs e)
		{
			// The local copy keeps the null check and the call on the same delegate, even if a
			// listener unsubscribes in between.
			var handler = this.ExtractProgress;
			if (handler == null)
			{
				return;
			}
			// Any other DotNetZip progress kind is dropped, and the entry counts pass through
			// unchanged.
			if (e.EventType == Ionic.Zip.ZipProgressEventType.Extracting_BeforeExtractEntry)
			{
				handler(this, new ExtractProgressEventArgs(ZipProgressEventType.Extracting_BeforeExtractEntry, e.EntriesTotal, e.EntriesExtracted));
			}
			else if (e.EventType == Ionic.Zip.ZipProgressEventType.Extracting_AfterExtractEntry)
			{
				handler(this, new ExtractProgressEventArgs(ZipProgressEventType.Extracting_AfterExtractEntry, e.EntriesTotal, e.EntriesExtracted));
			}
		}

		private class ZipFileEntry : IZipEntry
		{
			private readonly ZipEntry entry;

			public ZipFileEntry(ZipEntry entry)
			{
				this.entry = entry;
			}

			public string FileName
			{
				get { return entry.FileName; }
			}

			public long UncompressedSize
			{
				get { return entry.UncompressedSize; }
			}

			public Stream OpenReader()
			{
				return entry.OpenReader();
			}

			public void Extract(Stream stream)
			{
				entry.Extract(stream);
			}

			public void Extract(string baseDirectory)
			{
				entry.Extract(baseDirectory);
			}
		}
	}
}
