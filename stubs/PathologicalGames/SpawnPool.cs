// Stand-in for PathologicalGames SpawnPool: a scene object keeping one prefab pool per prefab
// name; Spawn makes an instance of the named prefab under the pool, Clear destroys every instance
// it spawned.
using System.Collections.Generic;
using UnityEngine;

namespace PathologicalGames
{
	public class SpawnPool : MonoBehaviour
	{
		public string poolName;
		public readonly Dictionary<string, PrefabPool> prefabPools = new Dictionary<string, PrefabPool>();
		private readonly List<Transform> spawned = new List<Transform>();

		void Awake()
		{
			if (string.IsNullOrEmpty(poolName))
				poolName = gameObject.name;
			PoolManager.Pools.Add(this);
		}

		void OnDestroy()
		{
			PoolManager.Pools.Remove(this);
		}

		public Transform Spawn(string prefabName)
		{
			PrefabPool prefabPool;
			if (!prefabPools.TryGetValue(prefabName, out prefabPool))
				throw new KeyNotFoundException("Pool " + poolName + " has no prefab named " + prefabName);
			var instance = (GameObject)Instantiate(prefabPool.prefab.gameObject);
			instance.name = prefabName;
			instance.transform.SetParent(transform, false);
			spawned.Add(instance.transform);
			return instance.transform;
		}

		public void Clear()
		{
			foreach (var instance in spawned)
				if (instance != null)
					Destroy(instance.gameObject);
			spawned.Clear();
		}
	}

	public class PrefabPool
	{
		public Transform prefab;
	}
}
