// Stand-in for the Unbiased Time plug-in (a clock the player cannot move by changing the device's
// time): the device clock corrected by timeOffset, the seconds the game's server time is ahead of
// the device (set when the server's time is known).
using System;

public class UnbiasedTime
{
	private static readonly UnbiasedTime instance = new UnbiasedTime();

	public static UnbiasedTime Instance
	{
		get { return instance; }
	}

	/// <summary>Seconds to add to the device clock to get the server's.</summary>
	public long timeOffset;

	/// <summary>Local time; corrected by the server's offset unless corrected is false.</summary>
	public DateTime Now(bool corrected = true)
	{
		return corrected ? DateTime.Now.AddSeconds(timeOffset) : DateTime.Now;
	}

	/// <summary>Takes the server's time as the true time from now on.</summary>
	public void UpdateTimeOffset(DateTime serverTimeUtc)
	{
		timeOffset = (long)Math.Round((serverTimeUtc - DateTime.UtcNow).TotalSeconds);
	}
}
