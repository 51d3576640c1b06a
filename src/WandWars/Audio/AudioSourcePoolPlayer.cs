/*
 * Component that stores one sound's playback settings and sends them to AudioSourcePool. It can
 * play on enable, after an optional delay counted on the clock ClockID. The Play overloads replace
 * either the position or the clip.
 */
using Staple;
using UnityEngine;
using UnityEngine.Audio;

namespace WandWars
{
    public class AudioSourcePoolPlayer : MonoBehaviour
    {
        public AudioClip Sound;

        public float Volume = 1F, Pitch = 1F;

        [Range(0F, 1F)]
        public float SpatialBlend = 1F;

        public bool RandomizePitch, PlayOnEnable;

        public float PlayDelay;
        public int ClockID;

        public AudioMixerGroup MixerGroup;

        private void OnEnable()
        {
            if (PlayOnEnable)
            {
                // A delay of 0 or less plays right away in OnEnable.
                if (PlayDelay > 0F)
                    this.ExecuteAfter(PlayDelay, ClockID, () =>
                    {
                        Play();
                    });
                else
                    Play();
            }
        }

        public void Play()
        {
            AudioSourcePool.Instance.PlayAtPoint(Sound, transform.position, Pitch, Volume, RandomizePitch, MixerGroup, SpatialBlend);
        }

        public void Play(Vector3 position)
        {
            AudioSourcePool.Instance.PlayAtPoint(Sound, position, Pitch, Volume, RandomizePitch, MixerGroup, SpatialBlend);
        }

        /// <summary>
        /// Uses the given clip in place of Sound, with this component's other settings.
        /// </summary>
        public void Play(AudioClip clip)
        {
            AudioSourcePool.Instance.PlayAtPoint(clip, transform.position, Pitch, Volume, RandomizePitch, MixerGroup, SpatialBlend);
        }
    }
}
