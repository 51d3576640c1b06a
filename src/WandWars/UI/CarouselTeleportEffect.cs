/*
 * Plays the effect for picking a character. Each Play restarts a coroutine that triggers the
 * scaler and sweeps the particle emitter from the left edge of the object's rect to the right edge
 * over ParticleSwipeDuration, emitting only during the sweep.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Staple;

namespace WandWars
{
    /// <summary>
    /// This component represents the visual effect from the transition of picking a character in the lobby screen.
    /// </summary>
    public class CarouselTeleportEffect : MonoBehaviour
    {
        public ParticleSystem Particles;
        public TransformScaler Scaler;

        public float ParticleSwipeDuration = 0.1f;

        private TransformScaler scaler;
        private Vector3 particleStart;
        private Vector3 particleEnd;

        private void Awake()
        {
            // Emission stays off until Play.
            Utils.EnableEmission(Particles, false);

            // The sweep ends are read once here at y 0, so later changes to the rect's size aren't
            // picked up.
            particleStart = new Vector3((transform as RectTransform).rect.xMin, 0);
            particleEnd = new Vector3((transform as RectTransform).rect.xMax, 0);
        }

        public void Play()
        {
            // Stopping first means a repeated Play restarts the sweep from the left edge rather
            // than running two sweeps together.
            StopAllCoroutines();
            StartCoroutine(PlayAsync());
        }

        IEnumerator PlayAsync()
        {
            Scaler.Scale();

            Particles.transform.localPosition = particleStart;
            Utils.EnableEmission(Particles, true);
            yield return StartCoroutine(Auto.MoveTo(Particles.transform, particleEnd, ParticleSwipeDuration));
            Utils.EnableEmission(Particles, false);
        }
    }
}
