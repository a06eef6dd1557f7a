/*
 * Pools GameObjects keyed by prefab name. Spawning reuses an inactive instance or instantiates and
 * registers a new one. Releasing deactivates a registered instance and then destroys surplus
 * inactive entries beyond PoolSize, while any unregistered object is destroyed.
 */
using UnityEngine;
using System.Collections.Generic;

public class ObjectPool : MonoBehaviour
{
    private Dictionary<string, List<GameObject>> pool;
    public int PoolSize = 15;

    public static ObjectPool Instance{get; private set;}
    
    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        } else
        {
            // The extra instance still builds its own pool, but Instance keeps pointing at the
            // first one.
            Debug.Log("More than 1 instance of " + gameObject.name);
        }

        pool = new Dictionary<string, List<GameObject>>();
    }
    
    void OnDestroy()
    {
        // Clears Instance only when the registered instance is destroyed.
        if (Instance == this)
            Instance = null;
    }
    
    /// <summary>
    /// Spawns the prefab where the prefab itself stands.
    /// </summary>
    public GameObject SpawnObject(GameObject prefab)
    {
        return prefab == null ? null : SpawnObject(prefab, prefab.transform.position);
    }

    public GameObject SpawnObject(GameObject prefab, Vector3 position, Transform parent = null, string psLayerName = null)
    {
        if (prefab == null)
            return null;
        
        GameObject obj = Recycle(prefab);
        if (obj == null)
        {
            obj = Instantiate(prefab, position, prefab.transform.rotation) as GameObject;
            var name = prefab.name;
            // Instantiate appends "(Clone)" to the name. Restoring the prefab name lets Recycle
            // and ReleaseObject find this list.
            obj.name = name;

            List<GameObject> v;
            if (!pool.TryGetValue(name, out v))
            {
                v = new List<GameObject>(PoolSize);
                pool[name] = v;
            }
            
            v.Add(obj);
        }
        else
        {
            var t = obj.transform;
            t.position = position;
            // A recycled object gets the new position and the prefab's rotation. Its parent stays
            // null from release unless one is passed.
            t.rotation = prefab.transform.rotation;
        }
        
        obj.SetActive(true);
        if (!string.IsNullOrEmpty(psLayerName) && obj.GetComponent<OnParticleEndDelete>() != null)
        {
            GameUtils.ChangeLayer(obj, psLayerName);
        }
        
        if (parent != null)
        {
            obj.transform.parent = parent;
        }

        return obj;
    }

    public void ReleaseObject(GameObject obj)
    {
        if (null == obj)
            return;
        List<GameObject> v;
        if (pool.TryGetValue(obj.name, out v) && v.Contains(obj))
        {
            if (obj.GetComponent<OnParticleEndDelete>() != null)
            {
                // Particle objects, which may have been moved to psLayerName on spawn, go back to
                // layer 0 before reuse.
                GameUtils.ChangeLayer(obj, 0);
            }
            
            obj.transform.parent = null;
            obj.SetActive(false);

            // With PoolSize 15 and 18 entries, up to 3 inactive or destroyed entries are removed.
            // At 15 entries or fewer nothing is removed.
            Purge(v, v.Count - PoolSize);
        }
        else
        {
            DestroyObject(obj);
        }
    }

    private void Purge(List<GameObject> objects, int count)
    {
        int purgedCount = 0;
        if (count <= 0)
            return;
        // Scans from the end, so the most recently added inactive entries go first. Fewer than
        // count are removed if not enough entries are inactive.
        for (int i = objects.Count - 1; i >= 0; --i)
        {
            if (objects[i] == null || !objects[i].activeSelf)
            {
                DestroyObject(objects[i]);
                objects.RemoveAt(i);
                ++purgedCount;
            }
            
            if (purgedCount == count)
                break;
        }
    }

    private GameObject Recycle(GameObject prefab)
    {
        List<GameObject> v;
        if (!pool.TryGetValue(prefab.name, out v))
        {
            return null;
        }

        // Returns the first inactive entry. Destroyed entries (null) are skipped and left for
        // Purge.
        for (int i = 0; i < v.Count; ++i)
        {
            if (v[i] == null)
                continue;
            if (v[i].activeSelf)
                continue;

            return v[i];
        }

        return null;
    }
}
