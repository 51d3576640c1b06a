/*
 * Breakable loot source: a subclass counts hits in currentHits, Blink tints Graphic more strongly
 * as that count nears HitsToDispense, and Dispense spawns a random number of weighted powerup
 * prefabs fanned evenly around the circle collider and pushed outward. Awake must run first,
 * because Dispense reads the cached collider and subclasses use the cached animator.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Staple;
using Staple.Effects;

namespace WandWars
{
    public class PowerupDispenser : MonoBehaviour 
    {
        public float DamageCooldown = 0.5f;

        public int DamageBlinkNumber = 2;

        public int HitsToDispense = 10;

        public int MinLoot = 1;

        public int MaxLoot = 4;

        public float MinDispenseForce = 20f;

        public float MaxDispenseForce = 50f;

        public Color DamageBlinkColor = Color.white;

        public float ItemColliderBuffer = 0.5f;
        
        public AnimationCurve DamageAlphaCurve;

        [Space]
        public SpriteRenderer Graphic;

        public SimpleAnimation DispenseEffect;

        public FollowingParticleSystem ItemEffect;

        [Space]
        public List<WeightedItem> AdditionalDispensables;

        /// <summary>
        /// Hit counter shared with subclasses; it feeds the blink alpha curve and is compared with
        /// HitsToDispense.
        /// </summary>
        protected int currentHits;
        
        protected SpriteAnimator animator;

        protected CircleCollider2D circleCollider2D;

        protected virtual void Awake()
        {
            animator = GetComponentInChildren<SpriteAnimator>();
            circleCollider2D = GetComponent<CircleCollider2D>();
        }

        protected virtual void Blink()
        {
            // The curve is sampled at the hit fraction, so 5 of 10 hits gives 0.5; the second
            // argument is 0.5 / DamageBlinkNumber * 0.5, which is 0.125 for the default of 2.
            RendererRoutines.BlinkColor(Graphic, 0.5f / DamageBlinkNumber * 0.5f, DamageBlinkColor.Clear(), DamageBlinkColor.Alpha(DamageAlphaCurve.Evaluate(currentHits / (float)HitsToDispense)), DamageCooldown);
        }

        public virtual List<PowerupItem> Dispense()
        {
            List<PowerupItem> spawnedItems = new List<PowerupItem>();

            // Integer Random.Range excludes its maximum, so the +1 makes MaxLoot reachable: the
            // defaults give 1 to 4 items.
            int lootCount = Random.Range(MinLoot, MaxLoot + 1);
            int randomOffset = Random.Range(0, 360);
            // Integer division spreads the items evenly from a random start angle, e.g. 3 items at
            // offset 40 go out at 40, 160 and 280 degrees.
            int degreeRange = 360 / lootCount;

			IEnumerable<WeightedItem> items = null;
			if (Level.Instance.EnableCustomSpawnList)
			{
				items = Level.Instance.CustomSpawnList.FilterItems();
			}
			else
			{
				items = Game.GlobalResources.SpawnList.Where(x => !x.Locked).FilterItems();
			}

			for (int i = 0; i < lootCount; ++i)
			{
				WeightedItem candidate = Staple.RandomUtility.PickWeighted(items.Union(AdditionalDispensables));

				Vector2 unitDirectionVec = Staple.MathUtils.DegToVector2(randomOffset + (degreeRange * i));
				// Distance is collider radius plus buffer, scaled by the x scale only: radius 1,
				// buffer 0.5 and scale 2 put the item 3 units out.
				Vector2 posOffset = unitDirectionVec * (circleCollider2D.radius + ItemColliderBuffer) + circleCollider2D.offset;

				PowerupItem item = Scene.InstantiateInScene<PowerupItem>(candidate.Prefab, transform.position + posOffset.ToVector3() * transform.localScale.x, Quaternion.identity);
				item.DisableOnStartGrowth = true;

				Rigidbody2D rb = item.GetOrAddComponent<Rigidbody2D>();

				if (rb != null)
				{
					Vector2 dispensePower = unitDirectionVec * Random.Range(MinDispenseForce, MaxDispenseForce);

					rb.AddForce(dispensePower, ForceMode2D.Impulse);

					if (ItemEffect != null)
					{
						var effect = Scene.InstantiateInScene<FollowingParticleSystem>(ItemEffect);
						effect.SetTarget(item.gameObject);
					}
				}

				spawnedItems.Add(item);
			}

			return spawnedItems;
		}
    }

	public class PowerupSpawnController : MonoBehaviour 
	{

	}
}
