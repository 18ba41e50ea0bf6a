using System;
using System.Diagnostics;
using System.Text;
using OurMallGame.Services;

namespace EvdaFen
{
	/// <summary>
	/// The game's clock. CurrentGameTime is the game time the save reached (its game time plus the
	/// time away, as Calculate works out on each start and return) plus the frames played since.
	/// Time counts the session's played frame time; the real time the frames stopped for is
	/// TotalPausedGameTimeWithinSession. The server's time is asked for once per start
	/// (StartGameServerTime); TimeSinceReturn counts the real seconds since it came, so the
	/// server's time now is StartGameServerTime plus TimeSinceReturn.
	/// </summary>
	public static class GameTime
	{
		public const string ServerTimeUrl = "http://api.gamehost.example/omg/server_time";

		private static float baseGameTime;
		private static float sessionStartFrameTime;
		private static float sessionStartRealTime;
		private static readonly Stopwatch sinceServerTime = new Stopwatch();
		private static DateTime startGameServerTime = DateTime.MinValue;
		private static bool requestingServerTime;

		public static bool Calculated { get; private set; }

		/// <summary>Seconds the game was away before this session (0 on a first launch).</summary>
		public static float ElapsedOfflineGameTime { get; private set; }

		public static float Time
		{
			get { return UnityEngine.Time.time - sessionStartFrameTime; }
		}

		public static float TotalPausedGameTimeWithinSession
		{
			get { return Math.Max(0f, UnityEngine.Time.realtimeSinceStartup - sessionStartRealTime - Time); }
		}

		public static float CurrentGameTime
		{
			get { return baseGameTime + Time; }
		}

		/// <summary>
		/// The server's time when it was last asked for; DateTime.MinValue until it is known (or
		/// after it is reset to have it asked for again).
		/// </summary>
		public static DateTime StartGameServerTime
		{
			get { return startGameServerTime; }
			set
			{
				startGameServerTime = value;
				sinceServerTime.Restart();
			}
		}

		public static bool IsStartGameServerTimeReady
		{
			get { return startGameServerTime != DateTime.MinValue; }
		}

		public static float TimeSinceReturn
		{
			get { return (float)sinceServerTime.Elapsed.TotalSeconds; }
		}

		/// <summary>
		/// Starts a session of the clock: the saved game time, the time away since the sign-out
		/// (none if the clock went back or there was no sign-out), then the server's time is asked
		/// for if it is not known.
		/// </summary>
		public static void Calculate(float savedGameTime, DateTime signOutTime, DateTime nowUtc)
		{
			double away = signOutTime == DateTime.MinValue ? 0 : (nowUtc - signOutTime).TotalSeconds;
			ElapsedOfflineGameTime = away > 0 ? (float)away : 0f;
			baseGameTime = savedGameTime + ElapsedOfflineGameTime;
			sessionStartFrameTime = UnityEngine.Time.time;
			sessionStartRealTime = UnityEngine.Time.realtimeSinceStartup;
			Calculated = true;
			if (!IsStartGameServerTimeReady)
				GetServerTime("Calculate", null);
		}

		/// <summary>
		/// The server's time now, to the callback on the main thread: from the time already known,
		/// or (with useKnownTime false, or while unknown) asked of the server. When the server does
		/// not answer, the callback is not called.
		/// </summary>
		public static void GetServerTime(string requester, Action<DateTime> callback, bool useKnownTime = true)
		{
			if (useKnownTime && IsStartGameServerTimeReady)
			{
				if (callback != null)
					callback(StartGameServerTime.AddSeconds(TimeSinceReturn));
				return;
			}
			if (callback == null && requestingServerTime)
				return;
			requestingServerTime = true;
			GameServerRequest.Send(ServerTimeUrl, null, (success, answer) =>
			{
				requestingServerTime = false;
				DateTime serverTime;
				if (!success || !DateTime.TryParse(Encoding.UTF8.GetString(answer), null, System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal, out serverTime))
				{
					UnityEngine.Debug.LogWarning("GameTime: no server time for " + requester);
					return;
				}
				StartGameServerTime = serverTime;
				UnbiasedTime.Instance.UpdateTimeOffset(serverTime);
				if (callback != null)
					callback(serverTime);
			});
		}
	}
}
