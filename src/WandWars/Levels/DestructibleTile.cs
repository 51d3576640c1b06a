/*
 * A tile that can be damaged and broken. Health is rolled on Start and on each level reset from
 * the level's health curve at a random point, scaled to MaxHealth. TakeDamage lowers health, emits
 * hit particles, blinks the sprite in the damage source's spell colour, and refreshes the sprite,
 * sorting, shadow and collider. The hit that breaks the tile plays destruction effects, queues a
 * pathfinding update and, after a short delay, deals small random damage to nearby destructible
 * tiles, which can cascade. Broken tiles report as passable.
 */
using UnityEngine;
using System.Collections;
using Staple;
using Staple.Effects;

namespace WandWars {
    public class DestructibleTile : Tile, IDamagable, ILevelResetHandler {
        public int Health {
            get {
                return health;
            }
        }

        public const int MaxHealth = 12;
        public const int MaxNeighbourDeathDamage = 1;
        public const float NeighbourDeathCriticalHitChance = .2f;

        public SpriteRenderer TileSpriteRenderer;
        public SpriteRenderer ShadowSpriteRenderer;
        public Sprite[] Sprites;

        //sounds
        public AudioClip[] TileDestructionSounds;

        private int health;
        private Coroutine blink;
        private Collider2D collider2D;
        private TopDown2DSorter sorter;
        private Color initialSpriteColor;

        public void OnLevelReset() {
            TileSpriteRenderer.color = initialSpriteColor;
            if (Level.Instance != null) {
                // For example, a curve value of 0.5 gives round(0.5 × 12) = 6 health. With no
                // level instance, the tile starts at full health.
                health = Mathf.RoundToInt(Level.Instance.DestructibleTileHealthCurve.Evaluate(Random.value) * MaxHealth);
            } else {
                this.health = DestructibleTile.MaxHealth;
            }
            UpdateState();
        }

        private void Awake() {
            this.collider2D = GetComponent<Collider2D>();
            this.sorter = GetComponentInChildren<TopDown2DSorter>();
            this.initialSpriteColor = TileSpriteRenderer.color;
        }

        private void Start() {
            OnLevelReset();
        }

        protected override void OnEnable() {
            base.OnEnable();
            Level.AddResetable(this);
        }

        protected override void OnDisable() {
            base.OnDisable();
            Level.RemoveResetable(this);
        }

        public bool TakeDamage(int amount, GameObject damageSource) {
            // Returns false for tiles that are already broken and for amounts below 1, with no
            // effects.
            if(health <= 0 || amount < 1) {
                return false;
            }
            //if the ball hits, the tile always dies
            if (damageSource != null && damageSource.CompareTag("Ball")) {
                amount = DestructibleTile.MaxHealth;
            }

            var initialHealth = health;
            health -= amount;

            var emission = UnityEngine.Random.Range(1, 3);
            SingletonBehaviour<EffectsPool>.Instance.DestructibleTileHitParticles.EmitAt(Center + new Vector3(0f, 1f) * 0.5f, amount * emission);
            
            // Only the hit that takes health from positive to zero or below triggers destruction,
            // so it happens once per life.
            if (initialHealth > 0 && health <= 0) {
                var debrisEmission = UnityEngine.Random.Range(10, 30);
                SingletonBehaviour<EffectsPool>.Instance.DestructibleTileDebrisParticles.EmitAt(Center, debrisEmission);
                OnTileDestroyed(damageSource);
            }

            if (blink != null) {
                StopCoroutine(blink);
            }

            var color = Color.white;
            if (damageSource != null) {
                var spell = damageSource.GetComponent<ISpell>();
                if (spell != null) {
                    // Averaging the spell colour with white gives a lighter flash.
                    color = (spell.SpellColor + Color.white) / 2f;
                }
            }

            blink = TileSpriteRenderer.BlinkColor(0.07f, color.Clear(), color.Alpha(0.9f), 0.28f);

            UpdateState();

            return true;
        }

        GameObject IDamagable.gameObject {
            get {
                return gameObject;
            }
        }

        private void UpdateState() {
            if (health > 0) {
                // Maps lost health to a sprite index. With 6 of 12 health and 5 sprites, (1 − 0.5)
                // × 4 = 2. Full health gives index 0, and even 1 health gives 3, so the last
                // sprite appears only once the tile is broken.
                var spriteIndex = (int)((1f - (float)health / MaxHealth) * (Sprites.Length - 1));
                TileSpriteRenderer.sprite = Sprites[spriteIndex];

                //restore sprite layering
                TileSpriteRenderer.sortingLayerName = "Default";
                if (ShadowSpriteRenderer != null)
                    ShadowSpriteRenderer.enabled = true;
                sorter.enabled = true;
                collider2D.enabled = true;
            } else {
                TileSpriteRenderer.sprite = Sprites[Sprites.Length - 1];

                //set tile on the floor
                TileSpriteRenderer.sortingLayerName = "PlatformObjects";
                // Moved onto the floor layer so the broken tile draws as ground, with its sorter
                // and collider off so it no longer blocks.
                TileSpriteRenderer.sortingOrder = 110;
                if (ShadowSpriteRenderer != null)
                    ShadowSpriteRenderer.enabled = false;

                sorter.enabled = false;
                collider2D.enabled = false;
            }
        }

        protected virtual void OnTileDestroyed(GameObject damageSource) {
            SingletonBehaviour<Pathfinding>.Instance.QueueTileUpdate(this);
            SingletonBehaviour<AudioSourcePool>.Instance.PlayAtPoint(TileDestructionSounds.PickRandom(), Center, 1f, 0.5f, true);
            StartCoroutine(DamageNeighbourTilesAsync(damageSource));
        }

        private IEnumerator DamageNeighbourTilesAsync(GameObject damageSource) {
            // Colliders on the barrier layer are gathered before the delay, within radius 1 of the
            // tile position offset by (1,1,1).
            var hits = Physics2D.OverlapCircleAll(transform.position + Vector3.one, 1f, 1 << UnitySettings.Layers.Barrier);
            //wait one bounce of the explosion
            yield return new WaitForSeconds(.07f);
            foreach (var hit in hits) {
                // Skips the tile itself and any collider whose object was destroyed during the
                // wait.
                if (hit.gameObject == null || hit.gameObject == gameObject)
                    continue;
                
                var tile = hit.GetComponent<DestructibleTile>();
                if (tile != null) {
                    // The base roll is 0 or 1, and a 20% chance raises it to 2. A roll of 0 is
                    // ignored by TakeDamage.
                    var damage = Random.Range(0, DestructibleTile.MaxNeighbourDeathDamage + 1);
                    
                    if(Random.value < NeighbourDeathCriticalHitChance) {
                        damage = 2;
                    }
                    
                    // The source is this tile, so the Ball rule never applies to neighbour damage.
                    tile.TakeDamage(damage, gameObject);
                }
            }
        }

        public override bool IsPassable() {
            return Health <= 0;
        }

        public override void Style(TileStyle tileStyle, int tileIndex) {
            // The array length follows the first sprite set, while the sprites come from a random
            // set. Every set must hold at least that many sprites.
            Sprites = new Sprite[tileStyle.SpriteSets[0].Sprites.Length];
            var spriteSheet = tileStyle.SpriteSets.PickRandom().Sprites;
            for (int i = 0; i < Sprites.Length; i++) {
                Sprites[i] = spriteSheet[i];
            }
            UpdateState();
        }
    }
}
