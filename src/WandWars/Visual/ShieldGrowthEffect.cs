/*
 * Shows and hides a shield visual by scaling its transform and switching its particle emission.
 * Show grows it from StartingScale to full size over the given time. Hide shrinks it to zero with
 * a BackIn ease, and Disable zeroes it at once. Each of the three first stops running coroutines,
 * so two scale tweens never run at the same time.
 */
namespace WandWars
{
    using Staple;
    using System;
    using UnityEngine;
    using Utils = Staple.Utils;

    public class ShieldGrowthEffect : MonoBehaviour
    {
        public ParticleSystem[] Particles;
        public SpriteRenderer SpriteRenderer;
        public float StartingScale = 0.2f;
        public float ScaleDownDuration = 0.3f;
        public AudioClip SuccessSound;
        private bool shown;

        public void PlaySuccessSound()
        {
            AudioSourcePool.Instance.PlayAtPoint(SuccessSound, transform.position);
        }

        public void Show(float duration)
        {
            StopAllCoroutines();
            shown = true;
            Array.ForEach(Particles, p => Utils.EnableEmission(p, true));
            transform.localScale = Vector3.one * StartingScale;
            StartCoroutine(Auto.ScaleTo(transform, Vector3.one, duration));
        }

        public void Hide()
        {
            // Does nothing unless the shield is shown, so repeated Hide calls start no new tween.
            if (!shown) return;
            StopAllCoroutines();
            Array.ForEach(Particles, p => Utils.EnableEmission(p, false));
            StartCoroutine(Auto.ScaleTo(transform, Vector3.zero, ScaleDownDuration, EaseType.BackIn));
            shown = false;
        }

        public void Disable()
        {
            StopAllCoroutines();
            transform.localScale = Vector3.zero;
            Array.ForEach(Particles, p => Utils.EnableEmission(p, false));
            shown = false;
        }

        /// <summary>
        /// Every activation starts hidden and not emitting.
        /// </summary>
        void OnEnable()
        {
            Disable();
        }
    }
}
