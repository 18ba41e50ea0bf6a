// Stand-in for DOTween (DG.Tweening.Tweener, LoopType, Ease): one tween, set up by chained calls, and
// stepped by DOTween each frame.
using System;

namespace DG.Tweening
{
	public enum LoopType
	{
		Restart,
		Yoyo,
	}

	/// <summary>Every tween here moves evenly in time: Linear is the only ease.</summary>
	public enum Ease
	{
		Linear,
	}

	public class Tweener
	{
		private readonly float duration;
		private readonly Action startup;
		private readonly Action<float> apply;
		private int loops = 1;
		private LoopType loopType = LoopType.Restart;
		private float delay;
		private bool autoKill = true;
		private bool playing = true;
		private bool started;
		private float waited;
		private float elapsed;

		internal Tweener(float duration, Action startup, Action<float> apply)
		{
			this.duration = duration;
			this.startup = startup;
			this.apply = apply;
		}

		internal object Id { get; private set; }

		/// <summary>Runs the tween loops times (-1: for ever); Yoyo runs every other loop backwards.</summary>
		public Tweener SetLoops(int loops, LoopType loopType)
		{
			this.loops = loops;
			this.loopType = loopType;
			return this;
		}

		public Tweener SetDelay(float delay)
		{
			this.delay = delay;
			return this;
		}

		/// <summary>Whether the tween is killed when it completes.</summary>
		public Tweener SetAutoKill(bool autoKill)
		{
			this.autoKill = autoKill;
			return this;
		}

		public Tweener SetEase(Ease ease)
		{
			return this;
		}

		public Tweener SetId(object id)
		{
			Id = id;
			return this;
		}

		public Tweener Play()
		{
			playing = true;
			return this;
		}

		internal void Pause()
		{
			playing = false;
		}

		internal void Rewind()
		{
			playing = false;
			waited = 0f;
			elapsed = 0f;
			if (started)
				apply(0f);
		}

		/// <summary>Moves the tween on by deltaTime; true when it completed and is to be killed.</summary>
		internal bool Step(float deltaTime)
		{
			if (!playing)
				return false;
			if (waited < delay)
			{
				waited += deltaTime;
				if (waited < delay)
					return false;
				deltaTime = waited - delay;
			}
			if (!started)
			{
				started = true;
				startup();
			}
			elapsed += deltaTime;
			float length = Math.Max(duration, 1e-6f);
			int loop = (int)(elapsed / length);
			float position = elapsed / length - loop;
			bool complete = loops >= 0 && loop >= Math.Max(loops, 1);
			if (complete)
			{
				loop = Math.Max(loops, 1) - 1;
				position = 1f;
			}
			if (loopType == LoopType.Yoyo && loop % 2 == 1)
				position = 1f - position;
			apply(position);
			if (!complete)
				return false;
			playing = false;
			return autoKill;
		}
	}
}
