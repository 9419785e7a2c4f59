// Pools of instances keyed by prefab; an instance is free while it is inactive. The instances go with the pool.
using System.Collections.Generic;
using UnityEngine;

public class ObjectPoolerDict : MonoBehaviour
{
    private readonly Dictionary<GameObject, List<GameObject>> _pools = new Dictionary<GameObject, List<GameObject>>();

    /// <summary>
    /// An active instance of prefab: a free pooled one if any, else a new one. Callers give it back
    /// by deactivating it, and may reparent it.
    /// </summary>
    public GameObject InstantiateObject(GameObject prefab)
    {
        if (!_pools.TryGetValue(prefab, out List<GameObject> pool))
        {
            pool = new List<GameObject>();
            _pools.Add(prefab, pool);
        }

        pool.RemoveAll(o => o == null);
        foreach (GameObject o in pool)
        {
            if (!o.activeSelf)
            {
                o.SetActive(true);
                return o;
            }
        }

        GameObject instance = Instantiate(prefab, transform);
        instance.SetActive(true);
        pool.Add(instance);
        return instance;
    }

    /// <summary>
    /// Owners destroy the pool when they turn off, so pooled objects never outlive them, wherever
    /// they were moved to.
    /// </summary>
    private void OnDestroy()
    {
        foreach (List<GameObject> pool in _pools.Values)
        {
            foreach (GameObject o in pool)
            {
                if (o != null)
                {
                    Destroy(o);
                }
            }
        }

        _pools.Clear();
    }
}
