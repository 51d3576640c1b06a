// Plain stand-in for Unity's MonoBehaviour: the script component whose messages (Awake, Start, Update ...)
// the frame runner sends, with coroutines and timed invokes stepped by that runner.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        private static readonly Dictionary<(Type, string), (MethodInfo method, int parameters)> messageCache = new Dictionary<(Type, string), (MethodInfo, int)>();

        [NonSerialized] internal bool awoken, started, enableSent, destroySent;
        [NonSerialized] internal readonly List<Coroutine> coroutines = new List<Coroutine>();
        [NonSerialized] internal readonly List<(string method, float time, float rate)> invokes = new List<(string, float, float)>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return StartCoroutine(routine, null);
        }

        /// <summary>Starts the coroutine that this script's method of that name returns (it takes no argument or the value).</summary>
        public Coroutine StartCoroutine(string methodName, object value = null)
        {
            var (method, parameters) = FindMessage(GetType(), methodName);
            if (method == null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            return StartCoroutine((IEnumerator)method.Invoke(this, parameters == 0 ? null : new[] { value }), methodName);
        }

        /// <summary>
        /// The stub adds and first steps the routine whatever the state of the object; Unity will
        /// not start a coroutine on an inactive game object and logs an error instead.
        /// </summary>
        private Coroutine StartCoroutine(IEnumerator routine, string methodName)
        {
            var coroutine = new Coroutine(this, routine) { methodName = methodName };
            coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        /// <summary>Stops the coroutines started by that method name.</summary>
        public void StopCoroutine(string methodName)
        {
            foreach (Coroutine c in coroutines.ToArray())
                if (c.methodName == methodName)
                    StopCoroutine(c);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && coroutines.Remove(routine))
                routine.done = true;
        }

        public void StopCoroutine(IEnumerator routine)
        {
            StopCoroutine(coroutines.Find(c => c.routine == routine));
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in coroutines.ToArray())
                StopCoroutine(c);
        }

        public void Invoke(string methodName, float time)
        {
            invokes.Add((methodName, Time.time + time, -1f));
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            invokes.Add((methodName, Time.time + time, repeatRate));
        }

        /// <summary>Sends an engine message to this script, if it has a method of that name; false if it has none.</summary>
        internal bool SendMessageInternal(string message, object argument = null)
        {
            var (method, parameters) = FindMessage(GetType(), message);
            if (method == null)
                return false;
            object[] args = parameters == 0 ? null : new[] { argument };
            object result;
            try
            {
                result = method.Invoke(this, args);
            }
            catch (TargetInvocationException e)
            {
                FrameRunner.Report(e.InnerException, this);
                return true;
            }
            if (result is IEnumerator routine)
                StartCoroutine(routine);
            return true;
        }

        /// <summary>True if the script type has a method for the engine message.</summary>
        internal static bool HasMessage(Type type, string message)
        {
            return FindMessage(type, message).method != null;
        }

        private static (MethodInfo method, int parameters) FindMessage(Type type, string message)
        {
            lock (messageCache)
            {
                if (messageCache.TryGetValue((type, message), out var cached))
                    return cached;
                MethodInfo found = null;
                for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (m.Name == message && m.GetParameters().Length <= 1 && !m.IsGenericMethod)
                        {
                            found = m;
                            break;
                        }
                return messageCache[(type, message)] = (found, found == null ? 0 : found.GetParameters().Length);
            }
        }
    }
}
