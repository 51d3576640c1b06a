/*
 * Moves in a straight line at Speed along Direction and damages IDamagable objects on the
 * DamageMask layers. It destroys itself when it kills something, when it is damaged, on level
 * reset, or after LifeTime seconds. It is registered with Level for resets only while enabled.
 */
using Staple;
using System;
using UnityEngine;

namespace WandWars
{
    public class DamagingProjectile : Spell, IDamagable, ILevelResetHandler
    {
        public bool DontDieOnDamage;
        public bool Indestructible;
        public LayerMask DamageMask;
        public SpriteRenderer DeathPrefab;
        public float BallSizeIncrement = 1f;
        public float Speed = 5f;
        public float LifeTime = 5f;
        public bool DontColor;
        public bool EnableScaleIn;

        private ParticleSystem ps;

        protected override void OnEnable()
        {
            base.OnEnable();
            Level.AddResetable(this);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            Level.RemoveResetable(this);
        }

        public override void Cast()
        {
            if (EnableScaleIn)
            {
                StartCoroutine(Auto.ScaleFrom(transform, Vector3.zero, 0.3f, EaseType.BackOut));
            }
            // Expiry counts as a natural death, which skips the death effect.
            this.ExecuteAfter(LifeTime, delegate
            {
                Die(true);
            });
            if (!DontColor)
            {
                GetComponentInChildren<SpriteRenderer>().color = Owner.Color;
            }
            ps = GetComponentInChildren<ParticleSystem>();
            if (ps != null)
            {
                ps.startColor = Owner.Color.Alpha(ps.startColor.a);
            }
            GetComponent<Rigidbody2D>().velocity = Speed * Direction;
        }

        private void OnTriggerEnter2D(Collider2D col)
        {
            if (DamageMask.Contains(col.gameObject.layer))
            {
                IDamagable damagable = col.GetComponent<IDamagable>();
                if (damagable != null)
                {
                    Spell spell = col.GetComponent<Spell>();
                    // Spells that share this owner's SpellTag are left alone.
                    if (spell != null && spell.Owner.SpellTag == Owner.SpellTag)
                    {
                        return;
                    }
                    // The projectile dies only if TakeDamage reports a kill and DontDieOnDamage is
                    // off; after a hit that doesn't kill, it keeps flying.
                    bool killed = damagable.TakeDamage(1, gameObject);
                    if (!DontDieOnDamage && killed)
                    {
                        Die();
                    }
                }
            }
        }

        private void Die(bool naturalDeath = false)
        {
            if (naturalDeath==false&&DeathPrefab != null)
            {
                SpriteRenderer spriteRenderer = DeathPrefab.Spawn(transform.position);
                spriteRenderer.color = SpellColor;
            }
            // The particle system is moved into the scene with emission off, so its trail fades
            // over one startLifetime instead of vanishing with the projectile.
            if (ps != null)
            {
                ps.transform.SetParent(Scene.CurrentScene);
                Utils.EnableEmission(ps, false);
                ps.DestroyAfter(ps.startLifetime);
            }
            Destroy(gameObject);
        }

        /// <summary>
        /// A level reset destroys the projectile and its particles at once, with no death effect.
        /// </summary>
        public void OnLevelReset()
        {
            if (ps != null)
            {
                Destroy(ps.gameObject);
            }
            Destroy(gameObject);
        }

        /// <summary>
        /// Any amount of damage destroys a destructible projectile, while an Indestructible one
        /// reports no kill.
        /// </summary>
        public bool TakeDamage(int amount, GameObject damageSource)
        {
            if (Indestructible)
            {
                return false;
            }
            Die();
            return true;
        }

        GameObject IDamagable.gameObject
        {
            get
            {
                return gameObject;
            }
        }
    }
}
