// Plain stand-ins for Unity's scene loading: there are no scene files, so a load destroys every object that
// DontDestroyOnLoad did not keep and opens the scene at the end of the frame in which it was asked for: empty, or
// the objects that the builder given for its name with SetContent makes (a scene's content, built in code).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        internal bool isDone;

        internal override bool KeepWaiting { get { return !isDone; } }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        private static readonly Dictionary<string, Action> content = new Dictionary<string, Action>();
        private static string pending;
        private static AsyncOperation pendingOperation;

        /// <summary>Gives the builder that makes a scene's objects when the scene of that name loads (null: an empty scene).</summary>
        public static void SetContent(string sceneName, Action build)
        {
            content[sceneName] = build;
        }

        public static void LoadScene(string sceneName)
        {
            pending = sceneName;
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            pending = sceneName;
            return pendingOperation = new AsyncOperation();
        }

        /// <summary>Called by the frame runner at the end of each frame: carries out a load asked for during it.</summary>
        internal static void LoadPending()
        {
            if (pending == null)
                return;
            AsyncOperation operation = pendingOperation;
            content.TryGetValue(pending, out Action build);
            Reset();
            foreach (GameObject go in FrameRunner.SceneObjects().Where(g => g.transform.parent == null && !g.keptOnLoad))
                if (!go.destroyed)
                    FrameRunner.DestroyNow(go);
            Time.levelLoadTime = Time.time;
            build?.Invoke();
            if (operation != null)
                operation.isDone = true;
        }

        /// <summary>No load pending; on the frame runner's Reset (all) the scenes' builders are forgotten too.</summary>
        internal static void Reset(bool all = false)
        {
            if (all)
                content.Clear();
            pending = null;
            pendingOperation = null;
        }
    }
}
