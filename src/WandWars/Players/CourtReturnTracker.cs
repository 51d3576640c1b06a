/*
 * Warns a player who has left the play area and kills them by lightning unless they return in
 * time. Start subscribes to the player's events: leaving starts the indicator, a follow coroutine
 * and a flash coroutine; returning cancels them; death unsubscribes and removes the tracker.
 * Cancel stops every coroutine, which is what prevents the kill.
 */
using System.Collections;
using Staple;
using UnityEngine;

namespace WandWars
{
    public class CourtReturnTracker : MonoBehaviour
    {
        public ParticleSystem Indicator;
        public Renderer       Renderer;

        /// <summary>
        /// Must be assigned before Start, or no events are subscribed and the tracker stays idle.
        /// </summary>
        public PlayerController PlayerController { get; set; }

        private float distanceFromPlayer = 0.5f;
        private float warnTime           = 1.3f;
        private float flashDuration      = 0.085f;

        private string colorProperty = "_Color";

        private Collider2D lastGround;
        private Vector3    initialScale;

        private void Awake()
        {
            initialScale = transform.localScale;
        }

        private void Start()
        {
            Utils.EnableEmission(Indicator, false);
            if (this.PlayerController != null)
            {
                this.PlayerController.LeftPlayArea += PlayerController_LeftPlayArea;
                this.PlayerController.ReturnToPlayArea += Cancel;
                this.PlayerController.Died += PlayerController_PlayerDied;
            }
        }

        private void PlayerController_LeftPlayArea(Collider2D ground)
        {
            Utils.EnableEmission(Indicator, true);
            // Without a ground collider the indicator shows but no countdown or flashing starts.
            if (ground != null)
            {
                StartCoroutine(Warn(ground.transform));
                StartCoroutine(FlashTracker());
            }
        }

        private void PlayerController_PlayerDied(GameEntity entity, GameObject killSource)
        {
            this.PlayerController.LeftPlayArea -= PlayerController_LeftPlayArea;
            this.PlayerController.ReturnToPlayArea -= Cancel;
            this.PlayerController.Died -= PlayerController_PlayerDied;
            Cancel();
            // Removal is delayed by the indicator particle system's current playback time.
            this.ExecuteAfter(Indicator.time, () => Destroy(gameObject));
        }

        private IEnumerator Warn(Transform ground)
        {
            // Resets scale first so a repeated warning starts its pop-in from the same base size.
            transform.localScale = initialScale;
            // Placed 0.5 units from the player toward the ground it left.
            transform.position = this.PlayerController.transform.position + this.PlayerController.transform.GetDirection2D(ground).ToVector3() * distanceFromPlayer;
            StartCoroutine(Auto.ScaleFrom(transform, new Vector3(.4f, .4f, .4f), .3f, EaseType.BackOut));

            var current = 0f;
            var velocity = Vector3.zero;
            while (current < warnTime)
            {
                current += Time.deltaTime;
                var dir = this.PlayerController.transform.GetDirection2D(ground);
                var pos = this.PlayerController.transform.position + dir.ToVector3() * distanceFromPlayer;
                // Smooths toward the player and keeps the marker inside the main camera's view.
                transform.position = Vector3.SmoothDamp(transform.position, pos, ref velocity, 0.15f).ClampToViewPort2D(Camera.main);
                transform.rotation = dir.ToZQuaternion();
                yield return null;
            }

            // Reached only if the warning runs the full 1.3 seconds; a return or death calls
            // Cancel, which stops this coroutine first.
            this.PlayerController.KillByLightning();
        }

        private IEnumerator FlashTracker()
        {
            var startTint = Color.white;
            var endTint = this.PlayerController.DefaultColor;

            var currentColor = startTint;

            var current = 0f;
            while (true)
            {
                // Swaps the two tints every 0.085 seconds: after the frame that reaches 0.09, the
                // fade restarts from 0 toward the color it just came from.
                if (current >= flashDuration)
                {
                    current = 0f;

                    var oldStart = startTint;

                    startTint = endTint;
                    endTint = oldStart;
                }

                current += Time.deltaTime;

                currentColor = Color.Lerp(startTint, endTint, current / flashDuration);
                Renderer.material.SetColor(colorProperty, currentColor);

                yield return null;
            }
        }

        private void Cancel()
        {
            Utils.EnableEmission(Indicator, false);
            StopAllCoroutines();
        }
    }
}
