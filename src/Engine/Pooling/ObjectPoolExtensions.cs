using UnityEngine;

// ObjectPool's spawning, recycling and pool making as extension methods on prefabs and their copies.
public static class ObjectPoolExtensions
{
    public static void CreatePool(this GameObject prefab, int initialSize)
    {
        ObjectPool.CreatePool(prefab, initialSize);
    }

    /// <summary>
    /// Without a parent, positions and rotations are world values. With a parent they are local to
    /// it.
    /// </summary>
    public static GameObject Spawn(this GameObject prefab)
    {
        return ObjectPool.Spawn(prefab, null, Vector3.zero, Quaternion.identity);
    }

    public static GameObject Spawn(this GameObject prefab, Transform parent)
    {
        return ObjectPool.Spawn(prefab, parent, Vector3.zero, Quaternion.identity);
    }

    public static GameObject Spawn(this GameObject prefab, Vector3 position)
    {
        return ObjectPool.Spawn(prefab, null, position, Quaternion.identity);
    }

    public static GameObject Spawn(this GameObject prefab, Vector3 position, Quaternion rotation)
    {
        return ObjectPool.Spawn(prefab, null, position, rotation);
    }

    public static GameObject Spawn(this GameObject prefab, Transform parent, Vector3 localPosition)
    {
        return ObjectPool.Spawn(prefab, parent, localPosition, Quaternion.identity);
    }

    public static GameObject Spawn(this GameObject prefab, Transform parent, Vector3 localPosition, Quaternion localRotation)
    {
        return ObjectPool.Spawn(prefab, parent, localPosition, localRotation);
    }

    public static T Spawn<T>(this T prefab, Vector3 position) where T : Component
    {
        // Resolves to the generic overload below, with no rotation.
        return prefab.Spawn(position, Quaternion.identity);
    }

    public static T Spawn<T>(this T prefab, Vector3 position, Quaternion rotation) where T : Component
    {
        // Returns the first T on the copy's root object.
        return ObjectPool.Spawn(prefab.gameObject, null, position, rotation).GetComponent<T>();
    }

    public static void Recycle(this GameObject copy)
    {
        ObjectPool.Recycle(copy);
    }

    /// <summary>
    /// Recycles the whole GameObject the component sits on.
    /// </summary>
    public static void Recycle(this Component copy)
    {
        ObjectPool.Recycle(copy.gameObject);
    }
}
