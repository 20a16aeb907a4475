// Stand-in for the ObjectPool plug-in: per-prefab queues of inactive copies, reused first in, first out.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>
/// Spawn reuses idle copies of a pooled prefab, oldest first, and instantiates one when none is
/// left. Recycle returns a pooled copy once, however often it is called, and destroys any object
/// that no pool owns.
/// </summary>
public static class ObjectPool
{
    class Pool
    {
        public readonly Queue<GameObject> idle = new Queue<GameObject>();
        public readonly HashSet<GameObject> idleSet = new HashSet<GameObject>();
    }

    static readonly ConditionalWeakTable<Component, Pool> pools = new ConditionalWeakTable<Component, Pool>();
    static readonly ConditionalWeakTable<GameObject, Pool> owners = new ConditionalWeakTable<GameObject, Pool>();

    // lazy: make no copies now; Spawn instantiates them as they are needed.
    public static void CreatePool<T>(this T prefab, int initialPoolSize, bool lazy = false) where T : Component
    {
        Pool pool = pools.GetValue(prefab, p => new Pool());
        while (!lazy && pool.idle.Count < initialPoolSize)
        {
            GameObject copy = Object.Instantiate(prefab).gameObject;
            owners.AddOrUpdate(copy, pool);
            copy.SetActive(false);
            pool.idle.Enqueue(copy);
            pool.idleSet.Add(copy);
        }
    }

    public static T Spawn<T>(this T prefab, Vector3 position, Quaternion rotation) where T : Component => Take(prefab, position, rotation, true);

    public static T Spawn<T>(this T prefab, bool active) where T : Component => Take(prefab, prefab.transform.position, prefab.transform.rotation, active);

    public static void Recycle<T>(this T obj) where T : Component
    {
        if (!obj)
        {
            return;
        }
        GameObject go = obj.gameObject;
        if (!owners.TryGetValue(go, out Pool pool))
        {
            Object.Destroy(go);
        }
        else if (pool.idleSet.Add(go))
        {
            go.SetActive(false);
            go.transform.SetParent(null);
            pool.idle.Enqueue(go);
        }
    }

    static T Take<T>(T prefab, Vector3 position, Quaternion rotation, bool active) where T : Component
    {
        pools.TryGetValue(prefab, out Pool pool);
        while (pool != null && pool.idle.Count > 0)
        {
            GameObject go = pool.idle.Dequeue();
            if (pool.idleSet.Remove(go) && go)
            {
                go.transform.SetParent(null);
                go.transform.position = position;
                go.transform.rotation = rotation;
                go.SetActive(active);
                return go.GetComponent<T>();
            }
        }
        T made = Object.Instantiate(prefab, position, rotation);
        made.gameObject.SetActive(active);
        if (pool != null)
        {
            owners.AddOrUpdate(made.gameObject, pool);
        }
        return made;
    }
}
