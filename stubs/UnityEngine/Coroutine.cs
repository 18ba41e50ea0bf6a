// Stand-in for the Unity engine: coroutines and the yield instructions they wait on.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float Seconds;

		public WaitForSeconds(float seconds)
		{
			Seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	/// <summary>Keeps a coroutine suspended while keepWaiting is true, checked once a frame.</summary>
	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }

		public object Current
		{
			get { return null; }
		}

		public bool MoveNext()
		{
			return keepWaiting;
		}

		public virtual void Reset()
		{
		}
	}


	public sealed class Coroutine : YieldInstruction
	{
		private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		private readonly IEnumerator routine;
		private object waitingOn;
		private int yieldFrame;
		private float resumeTime;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			Owner = owner;
			this.routine = routine;
			stack.Push(routine);
		}

		internal MonoBehaviour Owner { get; private set; }
		internal bool Done { get; private set; }

		internal bool Runs(IEnumerator enumerator)
		{
			return routine == enumerator;
		}

		internal void Stop()
		{
			Done = true;
		}

		/// <summary>True when what the coroutine waits on lets it go on in this phase of the frame.</summary>
		internal bool Ready(bool endOfFrame)
		{
			if (waitingOn is WaitForEndOfFrame)
				return endOfFrame;
			if (endOfFrame || Time.frameCount <= yieldFrame)
				return false;
			if (waitingOn is WaitForSeconds)
				return Time.time >= resumeTime;
			var other = waitingOn as Coroutine;
			return other == null || other.Done;
		}

		/// <summary>Runs the routine up to its next yield; nested enumerators run in place.</summary>
		internal void Advance()
		{
			while (!Done)
			{
				IEnumerator top = stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					Done = true;
					return;
				}
				if (!more)
				{
					stack.Pop();
					if (stack.Count == 0)
						Done = true;
					continue;
				}
				object current = top.Current;
				var nested = current as IEnumerator;
				if (nested != null)
				{
					stack.Push(nested);
					continue;
				}
				waitingOn = current;
				yieldFrame = Time.frameCount;
				var wait = current as WaitForSeconds;
				if (wait != null)
					resumeTime = Time.time + wait.Seconds;
				return;
			}
		}
	}
}
