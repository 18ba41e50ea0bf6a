using System;
using UnityEngine;

namespace EvdaFen
{
	/// <summary>Error log lines tagged with the reporting class.</summary>
	public static class EvdaFenDebugTrace
	{
		public static void TaggedError(string tag, string message, Exception exception = null)
		{
			Debug.LogError(string.Format("[{0}] {1}", tag, message));
			if (exception != null)
				Debug.LogException(exception);
		}
	}
}
