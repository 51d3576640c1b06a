// Plain stand-in for Unity's ScriptableObject: a data object that lives outside the scene.
// It hears Awake and OnEnable when it is made or loaded, as in the engine.
using System;
using System.Reflection;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            var instance = (T)Activator.CreateInstance(typeof(T), true);
            Cloner.FillNulls(instance);
            instance.SendLoaded();
            return instance;
        }

        /// <summary>Sends Awake, then OnEnable, to a data object just made or loaded.</summary>
        internal void SendLoaded()
        {
            foreach (string message in new[] { "Awake", "OnEnable" })
                for (Type t = GetType(); t != typeof(ScriptableObject); t = t.BaseType)
                {
                    MethodInfo method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                    if (method != null)
                    {
                        method.Invoke(this, null);
                        break;
                    }
                }
        }
    }
}
