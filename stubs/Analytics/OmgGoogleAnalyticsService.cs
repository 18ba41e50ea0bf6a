// Stand-in for the game's Google Analytics wrapper: screens, events, timings and economy events
// go to the log; timing intervals are measured in the game's time as the callers pass it.
using System.Collections.Generic;
using System.Diagnostics;

namespace OurMallGame.Services
{
	public class OmgGoogleAnalyticsService
	{
		private static OmgGoogleAnalyticsService _instance;
		private readonly Dictionary<string, float> intervals = new Dictionary<string, float>();
		private readonly Stopwatch loadTimer = new Stopwatch();

		public static OmgGoogleAnalyticsService Instance
		{
			get { return _instance ?? (_instance = new OmgGoogleAnalyticsService()); }
		}

		public string UserId { get; private set; }

		private static void Log(string line)
		{
			UnityEngine.Debug.Log("Analytics: " + line);
		}

		public void SetUserID(string userId) { UserId = userId; }
		public void LogScreen(string screen) { Log("screen " + screen); }
		public void LogEvent(string category, string action, string label, long value) { Log(string.Format("event {0}/{1}/{2}={3}", category, action, label, value)); }
		public void LogEventLevel(string action, string label) { Log(string.Format("event level {0}/{1}", action, label)); }
		public void LogGameActionEvent(string action, int level) { Log(string.Format("game action {0} level {1}", action, level)); }
		public void LogRetentionModel(string step) { Log("retention " + step); }
		public void LogSocialWithLevelEvent(string action, int level) { Log(string.Format("social {0} level {1}", action, level)); }
		public void LogSpecialDealWithLevel(string action, int dealId, int level) { Log(string.Format("special deal {0} {1} level {2}", action, dealId, level)); }
		public void LogEconomyCoinInEvent(string source, int level, int amount) { Log(string.Format("coins in {0} level {1}: {2}", source, level, amount)); }
		public void LogEconomyCoinOutEvent(string sink, int level, int amount) { Log(string.Format("coins out {0} level {1}: {2}", sink, level, amount)); }
		public void LogEconomyGemInEvent(string source, int level, int amount) { Log(string.Format("gems in {0} level {1}: {2}", source, level, amount)); }
		public void LogEconomyGemOutEvent(string sink, int level, int amount) { Log(string.Format("gems out {0} level {1}: {2}", sink, level, amount)); }

		public void StartTimingInterval(string name, float gameTime, bool send)
		{
			lock (intervals)
				intervals[name] = gameTime;
		}

		public void FinishTimingInterval(string name, float gameTime, bool send)
		{
			float start;
			lock (intervals)
			{
				if (!intervals.TryGetValue(name, out start))
					return;
				intervals.Remove(name);
			}
			Log(string.Format("timing {0}: {1:0}s", name, gameTime - start));
		}

		public void LogTimingInterval(string category, string name, string label, bool send) { Log(string.Format("timing {0}/{1}/{2}", category, name, label)); }
		public void StartLoadTimer() { loadTimer.Restart(); }
		public void StopLoadTimer() { loadTimer.Stop(); }
		public void LogLoadTiming(bool firstLaunch) { Log(string.Format("load {0}ms first launch {1}", loadTimer.ElapsedMilliseconds, firstLaunch)); }
	}
}
