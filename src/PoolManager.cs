/*
 * Keeps the game's object pools by name ("Audio", "Characters", "Items", "Particles"); a pool is
 * made on first use as an object of the current scene. Spawn hands out an inactive object that was
 * made from the same prefab and despawned, else a new copy, and sets it active at the given pose.
 * Despawn deactivates an object for reuse, at once or after some game time. Objects that a scene
 * load destroyed are dropped and never handed out again.
 */
using System.Collections.Generic;
using UnityEngine;

public class PoolManager
{
	public static readonly PoolManager Pools = new PoolManager();

	Dictionary<string, SpawnPool> pools = new Dictionary<string, SpawnPool>();

	public SpawnPool this[string poolName]
	{
		get {
			SpawnPool pool;
			if (!pools.TryGetValue(poolName, out pool) || pool == null) {
				pool = new GameObject("Pool" + poolName).AddComponent<SpawnPool>();
				pools[poolName] = pool;
			}
			return pool;
		}
	}
}

public class SpawnPool : MonoBehaviour
{
	Dictionary<GameObject, GameObject> prefabOf = new Dictionary<GameObject, GameObject>();
	List<GameObject> despawned = new List<GameObject>();
	List<PoolTimeObject> timeObjects = new List<PoolTimeObject>();

	public GameObject Spawn(GameObject prefab, Vector3 position, Quaternion rotation)
	{
		despawned.RemoveAll(obj => obj == null);
		GameObject instance = despawned.Find(obj => prefabOf[obj] == prefab);
		if (instance != null) {
			despawned.Remove(instance);
			instance.transform.position = position;
			instance.transform.rotation = rotation;
		}
		else {
			instance = Instantiate(prefab, position, rotation) as GameObject;
			prefabOf[instance] = prefab;
		}
		instance.SetActive(true);
		return instance;
	}

	public void Despawn(GameObject instance)
	{
		timeObjects.RemoveAll(timeObject => timeObject.instance == instance);
		instance.SetActive(false);
		if (prefabOf.ContainsKey(instance) && !despawned.Contains(instance)) {
			despawned.Add(instance);
		}
	}

	public void Despawn(GameObject instance, float seconds)
	{
		var timeObject = new PoolTimeObject();
		timeObject.instance = instance;
		timeObject.time = Time.time + seconds;
		timeObjects.Add(timeObject);
	}

	void Update()
	{
		timeObjects.RemoveAll(timeObject => timeObject.instance == null);
		foreach (var timeObject in timeObjects.FindAll(timeObject => Time.time >= timeObject.time)) {
			Despawn(timeObject.instance);
		}
	}
}
