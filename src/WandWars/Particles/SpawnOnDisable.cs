/*
 * Spawns Prefab at this object's position whenever it is disabled, except while the application is
 * quitting.
 */
using Staple;
using UnityEngine;

namespace WandWars
{
    public class SpawnOnDisable : MonoBehaviour
    {
        public Transform Prefab;

        private bool quitting;

        public void OnApplicationQuit()
        {
            // Unity calls OnApplicationQuit before objects are disabled on shutdown, so this flag
            // stops a spawn into a closing scene.
            quitting = true;
        }

        private void OnDisable()
        {
            if (quitting)
            {
                return;
            }

            Scene.InstantiateInScene<Transform>(Prefab, transform.position, Quaternion.identity);
        }
    }
}
