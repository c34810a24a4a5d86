// Stand-in for Dark Tonic's Core GameKit PoolBoss (global namespace): pools Transforms. Spawn takes a
// despawned instance of the prefab and re-activates it, or instantiates the prefab's GameObject when
// the pool is empty; Despawn deactivates an instance and returns it to its prefab's pool.
using System.Collections.Generic;
using UnityEngine;

public class PoolBoss : MonoBehaviour
{
	static PoolBoss instance;
	readonly Dictionary<Transform, Stack<Transform>> pools = new Dictionary<Transform, Stack<Transform>>();
	readonly Dictionary<Transform, Transform> prefabOf = new Dictionary<Transform, Transform>();

	public static PoolBoss Instance
	{
		get
		{
			if (instance == null)
			{
				instance = FindObjectOfType<PoolBoss>();
				if (instance == null)
					instance = new GameObject("PoolBoss").AddComponent<PoolBoss>();
			}
			return instance;
		}
	}

	public static Transform Spawn(Transform prefab, Vector3 position, Quaternion rotation, Transform parent)
	{
		PoolBoss boss = Instance;
		Stack<Transform> pool;
		if (!boss.pools.TryGetValue(prefab, out pool))
			boss.pools[prefab] = pool = new Stack<Transform>();
		Transform spawned = null;
		while (pool.Count > 0 && spawned == null)
			spawned = pool.Pop();
		if (spawned == null)
		{
			spawned = ((GameObject)Instantiate(prefab.gameObject)).transform;
			spawned.name = prefab.name;
			boss.prefabOf[spawned] = prefab;
		}
		spawned.SetParent(parent);
		spawned.position = position;
		spawned.rotation = rotation;
		spawned.gameObject.SetActive(true);
		return spawned;
	}

	public static Transform SpawnInPool(Transform prefab, Vector3 position, Quaternion rotation)
	{
		return Spawn(prefab, position, rotation, Instance.transform);
	}

	public static void Despawn(Transform spawned)
	{
		PoolBoss boss = Instance;
		Transform prefab;
		spawned.gameObject.SetActive(false);
		if (boss.prefabOf.TryGetValue(spawned, out prefab))
			boss.pools[prefab].Push(spawned);
		else
			Debug.LogWarning("PoolBoss: " + spawned.name + " was not spawned by PoolBoss");
	}
}
