/*
 * An ultimate spell whose SpellLifeCycle launches a growing fireball along Direction. It plays a
 * sound, shakes the camera and knocks the owner's entity back. The fireball then destroys itself
 * after LifeTime, or earlier when hit for at least 10 damage.
 */
using UnityEngine;
using System.Collections;
using Staple;

namespace WandWars
{
    public class Fireball : UltimateSpell, IDamagable
    {
        public Transform EffectPrefab;
        public float Speed = 40;
        public float KnockbackForce = 80;
        public float GrowthDuration = 0.7f;
        public float LifeTime = 3;
        public SpriteRenderer Graphic;
       
        public AudioClip FireBallSound;
        public GameObject DeathEffect;

        Rigidbody2D rigidbody2D;
        Collider2D collider2D;
        AudioSource audioSource;

        void Awake()
        {
            rigidbody2D = GetComponent<Rigidbody2D>();
            collider2D = GetComponent<Collider2D>();
            audioSource = gameObject.SetupAudioSource();
            audioSource.volume = 0.6f;   
            
        }

        protected override void OnEnable()
        {
            // The collider stays off from enabling until launch. The fireball cannot hit anything
            // while it sits at zero scale during the 0.02 s setup delay.
            collider2D.enabled = false;
        }

        protected override IEnumerator SpellLifeCycle()
        {
            var direction = Direction.NormalizedDirection();
            // The fireball starts at zero scale and grows to full size over GrowthDuration once
            // launched.
            transform.localScale = Vector3.zero;
            transform.rotation = direction.ToZQuaternion();
            Graphic.color = Owner.Color;

            yield return new WaitForSeconds(0.02f);
            audioSource.PlayOneShot(FireBallSound);
            CameraController.Camera.Shake(0.5f, 0.3f);
            collider2D.enabled = true;
            // The direction is normalised, so the fireball travels at exactly Speed units per
            // second (40 by default).
            rigidbody2D.velocity = Speed * direction;
            StartCoroutine(Auto.ScaleTo(transform, Vector3.one, GrowthDuration, EaseType.QuadOut));
            if (Owner.Entity != null)
            {
                // The recoil impulse points opposite the flight direction.
                Owner.Entity.Rigidbody2D.AddForce(-direction * KnockbackForce, ForceMode2D.Impulse);
            }
            yield return new WaitForSeconds(LifeTime);
            Destroy(gameObject);
        }

        public bool TakeDamage(int amount, GameObject damageSource)
        {
            // Damage under 10 is refused and returns false. Only a hit of 10 or more produces
            // DeathEffect and destroys the fireball.
            if (amount < 10)
            {
                return false;
            }
            
            Staple.Scene.InstantiateInScene(DeathEffect, transform.position);
            Destroy(gameObject);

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
