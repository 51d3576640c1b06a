/*
 * Stops this object's AudioSource whenever the level resets, and registers with the level only
 * while the component is enabled.
 */
using Staple;
using UnityEngine;

namespace WandWars
{
    public class AudioLevelResetter : MonoBehaviour, ILevelResetHandler
    {
        private void OnEnable()
        {
            Level.AddResetable(this);
        }

        private void OnDisable()
        {
            Level.RemoveResetable(this);
        }

        public void OnLevelReset()
        {
            GetComponent<AudioSource>().Stop();
        }
    }
}
