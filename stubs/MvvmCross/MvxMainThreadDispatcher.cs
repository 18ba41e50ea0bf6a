// Stand-in for MvvmCross 3's main-thread dispatching (Cirrious.CrossCore.Core) on the Unity platform:
// actions asked for from another thread run on the engine's main thread through the game's
// UIThreadDispatcher; on the main thread, or before a dispatcher exists, they run at once.
using System;
using System.Threading;
using Cirrious.CrossCore;
using EvdaFen.Threading;

namespace Cirrious.CrossCore.Core
{
	public interface IMvxMainThreadDispatcher
	{
		bool RequestMainThreadAction(Action action);
	}

	public class MvxUnityMainThreadDispatcher : IMvxMainThreadDispatcher
	{
		public bool RequestMainThreadAction(Action action)
		{
			var dispatcher = UIThreadDispatcher.Instance;
			if (dispatcher == null || UIThreadDispatcher.MainThread == null || Thread.CurrentThread == UIThreadDispatcher.MainThread)
				action();
			else
				dispatcher.EnqueueOnMainThread(action);
			return true;
		}
	}

	public abstract class MvxMainThreadDispatchingObject
	{
		private static readonly IMvxMainThreadDispatcher DefaultDispatcher = new MvxUnityMainThreadDispatcher();

		protected IMvxMainThreadDispatcher Dispatcher
		{
			get
			{
				IMvxMainThreadDispatcher dispatcher;
				return Mvx.TryResolve(out dispatcher) ? dispatcher : DefaultDispatcher;
			}
		}

		protected void InvokeOnMainThread(Action action)
		{
			Dispatcher.RequestMainThreadAction(action);
		}
	}
}
