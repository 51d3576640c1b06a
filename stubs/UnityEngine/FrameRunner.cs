// The stand-in's frame runner, the host's part of the engine: it holds the scene's objects and sends them the
// engine's messages frame by frame. The example and the tests drive it with Step, Run and RunUntil.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class FrameRunner
    {
        private static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<(Object target, float time)> pendingDestroys = new List<(Object, float)>();

        /// <summary>The unscaled length of one frame, in seconds.</summary>
        public static float FrameTime = 1f / 60f;

        /// <summary>Exceptions that the scripts threw from engine messages and coroutines; the engine logs them and goes on.</summary>
        public static readonly List<Exception> Errors = new List<Exception>();

        /// <summary>Raised at the start of each frame, before any script hears of it (input is read here).</summary>
        public static event Action FrameStarted;

        static FrameRunner()
        {
            FixedStepDone += Physics2D.Simulate;
        }

        /// <summary>Runs one frame.</summary>
        public static void Step()
        {
            Time.BeginFrame(FrameTime);
            Input.BeginFrame();
            FrameStarted?.Invoke();
            StartPending();
            while (Time.fixedTime + Time.fixedDeltaTime <= Time.time)
            {
                Time.BeginFixedStep();
                foreach (MonoBehaviour behaviour in Running("FixedUpdate"))
                    Send(behaviour, "FixedUpdate");
                FixedStepDone?.Invoke();
                StepCoroutines(true);
                Time.EndFixedStep();
                StartPending();
            }
            foreach (MonoBehaviour behaviour in Running("Update"))
                Send(behaviour, "Update");
            RunInvokes();
            StepCoroutines(false);
            foreach (MonoBehaviour behaviour in Running("LateUpdate"))
                Send(behaviour, "LateUpdate");
            DestroyDue();
            SceneManagement.SceneManager.LoadPending();
        }

        /// <summary>Runs the given number of frames.</summary>
        public static void Run(int frames)
        {
            for (int i = 0; i < frames && !Application.quitting; i++)
                Step();
        }

        /// <summary>Runs frames until the condition holds, at most maxFrames of them; true if it came to hold.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames)
        {
            for (int i = 0; i < maxFrames && !Application.quitting && !condition(); i++)
                Step();
            return condition();
        }

        /// <summary>Destroys every object of the scene, kept ones too, and starts the clock again at the first frame length.</summary>
        public static void Reset()
        {
            FrameTime = 1f / 60f;
            foreach (GameObject go in objects.ToArray())
                if (go.transform.parent == null)
                    DestroyNow(go);
            pendingDestroys.Clear();
            Errors.Clear();
            Input.Reset();
            Physics2D.Reset();
            SceneManagement.SceneManager.Reset(true);
            Application.quitting = false;
            Time.Reset();
            Resources.Reset();
        }

        /// <summary>Raised after each fixed step's FixedUpdate calls: the physics step.</summary>
        internal static event Action FixedStepDone;

        internal static void Register(GameObject go)
        {
            objects.Add(go);
        }

        /// <summary>Takes an object and its children out of the scene: a prefab that Resources holds.</summary>
        internal static void Unregister(GameObject go)
        {
            objects.Remove(go);
            foreach (Transform child in go.transform.children)
                Unregister(child.gameObject);
        }

        internal static IEnumerable<GameObject> SceneObjects()
        {
            return objects.ToArray();
        }

        internal static void Report(Exception e, Object context)
        {
            Errors.Add(e);
            Console.Error.WriteLine("Exception in " + (ReferenceEquals(context, null) ? "?" : context.GetType().Name) + ": " + e);
        }

        private static IEnumerable<MonoBehaviour> Behaviours(bool started)
        {
            foreach (GameObject go in objects.ToArray())
                if (go.activeInHierarchy)
                    foreach (Component c in go.components.ToArray())
                        if (c is MonoBehaviour mb && mb.started == started)
                            yield return mb;
        }

        /// <summary>The started scripts that have a method for the message, each asked as its turn comes whether it still runs.</summary>
        private static IEnumerable<MonoBehaviour> Running(string message)
        {
            return Behaviours(true).Where(mb => MonoBehaviour.HasMessage(mb.GetType(), message)).ToArray()
                .Where(mb => !mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy);
        }

        private static void StartPending()
        {
            MonoBehaviour[] pending;
            while ((pending = Behaviours(false).Where(mb => mb.enabled && mb.awoken).ToArray()).Length > 0)
                foreach (MonoBehaviour mb in pending)
                    if (!mb.started && !mb.destroyed && mb.isActiveAndEnabled)
                    {
                        mb.started = true;
                        Send(mb, "Start");
                    }
        }

        private static void StepCoroutines(bool fixedStep)
        {
            foreach (GameObject go in objects.ToArray())
                foreach (Component c in go.components.ToArray())
                    if (c is MonoBehaviour mb)
                        foreach (Coroutine coroutine in mb.coroutines.ToArray())
                            if (!mb.destroyed && go.activeInHierarchy && coroutine.Ready(fixedStep))
                                coroutine.Step();
        }

        private static void RunInvokes()
        {
            foreach (MonoBehaviour mb in Behaviours(true).ToArray())
                for (int i = 0; i < mb.invokes.Count; i++)
                {
                    var (method, time, rate) = mb.invokes[i];
                    if (time > Time.time || mb.destroyed)
                        continue;
                    if (rate < 0f)
                        mb.invokes.RemoveAt(i--);
                    else
                        mb.invokes[i] = (method, time + rate, rate);
                    Send(mb, method);
                }
        }

        private static void Send(MonoBehaviour mb, string message)
        {
            mb.SendMessageInternal(message);
        }

        /// <summary>Awake and OnEnable for a script just added to an active object.</summary>
        internal static void Activate(Component component)
        {
            if (!(component is MonoBehaviour mb))
                return;
            mb.awoken = true;
            Send(mb, "Awake");
            if (mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy && !mb.enableSent)
            {
                mb.enableSent = true;
                Send(mb, "OnEnable");
            }
        }

        internal static void EnabledChanged(Behaviour behaviour)
        {
            if (!(behaviour is MonoBehaviour mb))
                return;
            if (mb.enabled && !mb.enableSent)
            {
                if (!mb.awoken)
                    Activate(mb);
                else
                {
                    mb.enableSent = true;
                    Send(mb, "OnEnable");
                }
            }
            else if (!mb.enabled && mb.enableSent)
            {
                mb.enableSent = false;
                Send(mb, "OnDisable");
            }
        }

        /// <summary>Sends Awake/OnEnable or OnDisable through an object's tree when its place in the active hierarchy changed.</summary>
        internal static void HierarchyActivityChanged(GameObject go, bool wasActive)
        {
            if (go.activeInHierarchy == wasActive || !objects.Contains(go))
                return;
            bool nowActive = !wasActive;
            foreach (GameObject node in Tree(go))
                foreach (Component c in node.components.ToArray())
                {
                    if (!(c is MonoBehaviour mb) || mb.destroyed)
                        continue;
                    if (nowActive && node.activeInHierarchy)
                    {
                        if (!mb.awoken)
                            Activate(mb);
                        else if (mb.enabled && !mb.enableSent)
                        {
                            mb.enableSent = true;
                            Send(mb, "OnEnable");
                        }
                    }
                    else if (!nowActive)
                    {
                        mb.StopAllCoroutines();
                        if (mb.enableSent)
                        {
                            mb.enableSent = false;
                            Send(mb, "OnDisable");
                        }
                    }
                }
        }

        private static IEnumerable<GameObject> Tree(GameObject go)
        {
            yield return go;
            foreach (Transform child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf)
                    foreach (GameObject node in Tree(child.gameObject))
                        yield return node;
        }

        internal static void ScheduleDestroy(Object target, float delay)
        {
            pendingDestroys.Add((target, Time.time + delay));
        }

        private static void DestroyDue()
        {
            foreach (var pending in pendingDestroys.ToArray())
                if (pending.time <= Time.time)
                {
                    pendingDestroys.Remove(pending);
                    if (pending.target)
                        DestroyNow(pending.target);
                }
        }

        /// <summary>Destroys an object at once: OnDisable and OnDestroy to its scripts, then it compares equal to null.</summary>
        internal static void DestroyNow(Object target)
        {
            if (target is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToArray())
                    DestroyNow(child.gameObject);
                foreach (Component c in go.components.ToArray())
                    DestroyComponent(c);
                go.transform.parent?.children.Remove(go.transform);
                objects.Remove(go);
                go.destroyed = true;
            }
            else if (target is Component component)
            {
                if (component is Transform)
                    DestroyNow(component.gameObject);
                else
                {
                    DestroyComponent(component);
                    component.gameObject.components.Remove(component);
                }
            }
            else
                target.destroyed = true;
        }

        private static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                mb.StopAllCoroutines();
                if (mb.enableSent)
                {
                    mb.enableSent = false;
                    Send(mb, "OnDisable");
                }
                if (mb.awoken && !mb.destroySent)
                {
                    mb.destroySent = true;
                    Send(mb, "OnDestroy");
                }
            }
            c.destroyed = true;
        }
    }
}
