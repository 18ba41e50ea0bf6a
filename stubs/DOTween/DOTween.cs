// Stand-in for DOTween (DG.Tweening.DOTween), which no registry here serves: starts tweens and runs
// them each frame of the player loop from an object it puts in the scene; tweens are paused, rewound
// and killed by their id.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
	public static class DOTween
	{
		private static readonly List<Tweener> tweens = new List<Tweener>();
		private static TweenRunner runner;

		/// <summary>Tweens the value from what getter gives when the tween starts (after its delay) to
		/// endValue over duration seconds, handing each step to setter. It plays at once.</summary>
		public static Tweener To(Func<Color> getter, Action<Color> setter, Color endValue, float duration)
		{
			Color startValue = endValue;
			return Add(new Tweener(duration, () => startValue = getter(), t => setter(Color.Lerp(startValue, endValue, t))));
		}

		internal static Tweener Add(Tweener tween)
		{
			if (!runner)
				runner = new GameObject("[DOTween]").AddComponent<TweenRunner>();
			tweens.Add(tween);
			return tween;
		}

		internal static int Play(object id)
		{
			return Each(id, t => t.Play());
		}

		public static int Pause(object id)
		{
			return Each(id, t => t.Pause());
		}

		/// <summary>Puts the tweens back at their start value and pauses them.</summary>
		public static int Rewind(object id)
		{
			return Each(id, t => t.Rewind());
		}

		public static int Kill(object id)
		{
			return Each(id, t => tweens.Remove(t));
		}

		private static int Each(object id, Action<Tweener> action)
		{
			int count = 0;
			foreach (Tweener tween in tweens.ToArray())
			{
				if (Equals(tween.Id, id))
				{
					action(tween);
					count++;
				}
			}
			return count;
		}

		internal static void Update(float deltaTime)
		{
			foreach (Tweener tween in tweens.ToArray())
				if (tween.Step(deltaTime))
					tweens.Remove(tween);
		}

		internal static void Clear()
		{
			tweens.Clear();
		}
	}

	/// <summary>Runs the tweens in the frame's Update; when the scene goes, its tweens go too.</summary>
	internal class TweenRunner : MonoBehaviour
	{
		private void Update()
		{
			DOTween.Update(Time.deltaTime);
		}

		private void OnDestroy()
		{
			DOTween.Clear();
		}
	}
}
