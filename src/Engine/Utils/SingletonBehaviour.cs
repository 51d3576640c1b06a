/*
 * Gives each subclass a static Instance that points to the object of that type whose Awake ran
 * last.
 */
using UnityEngine;

public abstract class SingletonBehaviour<T> : MonoBehaviour where T : SingletonBehaviour<T>
{
    private static T _instance;

    public static T Instance
    {
        get
        {
            return _instance;
        }
    }

    protected virtual void Awake()
    {
        _instance = (T)this;
    }
}
