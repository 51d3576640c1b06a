/*
 * Shows the wave-number announcement for arcade trials. The object is hidden on Awake, activated
 * by AnnounceWave, and destroyed once its animator clip has nearly ended. ShakeScreen and
 * PlayAudio are separate effect methods.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace WandWars
{
    public class ArcadeScreen : MonoBehaviour
    {
        public Text WaveNumber;
        public AudioSource AnnounceAudio;

        public float ShakeAmount = 0.5f;
        public float SHakeDuration = 0.2f;

        private Animator animator;
        private Vector2 initialPosition;

        void Awake()
        {
            animator = GetComponent<Animator>();
            // Starts hidden. AnnounceWave turns it back on.
            gameObject.SetActive(false);
        }

        public Coroutine AnnounceWave(TrialBase wave)
        {
            gameObject.SetActive(true);
            return StartCoroutine(AnnounceWaveAsync(wave));
        }

        IEnumerator AnnounceWaveAsync(TrialBase wave)
        {
            // TrialIndex is zero-based, so index 0 shows wave 1.
            WaveNumber.text = (wave.TrialIndex+1).ToString();
            // Waits the playing clip's length minus one second, so a 3 s clip destroys the object
            // after 2 s. This reads layer 0 and needs a clip playing there. After the Destroy,
            // this object can't announce again.
            yield return new WaitForSeconds(animator.GetCurrentAnimatorClipInfo(0)[0].clip.length - 1f);
            Destroy(gameObject);
            yield break;
        }

        public void ShakeScreen()
        {
            CameraController.Camera.Shake(ShakeAmount, SHakeDuration, null, false);
        }

        public void PlayAudio()
        {
            if (AnnounceAudio != null)
            {
                AnnounceAudio.Play();
            }
        }
    }
}
