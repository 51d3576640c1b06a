using System.Collections.Generic;
using UnityEngine;

// Copies of prefabs kept for reuse: Spawn hands out a recycled copy of the prefab when there is one and makes a new
// copy otherwise; Recycle puts a spawned copy aside, inactive, and destroys an object that no Spawn made.
public static class ObjectPool
{
    /// <summary>
    /// Keyed by reference, so a destroyed copy, which Unity compares equal to null, is still found
    /// as its own key.
    /// </summary>
    private static readonly Dictionary<GameObject, Stack<GameObject>> pools = new Dictionary<GameObject, Stack<GameObject>>(ReferenceEqualityComparer.Instance);
    private static readonly Dictionary<GameObject, GameObject> prefabOfCopy = new Dictionary<GameObject, GameObject>(ReferenceEqualityComparer.Instance);

    /// <summary>Makes inactive copies of the prefab until its pool holds the given number.</summary>
    public static void CreatePool(GameObject prefab, int initialSize)
    {
        Stack<GameObject> pool = GetPool(prefab);
        // Counts only copies waiting in the pool, not the ones spawned. A size at or below that
        // count makes nothing.
        while (pool.Count < initialSize)
        {
            GameObject copy = Object.Instantiate(prefab);
            prefabOfCopy[copy] = prefab;
            copy.SetActive(false);
            pool.Push(copy);
        }
    }

    /// <summary>A copy of the prefab under the parent (none: the scene's root), at the local position and rotation.</summary>
    public static GameObject Spawn(GameObject prefab, Transform parent, Vector3 position, Quaternion rotation)
    {
        Stack<GameObject> pool = GetPool(prefab);
        GameObject copy = null;
        // A copy destroyed while pooled compares equal to null and is dropped here.
        while (copy == null && pool.Count > 0)
        {
            copy = pool.Pop();
        }
        if (copy == null)
        {
            copy = Object.Instantiate(prefab);
            prefabOfCopy[copy] = prefab;
        }

        // Local values are kept, so position and rotation are local to the parent. With no parent
        // they are world values.
        copy.transform.SetParent(parent, false);
        copy.transform.localPosition = position;
        copy.transform.localRotation = rotation;
        copy.SetActive(true);
        return copy;
    }

    public static void Recycle(GameObject copy)
    {
        GameObject prefab;
        // Objects that no Spawn or CreatePool made are destroyed rather than pooled.
        if (!prefabOfCopy.TryGetValue(copy, out prefab))
        {
            Object.Destroy(copy);
            return;
        }

        Stack<GameObject> pool = GetPool(prefab);
        // A copy recycled twice is pushed only once, so no two Spawns can hand out the same copy.
        if (!pool.Contains(copy))
        {
            copy.SetActive(false);
            // Detached so that destroying its last parent doesn't destroy the pooled copy.
            copy.transform.SetParent(null, false);
            pool.Push(copy);
        }
    }

    /// <summary>Recycles every spawned copy that is still out; copies that were destroyed are forgotten.</summary>
    public static void RecycleAll()
    {
        // Iterates a copy of the keys because the loop removes entries.
        foreach (GameObject copy in new List<GameObject>(prefabOfCopy.Keys))
        {
            if (copy == null)
            {
                // Destroyed copies are dropped from the map so they are never recycled.
                prefabOfCopy.Remove(copy);
            }
            else
            {
                Recycle(copy);
            }
        }
    }

    private static Stack<GameObject> GetPool(GameObject prefab)
    {
        Stack<GameObject> pool;
        if (!pools.TryGetValue(prefab, out pool))
        {
            pool = new Stack<GameObject>();
            pools[prefab] = pool;
        }
        return pool;
    }
}
