/*
 * Fires a beam from the caster along Direction. An optional warning animation plays first; then
 * the beam collider grows to full size over rayGrowthTime, stays for duration, shrinks away, and
 * the spell dies. While the beam is active the spell follows the owner's entity, switching if the
 * owner moves to another entity, and the caster is pushed back opposite the beam. Two rays
 * touching can complete an achievement.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Staple;
using UnityEngine;

namespace WandWars
{
    public class DeathRay : UltimateSpell
    {
        public Transform EffectPrefab;

        public AudioClip ShootSound;

        public SimpleAnimation WarningBeam;

        private Collider2D collider2D;

        private Vector3 originalScale;

        private AudioSource audioSource;

        private TransformFollower transformFollower;

        private float rayGrowthTime = 0.8f;
        public float KnockbackForce = 400f;

        private float duration = 0.2f;

        private void Awake()
        {
            this.collider2D = base.GetComponentInChildren<Collider2D>();
            this.collider2D.enabled = false;
            this.originalScale = this.collider2D.transform.localScale;
            this.audioSource = AudioManagerExtensions.SetupAudioSource(base.gameObject);
            this.transformFollower = MonoBehaviourExtensions.GetOrAddComponent<TransformFollower>(base.gameObject);
            // Growth plus active time gives the cast length: 0.8 + 0.2 = 1 s.
            base.CastDuration = this.rayGrowthTime + this.duration;
            if (this.WarningBeam != null)
            {
                base.CastWarningDuration = this.WarningBeam.Length;
            }
        }

        protected override IEnumerator SpellLifeCycle()
        {
            if (this.WarningBeam != null)
            {
                this.WarningBeam.SpriteRenderer.color = this.SpellColor;
                this.WarningBeam.Play();
            }
            if (this.Owner.Entity != null)
            {
                this.transformFollower.Target = this.Owner.Entity.transform;
                // Started by name so it can be stopped by name once the beam ends.
                base.StartCoroutine("OwnerTransferCheck");
            }
            base.transform.rotation = this.Direction.NormalizedDirection().ToZQuaternion();
            // The beam starts at zero height and grows back to its original scale when it fires.
            this.collider2D.transform.localScale = new Vector3(this.originalScale.x, 0f, 1f);
            this.collider2D.GetComponent<SpriteRenderer>().color = this.Owner.Color;
            // The two waits add up to the warning animation's length, so the beam fires as the
            // warning ends; without a warning it fires after 0.02 s.
            yield return new WaitForSeconds(0.02f);
            if (this.WarningBeam != null)
            {
                yield return new WaitForSeconds(this.WarningBeam.Length - 0.02f);
            }
            this.audioSource.PlayOneShot(this.ShootSound);
            CameraController.Camera.Shake(0.5f, this.rayGrowthTime);
            this.collider2D.enabled = true;
            // Knockback runs alongside the growth; the collider stays enabled for the growth time
            // plus duration.
            base.StartCoroutine(this.PushPlayer(-this.Direction.NormalizedDirection() * this.KnockbackForce, this.duration));
            yield return base.StartCoroutine(Auto.ScaleTo(this.collider2D.transform, this.originalScale, this.rayGrowthTime, EaseType.BackOut));
            yield return new WaitForSeconds(this.duration);
            this.collider2D.enabled = false;
            base.StopCoroutine("OwnerTransferCheck");
            this.transformFollower.Target = null;
            // The follower is released before the collapse, so the shrinking beam stays where it
            // ended.
            yield return base.StartCoroutine(Auto.ScaleTo(this.collider2D.transform, new Vector3(1f, 0f, 0f), 0.3f));
            UnityEngine.Object.Destroy(this.collider2D.gameObject);
            base.Die();
            yield break;
        }

        /// <summary>
        /// Adds the force on every physics step for duration seconds, stopping early if the owner
        /// or its entity is gone. At a 0.02 s fixed step and a 0.2 s duration that is 10 pushes.
        /// </summary>
        private IEnumerator PushPlayer(Vector2 force, float duration)
        {
            float t = 0f;
            WaitForFixedUpdate waitFixed = new WaitForFixedUpdate();
            while (t < duration && this.Owner != null && this.Owner.Entity != null)
            {
                t += Time.fixedDeltaTime;
                this.Owner.Entity.Rigidbody2D.AddForce(force);
                yield return waitFixed;
            }
            yield break;
        }

        /// <summary>
        /// Checks every frame and retargets the follower when the owner's entity changes to a new
        /// non-null entity; a null entity leaves the follower on its last target.
        /// </summary>
        private IEnumerator OwnerTransferCheck()
        {
            GameEntity previousEntity = this.Owner.Entity;
            while (this.Owner != null)
            {
                if (this.Owner.Entity != previousEntity && this.Owner.Entity != null)
                {
                    this.transformFollower.Target = this.Owner.Entity.transform;
                }
                previousEntity = this.Owner.Entity;
                yield return null;
            }
            yield break;
        }

        protected override void OnTriggerEnter2D(Collider2D col)
        {
            base.OnTriggerEnter2D(col);
            if (col.attachedRigidbody != null)
            {
                DeathRay deathRay = col.attachedRigidbody.GetComponent<DeathRay>();
                if (deathRay != null)
                {
                    // The achievement needs at least one of the two rays to belong to a human
                    // player.
                    if ((deathRay.Owner.Player != null && !deathRay.Owner.Player.IsBot) || (this.Owner.Player != null && !this.Owner.Player.IsBot))
                    {
                        AchievementManager.Instance.CompleteAchievement(AchievementID.GHOSTBUSTERS, false);
                    }
                }
            }
        }
    }
}
