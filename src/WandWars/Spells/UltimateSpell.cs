/*
 * Base for ultimate spells. Cast runs the subclass's SpellLifeCycle coroutine, and trigger
 * contacts, whether entering or staying, go to OnEnter. OnEnter damages players and barriers by 1
 * and knocks back those not on the owner's tag. It makes non-floating balls float and spawns an
 * explosion, and it damages other damagable spells unless they share the owner's tag. Helpers let
 * subclasses stop muzzle particles, make the owner ignore given colliders, and destroy the object
 * after deathDelay.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Staple;

namespace WandWars
{
    public abstract class UltimateSpell : Spell
    {
        public ParticleSystem[] MuzzleParticles;

        protected float defaultCameraShake = 0.7f;

        protected float damageKnockbackMagnitude = 80;

        protected float deathDelay = 1;

        protected bool triggerIgnoresBalls;

        public override void Cast()
        { 
            StartCoroutine(SpellLifeCycle());
        }

        protected abstract IEnumerator SpellLifeCycle();

        protected virtual void OnTriggerEnter2D(Collider2D col)
        { 
            OnEnter(col);
        }

        /// <summary>
        /// Staying contacts also call OnEnter, so damage is applied on every physics step while the
        /// colliders overlap.
        /// </summary>
        protected virtual void OnTriggerStay2D(Collider2D col)
        {
            OnEnter(col);
        }

        void OnEnter(Collider2D col)
        {
            if (col.gameObject.layer == UnitySettings.Layers.Player || col.gameObject.layer == UnitySettings.Layers.Barrier)
            {
                var damagable = col.GetComponent<IDamagable>();

                if (damagable != null)
                {
                    // Damage happens before the tag check, so an entity on the owner's tag is
                    // still damaged; only its knockback is skipped.
                    damagable.TakeDamage(1, gameObject); 
                    if (col.attachedRigidbody != null)
                    {
                        var entity = damagable.gameObject.GetComponent<GameEntity>();

                        if (entity != null && Owner != null && entity.SpellOwner.SpellTag == Owner.SpellTag)
                            return;

                        // The impulse points from this spell toward the collider, scaled by
                        // damageKnockbackMagnitude (80 by default).
                        var direction = transform.GetDirection2D(col.transform) * damageKnockbackMagnitude;
                        col.attachedRigidbody.AddForce(direction, ForceMode2D.Impulse);
                    }
                }
            }

            if (col.gameObject.layer == UnitySettings.Layers.Spells)
            {
                var ball = col.GetComponent<Ball>();

                if (ball != null)
                {
                    // Unstoppaball2 balls are left untouched.
                    if (ball.Unstoppaball2)
                        return;

                    // Skipping balls that already float keeps a staying overlap from growing and
                    // exploding them on every step.
                    if (ball.State != Ball.BallState.Floating)
                    {
                        ball.IncreaseSize(0.6f);
                        ball.SetState(Ball.BallState.Floating);
                        var explosion = Scene.InstantiateInScene(ball.ExplosionPrefab, ball.transform.position, Quaternion.identity);
                        // The second argument is true when this spell has no owner.
                        explosion.Setup(ball.SpellOutline.color, Owner == null);
                    }
                }
                else
                {
                    var damagable = col.GetComponent<IDamagable>();

                    if (damagable != null)
                    {
                        var spell = col.GetComponent<ISpell>();

                        // Spells are spared only when both sides have an owner with the same tag;
                        // otherwise they take 1 damage.
                        if (spell != null && spell.Owner != null && Owner != null && spell.Owner.SpellTag == Owner.SpellTag)
                            return;
                        
                        damagable.TakeDamage(1, gameObject);
                    }
                }
            }
        }

        protected virtual void OnCollisionEnter2D(Collision2D col)
        {
            if (col.gameObject.layer == UnitySettings.Layers.Spells)
            {
                var ball = col.gameObject.GetComponent<Ball>();

                if (ball != null)
                {
                    // A ball that hits this spell by collision takes this spell's owner.
                    ball.Owner = Owner;
                }
            }
        }

        protected void DisableMuzzle()
        {
            foreach (var particles in MuzzleParticles)
            {
                particles.EnableEmission(false);
            }
        }

        protected void IgnoreOwnerColliders(bool value, List<BoxCollider2D> colls)
        {
            IgnoreOwnerColliders(value, colls.ToArray());
        }

        protected void IgnoreOwnerColliders(bool value, params Collider2D[] colls)
        {
            // Nothing happens when there is no owner or the owner has no entity colliders; null
            // entries are skipped.
            if (Owner != null && Owner.EntityColliders.Count > 0)
            {
                for (int i = 0; i < colls.Length; i++)
                {
                    if (colls[i] != null)
                        Owner.AddIgnoreCollider(colls[i]);
                }
            }
        }

        protected virtual void Die()
        {
            // Destruction waits deathDelay, 1 second by default.
            this.ExecuteAfter(deathDelay, () =>
            {
                Destroy(gameObject);
            });
        }
    }
}
