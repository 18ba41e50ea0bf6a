// Stand-in for DOTween (DG.Tweening.ShortcutExtensions, RotateMode): tween shortcuts on transforms,
// keyed by the transform, as DOTween's target.
using UnityEngine;

namespace DG.Tweening
{
	/// <summary>FastBeyond360 turns through the full angle given, whole turns included.</summary>
	public enum RotateMode
	{
		FastBeyond360,
	}

	public static class ShortcutExtensions
	{
		/// <summary>Turns the transform from its rotation when the tween starts to endValue (Euler angles) over duration seconds.</summary>
		public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode)
		{
			Vector3 startValue = Vector3.zero;
			var tween = new Tweener(duration, () => startValue = target.eulerAngles,
				t => target.eulerAngles = startValue + (endValue - startValue) * t);
			return DOTween.Add(tween.SetId(target));
		}

		/// <summary>Plays the transform's tweens; gives how many.</summary>
		public static int DOPlay(this Component target)
		{
			return DOTween.Play(target);
		}
	}
}
