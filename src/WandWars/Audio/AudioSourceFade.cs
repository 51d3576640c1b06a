/*
 * Fades a looping ambient AudioSource in when it is enabled and, on request, fades it out and
 * destroys it, outliving a scene unload while it fades. While enabled, each instance is listed in
 * AudioManager.AudioSourceFades; AudioManager calls FadeOut on those with FadeOnSceneTransition
 * set when a state transition begins.
 */
using System.Collections;
using UnityEngine;
using Staple;

namespace WandWars
{
    public class AudioSourceFade : MonoBehaviour
    {
        public float FadeInDuration = 1.5F;
        public float FadeOutDuration = 4F;
        public bool FadeOnSceneTransition = false;
        public bool RandomStartTime = true;

        private bool fadingOut = false;

        private void OnEnable()
        {
            AudioManager.AudioSourceFades.Add(this);

            var audioSource = GetComponent<AudioSource>();

            // Needs an AudioSource with a clip; the random offset keeps copies of the same clip
            // from playing in step.
            if (RandomStartTime)
                audioSource.time = audioSource.clip.length * Random.value;


            // Ramps from 0 up to the volume the source had at enable time; for example, a source
            // set to 0.8 reaches 0.8 after 1.5 s.
            StartCoroutine(Auto.Float(0F, audioSource.volume, FadeInDuration, val =>
            {
                audioSource.volume = val;
            }));

        }

        private void OnDisable()
        {
            AudioManager.AudioSourceFades.Remove(this);
        }

        public void FadeOut()
        {
            // A second call while already fading is ignored; the flag is never reset because the
            // object is destroyed at the end.
            if (fadingOut)
                return;

            // Cancels an unfinished fade-in so the two fades do not write the volume at once.
            StopAllCoroutines();
            StartCoroutine(FadeOutAsync());
        }

        IEnumerator FadeOutAsync()
        {
            fadingOut = true;
            // Moving to the root and marking it DontDestroyOnLoad lets the fade finish after the
            // scene it was in has been unloaded.
            transform.SetParent(null);
            DontDestroyOnLoad(gameObject);

            var audioSource = GetComponent<AudioSource>();

            yield return StartCoroutine(Auto.Float(audioSource.volume, 0F, FadeOutDuration, val =>
            {
                audioSource.volume = val;
            }));

            Destroy(gameObject);
        }
    }
}
