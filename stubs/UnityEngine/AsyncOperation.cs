// Stand-in for the Unity engine (UnityEngine.AsyncOperation): work the engine finishes in the
// background; a coroutine that yields it goes on once isDone.
namespace UnityEngine
{
	public class AsyncOperation : CustomYieldInstruction
	{
		public bool isDone { get; internal set; }

		public override bool keepWaiting
		{
			get { return !isDone; }
		}
	}
}
