using UnityEngine;

namespace EvdaFen.Threading
{
	/// <summary>A yield instruction that resumes a coroutine once the given seconds have passed.</summary>
	public class ContinueAfterSeconds : CustomYieldInstruction
	{
		private readonly float seconds;
		private float resumeAt = -1f;

		public ContinueAfterSeconds(float seconds)
		{
			this.seconds = seconds;
		}

		/// <summary>The wait starts when a coroutine first yields it, so one instance can be reused.</summary>
		public override bool keepWaiting
		{
			get
			{
				if (resumeAt < 0f)
					resumeAt = Time.time + seconds;
				if (Time.time < resumeAt)
					return true;
				resumeAt = -1f;
				return false;
			}
		}
	}
}
