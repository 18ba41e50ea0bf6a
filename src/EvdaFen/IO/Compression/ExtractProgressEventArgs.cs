/*
 * Carries one extraction progress report: whether it comes before or after an entry, with the
 * archive's entry count and the entries extracted so far.
 */
using System;

namespace EvdaFen.IO.Compression
{
	public class ExtractProgressEventArgs : EventArgs
	{
		public ExtractProgressEventArgs(ZipProgressEventType eventType, int entriesTotal, int entriesExtracted)
		{
			this.EventType = eventType;
			this.EntriesTotal = entriesTotal;
			this.EntriesExtracted = entriesExtracted;
		}

		public ZipProgressEventType EventType { get; private set; }

		public int EntriesTotal { get; private set; }

		public int EntriesExtracted { get; private set; }
	}
}
