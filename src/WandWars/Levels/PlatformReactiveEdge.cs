/*
 * Makes one fence segment flash when a ball touches it and, while hostile, kill damageable objects
 * and grow balls. Each reaction adds a fixed amount of visible time, and one LifeTime coroutine
 * counts it down, fading the graphic in at the start and out when time runs out. Edges whose
 * graphics are disabled ignore all contacts.
 */
namespace WandWars
{
    using System;
    using System.Collections;
    using UnityEngine;
    using Staple;
    using Staple.Effects;

    public enum FenceState
    {
        Normal,
        Hostile,
    }

    public class PlatformReactiveEdge : MonoBehaviour
    {
        public SpriteRenderer FenceGraphic;

        public LayerMask ReactToLayers;
        public LayerMask KillableLayers;

        public GameObject HostileGraphic;

        FenceState fenceState;
        /// <summary>
        /// Seconds of visibility left; a positive value means a LifeTime coroutine is already
        /// counting down.
        /// </summary>
        float      lifeTime;
        /// <summary>
        /// Seconds added per reaction.
        /// </summary>
        float      fenceTime = 0.3f;
        float      fenceFadeTime = 0.15f;

        float      crystalsLifeTime;
        AudioSource audio;

        Routine fadeIn;
        Routine fadeOut;

        bool graphicsDisabled;

        public void SetState(FenceState state)
        {
            fenceState = state;

            if (fenceState == FenceState.Hostile)
            {
                HostileGraphic.SetActive(true);
            }
            else
            {
                HostileGraphic.SetActive(false);
            }
        }

        public void DisableGraphics()
        {
            graphicsDisabled = true;
            FenceGraphic.color = Color.clear;
        }

        void Awake()
        {
            audio = gameObject.AddComponent<AudioSource>();
            audio.minDistance = UnitySettings.Audio.AudioSourceMinDistance;

            SetState(FenceState.Normal);
        }

        void OnEnable()
        {
            // A coroutine stopped by disabling would leave lifeTime positive and block new ones,
            // so it is reset here together with the alpha.
            lifeTime = 0;
            FenceGraphic.AlphaTo(0, 0);
        }

        // Events:
        void OnCollisionEnter2D(Collision2D coll)
        {
            ReactToObject(coll.gameObject);
        }

        void OnTriggerEnter2D(Collider2D col)
        {
            ReactToObject(col.gameObject);
        }

        public void ReactToObject(GameObject go)
        {
            // Invisible edges never flash, grow balls or kill.
            if (graphicsDisabled)
                return;

            // Only objects tagged Ball on ReactToLayers flash the fence; hostile fences also grow
            // them by 0.2.
            if (ReactToLayers.Contains(go.layer) && go.CompareTag("Ball"))
            {
                ActivateFence();

                if (fenceState == FenceState.Hostile)
                {
                    Ball ball = go.GetComponent<Ball>();
                    ball.IncreaseSize(0.2f);
                }
            }

            // Separate from the ball check, so an object matching both layer masks gets both
            // reactions.
            if (fenceState == FenceState.Hostile && KillableLayers.Contains(go.layer))
            {
                IDamagable damagable = go.GetComponent<IDamagable>();
                if (damagable != null)
                {
                    damagable.TakeDamage(1000, gameObject);
                    ActivateFence();
                }
            }
        }

        void ActivateFence()
        {
            // Example: a hit sets 0.3 and starts the countdown; a second hit 0.1 s later raises
            // 0.2 to 0.5, so the fence stays up for about 0.6 s in all.
            if (lifeTime <= 0)
            {
                lifeTime += fenceTime;
                StartCoroutine(LifeTime());
            }
            else
            {
                lifeTime += fenceTime;
            }
        }

        IEnumerator LifeTime()
        {
            // Cancels a fade-out still running from an earlier flash so it does not fight the
            // fade-in.
            if (fadeOut != null)
            {
                fadeOut.Stop();
            }

            fadeIn = new Routine(this, FenceGraphic.AlphaToRoutine(1, fenceFadeTime),  true);

            while (lifeTime >= 0)
            {
                lifeTime -= Time.deltaTime;
                yield return null;
            }

            // Reset from slightly negative to exactly zero so the next reaction starts a new
            // coroutine.
            lifeTime = 0;
            fadeIn.Stop();
            fadeOut = new Routine(this, FenceGraphic.AlphaToRoutine(0, fenceFadeTime), true);
        }
    }
}
