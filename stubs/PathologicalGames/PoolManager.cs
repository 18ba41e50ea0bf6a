// Stand-in for PathologicalGames PoolManager (a scene-object pooling plug-in no registry serves):
// the pools the scene holds, found by name. A SpawnPool registers itself under its object's name
// when it wakes and leaves when destroyed.
using System.Collections.Generic;

namespace PathologicalGames
{
	public static class PoolManager
	{
		public static readonly SpawnPoolsDict Pools = new SpawnPoolsDict();
	}

	public class SpawnPoolsDict
	{
		private readonly Dictionary<string, SpawnPool> pools = new Dictionary<string, SpawnPool>();

		public SpawnPool this[string poolName]
		{
			get
			{
				lock (pools)
				{
					SpawnPool pool;
					if (!pools.TryGetValue(poolName, out pool) || pool == null)
						throw new KeyNotFoundException("No pool named " + poolName + " is in the scene.");
					return pool;
				}
			}
		}

		internal void Add(SpawnPool pool)
		{
			lock (pools)
				pools[pool.poolName] = pool;
		}

		internal void Remove(SpawnPool pool)
		{
			lock (pools)
			{
				SpawnPool known;
				if (pools.TryGetValue(pool.poolName, out known) && ReferenceEquals(known, pool))
					pools.Remove(pool.poolName);
			}
		}
	}
}
