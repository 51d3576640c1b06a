using UnityEngine;

namespace Staple
{
    // The root component of a loaded scene: the objects made while it runs are put under it.
    public class Scene : MonoBehaviour
    {
        public Camera Camera;

        // The transform of the current scene's root, or null when no scene root is loaded.
        public static Transform CurrentScene
        {
            get { return SceneLoader.CurrentScene != null ? SceneLoader.CurrentScene.transform : null; }
        }

        public static T InstantiateInScene<T>(T original) where T : Object
        {
            return Instantiate(original, CurrentScene);
        }

        public static T InstantiateInScene<T>(T original, Vector3 position) where T : Object
        {
            return Instantiate(original, position, Quaternion.identity, CurrentScene);
        }

        public static T InstantiateInScene<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return Instantiate(original, position, rotation, CurrentScene);
        }
    }
}
