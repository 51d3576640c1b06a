/*
 * Base for an entity's visual body: it finds the animator, audio and physics collider, holds the
 * sprite renderers to recolor, and gives each ability, pickup, damage and death event a default
 * sound and effect.
 */
using Staple;
using UnityEngine;

namespace WandWars
{
    public class EntityAvatar : MonoBehaviour
    {
        public Transform Feet;
        public Transform Body;
        public Transform ShootPosition;
        public Vector2   HitBoxOffset;
        public float     HitBoxRadius = 0.5f;

        public GameObject DeathEffect;

        /// <summary>
        /// Serialized defaults behind the virtual Speed and DashSpeed properties, which subclasses
        /// can override.
        /// </summary>
        [SerializeField] private float _speed     = 195f;
        [SerializeField] private float _dashSpeed = 60f;

        protected SpriteAnimator animator;

        protected GameEntity gameEntity;

        public SpriteRenderer[] Sprites { get; protected set; }

        public SpriteAnimator Animator => animator;

        public Collider2D Collider { get; protected set; }

        public virtual float Speed => _speed;

        public virtual float DashSpeed => _dashSpeed;

        public EntityAudio Audio { get; protected set; }

        protected virtual void Awake()
        {
            animator = this.GetComponentInChildren<SpriteAnimator>();
            Audio = GetComponent<EntityAudio>();
            // Uses the first non-trigger collider on the player-collider layer; later matches are
            // ignored, and Collider stays null if none matches.
            foreach (var c in GetComponentsInChildren<Collider2D>())
            {
                if (!c.isTrigger && c.gameObject.layer == UnitySettings.Layers.PlayerCollider)
                {
                    Collider = c;
                    break;
                }
            }
            EnsureSprites();
        }

        protected virtual void OnEnable()
        {
            // Starts every sprite fully transparent; the color must be raised by other code before
            // the avatar is visible.
            foreach (var s in Sprites)
            {
                s.color = s.color.Alpha(0f);
            }
        }

        public virtual void SetEntity(GameEntity entity)
        {
            this.gameEntity = entity;
            // Rebuilds Sprites in case Body changed since Awake.
            this.EnsureSprites();
        }

        /// <summary>
        /// Replaces the whole color, alpha included, and skips renderers that are missing or
        /// destroyed.
        /// </summary>
        public virtual void UpdateColors(Color color)
        {
            foreach (var s in Sprites)
            {
                if (s != null)
                {
                    s.color = color;
                }
            }
        }

        public virtual void AbilityOne()
        {
            this.Audio.AbilityOne();
        }

        public virtual void AbilityOneRecovery()
        {
            this.Audio.AbilityOneRecovery();
        }

        public virtual void AbilityTwo()
        {
            this.Audio.AbilityTwo();
        }

        /// <summary>
        /// Ability two recovery and both ability three hooks do nothing by default.
        /// </summary>
        public virtual void AbilityTwoRecovery()
        {

        }

        public virtual void AbilityThree()
        {

        }

        public virtual void AbilityThreeRecovery()
        {

        }

        public virtual void ItemPickup(PowerupLogic powerup)
        {
            this.Audio.ItemPickup(powerup);
        }

        public virtual void Die(GameEntity entity, GameObject killSource)
        {
            this.Audio.Death(entity, killSource);
            if (DeathEffect != null)
            {
                // The effect is spawned at the dying entity's collider center, not at the avatar's
                // transform.
                Scene.InstantiateInScene(DeathEffect, entity.ColliderCenter, Quaternion.identity);
            }
        }

        public virtual void OnDamaged()
        {
            Audio.OnDamaged();
        }

        protected virtual void EnsureSprites()
        {
            // Only Body's own SpriteRenderer is included; subclasses can override this to add more
            // renderers.
            if (Body != null)
            {
                Sprites = new[]
                {
                    Body.GetComponent<SpriteRenderer>()
                };
            }
        }

        private void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.red;
            // Draws the hit circle, offset and radius, in the editor when the avatar is selected.
            Gizmos.DrawWireSphere(transform.position + HitBoxOffset.ToVector3(), HitBoxRadius);
        }
    }
}
