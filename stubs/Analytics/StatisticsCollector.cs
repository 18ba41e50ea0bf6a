// Stand-in for the analytics SDK's event collector: each event, with its data, goes to the log.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace OurMallGame.Services
{
	public class StatisticsCollector
	{
		/// <summary>The events logged so far, newest last (name and data as "k=v" pairs).</summary>
		public readonly List<string> LoggedEvents = new List<string>();

		public void LogEvent(string eventName, Dictionary<string, object> data = null)
		{
			string line = eventName + (data == null || data.Count == 0 ? string.Empty
				: " " + string.Join(" ", data.Select(x => x.Key + "=" + x.Value)));
			lock (LoggedEvents)
				LoggedEvents.Add(line);
			Debug.Log("Statistics: " + line);
		}

		/// <summary>An event whose data is given as JSON text.</summary>
		public void LogEvent(string eventName, string json)
		{
			LogEvent(eventName, new Dictionary<string, object> { { "json", json } });
		}
	}
}
