// Stand-in for the studio's crash reporter: breadcrumbs go to the log and are kept (the last 100)
// for a report; no report is sent anywhere.
using System.Collections.Generic;

namespace EvdaFen.Diagnostics
{
	public class EvdaFenCrashReporter
	{
		private const int MaxBreadCrumbs = 100;
		private static readonly EvdaFenCrashReporter instance = new EvdaFenCrashReporter();
		private readonly LinkedList<string> breadCrumbs = new LinkedList<string>();

		public static EvdaFenCrashReporter Instance
		{
			get { return instance; }
		}

		public static void StaticLogBreadCrumbs(string message)
		{
			instance.LogBreadCrumbs(message);
		}

		public void LogBreadCrumbs(string message)
		{
			lock (breadCrumbs)
			{
				breadCrumbs.AddLast(message);
				if (breadCrumbs.Count > MaxBreadCrumbs)
					breadCrumbs.RemoveFirst();
			}
			UnityEngine.Debug.Log("Breadcrumb: " + message);
		}

		public string GetBreadCrumbsString()
		{
			lock (breadCrumbs)
				return string.Join("\n", breadCrumbs);
		}
	}
}
