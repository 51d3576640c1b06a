using System;
using System.Collections;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Staple
{
    // Routines and helpers on components. A MonoBehaviour runs the routines started on it itself; any other
    // component has them run by a RoutineHelper on its GameObject. Either way they end with the object.
    public static class MonoBehaviourExtensions
    {
        internal static MonoBehaviour GetRunner(Component component)
        {
            return component as MonoBehaviour ?? component.gameObject.GetOrAddComponent<RoutineHelper>();
        }

        public static Coroutine StartRoutine(this Component component, IEnumerator routine, string tag = null)
        {
            return component.gameObject.GetOrAddComponent<RoutineHelper>().StartTagged(component, tag, GetRunner(component), routine);
        }

        public static Coroutine StartRoutine(this Component component, string tag, IEnumerator routine)
        {
            return component.StartRoutine(routine, tag);
        }

        // Stops the routines started on the component with the tag, or all of them when no tag is given.
        public static void StopAllRoutines(this Component component, string tag = null)
        {
            RoutineHelper helper = component.GetComponent<RoutineHelper>();
            if (helper != null)
                helper.StopTagged(component, tag);
        }

        public static bool AnyRoutinesRunning(this Component component, string tag = null)
        {
            RoutineHelper helper = component.GetComponent<RoutineHelper>();
            return helper != null && helper.AnyTagged(component, tag);
        }

        public static Coroutine ExecuteAfter(this Component component, float seconds, Action action)
        {
            return GetRunner(component).StartCoroutine(ExecuteAfterRoutine(seconds, action));
        }

        public static Coroutine ExecuteNextFrame(this Component component, Action action)
        {
            return GetRunner(component).StartCoroutine(ExecuteNextFrameRoutine(action));
        }

        public static Coroutine ExecuteAfterFixedFrames(this Component component, int frames, Action action)
        {
            return GetRunner(component).StartCoroutine(ExecuteAfterFixedFramesRoutine(frames, action));
        }

        // Calls the action with 0, 1 ... count - 1, waiting the interval between two calls.
        public static IEnumerator ExecutePeriodically(this MonoBehaviour behaviour, float interval, int count, Action<int> action)
        {
            for (int i = 0; i < count; i++)
            {
                if (i > 0)
                    yield return new WaitForSeconds(interval);

                action(i);
            }
        }

        public static T GetOrAddComponent<T>(this GameObject gameObject) where T : Component
        {
            T component = gameObject.GetComponent<T>();
            return component != null ? component : gameObject.AddComponent<T>();
        }

        public static T GetOrAddComponent<T>(this Component component) where T : Component
        {
            return component.gameObject.GetOrAddComponent<T>();
        }

        // Instantiates the original as a child of the component's transform, keeping the original's local placement.
        public static T InstantiateAndParent<T>(this Component component, T original) where T : Object
        {
            return Object.Instantiate(original, component.transform);
        }

        // Instantiates the original at the local position under the given parent, or under the component's transform.
        public static T InstantiateAndParent<T>(this Component component, T original, Vector3 localPosition, Transform parent = null) where T : Object
        {
            T instance = Object.Instantiate(original, parent != null ? parent : component.transform);
            GameObject go = instance as GameObject ?? (instance as Component).gameObject;
            go.transform.localPosition = localPosition;
            return instance;
        }

        public static void DestroyAfter(this Component component, float seconds)
        {
            Object.Destroy(component.gameObject, seconds);
        }

        public static IEnumerator DestroyAfterRoutine(this Component component, float seconds)
        {
            yield return new WaitForSeconds(seconds);
            Object.Destroy(component.gameObject);
        }

        private static IEnumerator ExecuteAfterRoutine(float seconds, Action action)
        {
            yield return new WaitForSeconds(seconds);
            action();
        }

        private static IEnumerator ExecuteNextFrameRoutine(Action action)
        {
            yield return null;
            action();
        }

        private static IEnumerator ExecuteAfterFixedFramesRoutine(int frames, Action action)
        {
            for (int i = 0; i < frames; i++)
                yield return new WaitForFixedUpdate();

            action();
        }
    }
}
