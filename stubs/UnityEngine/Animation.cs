// Stand-in for the Unity engine (UnityEngine.Animation, AnimationClip, AnimationState): the legacy
// animation component holds its clips by name and a state for each (playing, time). Nothing is
// animated: a state's time moves only when set.
using System.Collections.Generic;

namespace UnityEngine
{
	public class AnimationClip : Object
	{
	}

	public sealed class AnimationState
	{
		public AnimationClip clip { get; internal set; }
		public string name { get; internal set; }
		public bool enabled { get; set; }
		public float time { get; set; }
	}

	public sealed class Animation : Behaviour
	{
		private readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();

		public AnimationState this[string name]
		{
			get
			{
				AnimationState state;
				states.TryGetValue(name, out state);
				return state;
			}
		}

		public AnimationClip GetClip(string name)
		{
			AnimationState state = this[name];
			return state == null ? null : state.clip;
		}

		/// <summary>Adds the clip under the name, replacing a clip already there.</summary>
		public void AddClip(AnimationClip clip, string newName)
		{
			states[newName] = new AnimationState { clip = clip, name = newName };
		}

		/// <summary>Plays the named clip and stops the others; false when there is no such clip.</summary>
		public bool Play(string animation)
		{
			AnimationState state = this[animation];
			if (state == null)
				return false;
			foreach (AnimationState other in states.Values)
				if (other != state)
					Stop(other);
			state.enabled = true;
			return true;
		}

		/// <summary>Stops every clip, which also puts each back at its start.</summary>
		public void Stop()
		{
			foreach (AnimationState state in states.Values)
				Stop(state);
		}

		public void Rewind()
		{
			foreach (AnimationState state in states.Values)
				state.time = 0f;
		}

		private static void Stop(AnimationState state)
		{
			state.enabled = false;
			state.time = 0f;
		}
	}
}
