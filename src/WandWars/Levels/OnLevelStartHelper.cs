/*
 * Exposes the level-start notification as a UnityEvent set up in the inspector, and registers with
 * the level only while enabled, so a disabled object gets no start call.
 */
using Staple;
using UnityEngine;
using UnityEngine.Events;

namespace WandWars
{
    public class OnLevelStartHelper : MonoBehaviour, ILevelStartHandler
    {
        public UnityEvent LevelStarted;

        private void OnEnable()
        {
            Level.AddStartHandler(this);
        }

        private void OnDisable()
        {
            Level.RemoveStartHandler(this);
        }

        public void OnLevelStart()
        {
            LevelStarted.Invoke();
        }
    }
}
