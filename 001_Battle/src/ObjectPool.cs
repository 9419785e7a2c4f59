// A pool of instances of one prefab; an instance is free while it is inactive, and the pool grows when none is.
using System.Collections.Generic;
using UnityEngine;

public class ObjectPool : MonoBehaviour
{
    [SerializeField] private GameObject _prefab;
    [SerializeField] private int _initialSize = 10;

    private readonly List<GameObject> _objects = new List<GameObject>();

    private void Awake()
    {
        // A pool set up in the scene fills itself; one added in code waits for CreatePool.
        if (_prefab != null && _objects.Count == 0)
        {
            CreatePool(_initialSize, _prefab);
        }
    }

    public void CreatePool(int count, GameObject prefab)
    {
        _prefab = prefab;
        for (int i = 0; i < count; i++)
        {
            AddObject();
        }
    }

    /// <summary>
    /// An inactive pooled instance, still inactive; callers activate it and return it with
    /// SetActive(false). Null only when the pool has no prefab.
    /// </summary>
    public GameObject GetPooledObject()
    {
        _objects.RemoveAll(o => o == null);
        foreach (GameObject o in _objects)
        {
            if (!o.activeSelf)
            {
                return o;
            }
        }

        return _prefab != null ? AddObject() : null;
    }

    public T GetPooledObject<T>() where T : Component
    {
        GameObject o = GetPooledObject();
        return o != null ? o.GetComponent<T>() : null;
    }

    private GameObject AddObject()
    {
        GameObject o = Instantiate(_prefab, transform);
        o.SetActive(false);
        _objects.Add(o);
        return o;
    }
}
