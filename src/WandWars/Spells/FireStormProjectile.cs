/*
 * A projectile whose speed follows SpeedCurve for its first CurvedSpeedDuration seconds. It
 * damages IDamagable objects on DamageMask layers and turns balls it touches into floating, grown
 * balls with an explosion. It is registered with Level while enabled, so a level reset destroys
 * it. Otherwise it is destroyed by a hit of at least 10 damage or after MaxLifeTime.
 */
using UnityEngine;
using Staple;
using System;

namespace WandWars
{
    public class FireStormProjectile : Spell, IDamagable, ILevelResetHandler
    {
        public float Speed = 10;
        public float CurvedSpeedDuration = 2;
        public float MaxLifeTime = 9;

        public AnimationCurve SpeedCurve;

        public LayerMask DamageMask;
        public Transform Graphic;
        public GameObject DeathEffect;

        float t = 0;
        Rigidbody2D rigidbody2D;

        void Awake()
        {
            rigidbody2D = GetComponent<Rigidbody2D>();
        }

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
            t = 0;
            StartCoroutine(Auto.ScaleFrom(transform, Vector3.zero, 0.2f, EaseType.CubeOut));
            Graphic.GetComponent<SpriteRenderer>().color = SpellColor;
            // Die is scheduled by its method name as a string. Renaming Die would stop the
            // lifetime timeout without any compile error.
            Invoke("Die", MaxLifeTime); 
        }

        void FixedUpdate()
        {
            // After CurvedSpeedDuration seconds this block stops running. From then on the
            // rigidbody keeps whatever velocity it had last.
            if (t < CurvedSpeedDuration)
            {
                t += Time.fixedDeltaTime;
                // The curve is sampled on normalised time. With the defaults, at t = 1 the curve
                // is read at 0.5, and velocity = Direction × SpeedCurve(0.5) × 10.
                rigidbody2D.velocity = Direction * SpeedCurve.Evaluate(t / CurvedSpeedDuration) * Speed;

                transform.rotation = rigidbody2D.velocity.ToZQuaternion();
            }

        }


        void OnTriggerEnter2D(Collider2D col)
        {
            OnEnter(col);
        }

        void OnTriggerStay2D(Collider2D col)
        {
            // The stay callback calls OnEnter on every physics step of an overlap. A damagable
            // target therefore takes 1 damage repeatedly for as long as it stays inside.
            OnEnter(col);
        }

        void OnEnter(Collider2D col)
        {
            if (DamageMask.Contains(col.gameObject.layer))
            {
                var damagable = col.GetComponent<IDamagable>();
                if (damagable != null)
                {
                    var spell = col.GetComponent<ISpell>();
                    // The same-SpellTag exemption for spells applies only when both owners are
                    // set. An ownerless projectile damages spells of any tag.
                    if (spell != null && spell.Owner != null && Owner != null)
                    {
                        if (spell.Owner.SpellTag == Owner.SpellTag)
                        {
                            return;
                        }
                    }

                    damagable.TakeDamage(1, gameObject);
                }
                else
                {
                    var ball = col.GetComponent<Ball>();
                    // Setting the ball to Floating right after means later overlaps with the same
                    // ball fail this check. Each ball is grown and exploded only once while it
                    // stays Floating.
                    if (ball != null && !ball.Unstoppaball2 && ball.State != Ball.BallState.Floating)
                    {
                        ball.IncreaseSize(0.6f);
                        ball.SetState(Ball.BallState.Floating);
                        var explosion = Staple.Scene.InstantiateInScene<Explosion>(ball.ExplosionPrefab, ball.transform.position, Quaternion.identity);
                        // The second argument is true exactly when this projectile has no Owner.
                        explosion.Setup(ball.SpellOutline.color, Owner == null);
                    }
                }
            }
        }

        void Die()
        {
            Destroy(gameObject);
        }

        public void OnLevelReset()
        {
            Die();
        }

        public bool TakeDamage(int amount, GameObject damageSource)
        {
            // Hits below 10 damage are ignored and return false. Another FireStorm projectile,
            // which deals 1, cannot destroy this one.
            if (amount < 10)
            {
                return false;
            }
            Staple.Scene.InstantiateInScene(DeathEffect, transform.position);
            Die();

            return true;
        }

        GameObject IDamagable.gameObject
        {
            get
            {
                return this.gameObject;
            }
        }
    }

}
