// Plain stand-ins for Unity's scene loading: there are no scene files, so a load destroys every object that
// DontDestroyOnLoad did not keep and opens an empty scene, at the end of the frame in which it was asked for.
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
        private static bool pending;
        private static AsyncOperation pendingOperation;

        public static void LoadScene(string sceneName)
        {
            pending = true;
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            pending = true;
            return pendingOperation = new AsyncOperation();
        }

        /// <summary>Called by the frame runner at the end of each frame: carries out a load asked for during it.</summary>
        internal static void LoadPending()
        {
            if (!pending)
                return;
            AsyncOperation operation = pendingOperation;
            Reset();
            foreach (GameObject go in FrameRunner.SceneObjects().Where(g => g.transform.parent == null && !g.keptOnLoad))
                if (!go.destroyed)
                    FrameRunner.DestroyNow(go);
            Time.levelLoadTime = Time.time;
            if (operation != null)
                operation.isDone = true;
        }

        internal static void Reset()
        {
            pending = false;
            pendingOperation = null;
        }
    }
}
