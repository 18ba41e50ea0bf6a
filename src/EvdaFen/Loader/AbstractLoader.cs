/*
 * Keeps one shared loader per concrete loader type and identifier, handed out by GetOrCreate. Each
 * Load call retains a reference count; only the first runs the subclass's StartLoad, while later
 * callers poll until Progress reaches 1, an Error is set or the loader is unloaded. Unload and
 * UnloadAll release references, and when the counter reports all released, OnAllReleased marks the
 * loader unloaded and drops it from the shared registry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EvdaFen.Threading;
using UnityEngine;
using Object = UnityEngine.Object;

namespace EvdaFen.Loader
{
	public abstract class AbstractLoader : ILoader
	{
		protected static readonly Dictionary<Type, Dictionary<string, ILoader>> Loaders =
			new Dictionary<Type, Dictionary<string, ILoader>>();

		private ReferenceCounter referenceCounter;
		private string _identifier;
		protected abstract IEnumerator StartLoad(bool async = false);
		/// <summary>
		/// Yielded between polls by WaitUntilLoadCompleted.
		/// </summary>
		protected object yieldInstruction = new ContinueAfterSeconds(0.1f);

		protected static TLoader GetOrCreate<TLoader>(string identifier) where TLoader : ILoader, new()
		{
			var type = typeof(TLoader);
			Dictionary<string, ILoader> loadersPerType;
			if (!Loaders.TryGetValue(type, out loadersPerType))
			{
				Loaders[type] = loadersPerType = new Dictionary<string, ILoader>();
			}
			ILoader loader;
			if (!loadersPerType.TryGetValue(identifier, out loader))
			{
				loadersPerType[identifier] = loader = new TLoader();
			}
			// Set on every call, so OnIdentifierChanged also runs for an existing loader.
			loader.Identifier = identifier;
			return (TLoader)loader;
		}

		protected static void Reset<TLoader>() where TLoader : ILoader
		{
			var type = typeof(TLoader);
			Dictionary<string, ILoader> loadersPerType;
			if (Loaders.TryGetValue(type, out loadersPerType))
			{
				// OnAllReleased removes entries from this same dictionary, so looping over a
				// snapshot stays valid if that happens during the loop.
				foreach (var loader in loadersPerType.Values.ToArray())
				{
					loader.UnloadAll();
				}
			}
		}

		protected static void Unload<TLoader>(string identifier) where TLoader : ILoader
		{
			Dictionary<string, ILoader> loadersPerType;
			ILoader loader;
			if(Loaders.TryGetValue(typeof(TLoader), out loadersPerType) && loadersPerType.TryGetValue(identifier, out loader))
			{
				loader.Unload();
			}
		}

		public string Identifier
		{
			get
			{
				return _identifier;
			}
			set
			{
				_identifier = value;
				OnIdentifierChanged();
			}
		}

		protected virtual void OnIdentifierChanged()
		{
		}
		public bool Started { get; private set; }
		public float Progress { get; protected set; }
		public Exception Error { get; protected set; }
		public bool Unloaded { get; protected set; }
		public IEnumerator Load(bool async = true)
		{
			if (referenceCounter == null)
			{
				referenceCounter = new ReferenceCounter(Identifier);
				referenceCounter.OnAllReleased += OnAllReleased;
			} 
			referenceCounter.Retain();
			if (!Started)
			{
				Started = true;
				var iter = StartLoad(async);
				while (true)
				{
					bool hasMore;
					try
					{
						// C# forbids yield return inside a try with a catch, so only MoveNext is
						// guarded. An exception is logged, stored in Error and ends the iteration.
						hasMore = iter.MoveNext();
					}
					catch (Exception e)
					{
						EvdaFenDebugTrace.TaggedError(GetType().Name,
							string.Format("{0} {1}", Identifier, e.Message), e);
						hasMore = false;
						Error = e;
					}
					if(!hasMore)
						yield break;
					yield return iter.Current;
				}
			}
			{
				// Reached only by callers arriving after the load has started; they wait instead
				// of running StartLoad again.
				var iter = WaitUntilLoadCompleted();
				while (iter.MoveNext())
				{
					yield return iter.Current;
				}
			}
		}
		
		private IEnumerator WaitUntilLoadCompleted()
		{
			for(;;)
			{
				if (Unloaded)
					yield break;
				if (Error != null)
					yield break;
				if (Progress >= 1f)
					yield break;
				yield return yieldInstruction;
			}
		}

		protected void ThrowError(string error)
		{
			// Progress and Error are set before throwing so that waiting callers stop polling.
			Progress = 1;
			Error = new InvalidOperationException(error);
			throw Error;
		}

		public void Unload()
		{
			if(referenceCounter != null)
				referenceCounter.Release();
		}

		public void UnloadAll()
		{
			if (referenceCounter != null)
				referenceCounter.ReleaseAll();
		}
		
		protected virtual void OnAllReleased(ReferenceCounter referenceCounter)
		{
			if (referenceCounter != null)
				referenceCounter.OnAllReleased -= OnAllReleased;
			Unloaded = true;
			var type = GetType();
			Dictionary<string, ILoader> loadersPerType;
			if (Loaders.TryGetValue(type, out loadersPerType))
			{
				// Removes this identifier, and drops the type's dictionary once it is empty.
				loadersPerType.Remove(Identifier);
				if(loadersPerType.Count == 0)
					Loaders.Remove(type);
			}
		}
	}
}
