/*
 * Gives the AudioSource a random pitch between Min and Max each time the object is enabled.
 */
using UnityEngine;

namespace WandWars
{
    public class PitchRandomization : MonoBehaviour
    {
        public float Min = 0.9f;

        public float Max = 1.1f;

        private void OnEnable()
        {
            GetComponent<AudioSource>().pitch = Random.Range(Min, Max);
        }
    }
}
