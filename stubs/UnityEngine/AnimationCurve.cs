// Stand-in for the Unity engine (UnityEngine.AnimationCurve, Keyframe): keys with tangents,
// evaluated as cubic Hermite segments and clamped outside the first and last key.
using System.Linq;

namespace UnityEngine
{
	public struct Keyframe
	{
		public Keyframe(float time, float value, float inTangent = 0f, float outTangent = 0f)
		{
			this.time = time;
			this.value = value;
			this.inTangent = inTangent;
			this.outTangent = outTangent;
		}

		public float time { get; set; }
		public float value { get; set; }
		public float inTangent { get; set; }
		public float outTangent { get; set; }
	}

	public class AnimationCurve
	{
		private Keyframe[] _keys;

		public AnimationCurve(params Keyframe[] keys)
		{
			this.keys = keys;
		}

		public Keyframe[] keys
		{
			get { return (Keyframe[])_keys.Clone(); }
			set { _keys = (value ?? new Keyframe[0]).OrderBy(k => k.time).ToArray(); }
		}

		public int length
		{
			get { return _keys.Length; }
		}

		public float Evaluate(float time)
		{
			if (_keys.Length == 0)
				return 0f;
			if (time <= _keys[0].time)
				return _keys[0].value;
			var last = _keys[_keys.Length - 1];
			if (time >= last.time)
				return last.value;
			int i = 1;
			while (_keys[i].time < time)
				i++;
			Keyframe a = _keys[i - 1], b = _keys[i];
			float span = b.time - a.time;
			float t = (time - a.time) / span;
			float t2 = t * t, t3 = t2 * t;
			return (2 * t3 - 3 * t2 + 1) * a.value + (t3 - 2 * t2 + t) * span * a.outTangent +
				(-2 * t3 + 3 * t2) * b.value + (t3 - t2) * span * b.inTangent;
		}
	}
}
