using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Staple
{
    public static class SceneLoader
    {
        public static event Action BeforeSceneChanged;

        public static event Action SceneChanged;

        // The root of the scene loaded last.
        public static Scene CurrentScene { get; private set; }

        // Loads a scene by name, then finds the Scene root that it holds.
        internal static IEnumerator Load(string sceneName, bool async)
        {
            if (BeforeSceneChanged != null)
                BeforeSceneChanged();

            if (async)
            {
                yield return SceneManager.LoadSceneAsync(sceneName);
            }
            else
            {
                SceneManager.LoadScene(sceneName);
                yield return null;
            }

            CurrentScene = UnityEngine.Object.FindObjectOfType<Scene>();

            if (SceneChanged != null)
                SceneChanged();
        }
    }
}
