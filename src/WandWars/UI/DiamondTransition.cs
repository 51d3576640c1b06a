/*
 * A screen transition registered in Transitions while it exists and hidden until used. In shows
 * the object, zeroes mask and graphic, plays the sound and scales the graphic up to TargetScale.
 * Out waits, sets the graphic to full size, scales the mask from zero to TargetScale, then
 * deactivates the object.
 */
using System.Collections;
using Staple;
using UnityEngine;

namespace WandWars
{
    public class DiamondTransition : MonoBehaviour, ITransition
    {
        public AudioClip TransitionSound;
        public Transform Graphic;
        public Transform Mask;
        public float TargetScale = 4;
        public float ScaleDuration = 0.4f;
        public float Wait = 0.5f;

        private AudioSource audioSource;
        private float direction;

        public TransitionType TransitionType => TransitionType.Diamond;
        /// <summary>
        /// Explicit implementation exposes this component's gameObject through ITransition.
        /// </summary>
        GameObject ITransition.gameObject => gameObject;

        private void Awake()
        {
            audioSource = GetComponent<AudioSource>();
            Transitions.Add(this);
            gameObject.SetActive(false);
        }

        public IEnumerator In()
        {
            gameObject.SetActive(true);

            Mask.transform.localScale = Vector3.zero;
            Graphic.transform.localScale = Vector3.zero;
            audioSource.PlayOneShot(TransitionSound);

            yield return StartCoroutine(Auto.ScaleTo(
                Graphic.transform,
                new Vector3(TargetScale, TargetScale, 1),
                ScaleDuration
            ));
        }

        public IEnumerator Out()
        {
            gameObject.SetActive(true);

            yield return new WaitForSeconds(Wait);
            // The graphic is forced to full size in case Out runs without a finished In.
            Graphic.transform.localScale = new Vector3(TargetScale, TargetScale, 1);
            Mask.transform.localScale = Vector3.zero;

            yield return StartCoroutine(Auto.ScaleTo(
                Mask.transform,
                new Vector3(TargetScale, TargetScale, 1),
                ScaleDuration
            ));

            gameObject.SetActive(false);
        }

        private void OnDestroy()
        {
            // Pairs with Add in Awake, so a destroyed transition leaves the list.
            Transitions.Remove(this);
        }
    }
}
