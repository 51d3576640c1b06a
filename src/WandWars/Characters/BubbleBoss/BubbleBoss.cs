/*
 * Runs the boss's repeating powerup cycle: a coroutine started on enable waits, charges a spell
 * while tinting the outline through a gradient, then creates a weighted-random powerup and puts it
 * in the boss's inventory. Update eases the actual outline color toward targetColor, which the
 * coroutine sets, so the two share that field. The cycle pauses while Avatar differs from
 * OriginalAvatar and restarts an interrupted charge. It waits for the inventory to empty and any
 * ultimate to end before it begins again. While the original avatar is active, facing is limited
 * to left or right.
 */
using System.Collections;
using Staple;
using UnityEngine;

namespace WandWars
{
    public class BubbleBoss : PlayerController
    {
        /// <summary>
        /// One weighted entry in the powerup table; Weight exposes Chance as the value that
        /// RandomUtility.PickWeighted reads.
        /// </summary>
        [System.Serializable]
        public class SpawnableItem : RandomUtility.IWeighted
        {
            public PowerupItem Prefab;
            public Color Color;
            public float Chance = 0.5f;
            public float Weight { get { return Chance; } }
        }

        public Gradient GradientEffect;
        public Transform SpawnEffectPoint;

        public GameObject ChargeEffect;
        public GameObject GemFlashInEffect;
        public SpawnableItem[] Powerups;

        public float ColorChangeSpeed = 20f;

        public EntityInventoryDisplay InventoryDisplay;

        protected Color      targetColor     = Color.white;
        private   Color defaultColor;

        protected override void Awake()
        {
            base.Awake();
            // Captures the starting outline so the cycle can return to it between charges.
            defaultColor = OutlineColor;
            Inventory.Disabled = true;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            StartCoroutine(PowerupCycle());
        }

        protected override void Update()
        {
            base.Update();
            // Only RGB channels are eased, so alpha stays as set elsewhere; at speed 20 and 60
            // frames per second each channel moves about 0.33 per frame, so a full 0 to 1 change
            // takes roughly three frames.
            OutlineColor.r = Mathf.MoveTowards(OutlineColor.r, targetColor.r, ColorChangeSpeed * Time.deltaTime);
            OutlineColor.g = Mathf.MoveTowards(OutlineColor.g, targetColor.g, ColorChangeSpeed * Time.deltaTime);
            OutlineColor.b = Mathf.MoveTowards(OutlineColor.b, targetColor.b, ColorChangeSpeed * Time.deltaTime);
        }

        protected override void SetLookDirection(Vector2 dir)
        {
            // When another avatar is in place, normal free look applies.
            if (Avatar != OriginalAvatar)
            {
                base.SetLookDirection(dir);
                return;
            }
            
            // Purely vertical input is ignored, so the boss keeps its last horizontal facing.
            if (dir.x == 0f)
            {
                return;
            }

            // Snaps to a unit horizontal vector: (0.3, 0.9) becomes (1, 0).
            dir.y = 0f;
            dir.x = Mathf.Sign(dir.x);
            
            LookDirection = dir;
        }
        
        public override void OnHexed()
        {
            base.OnHexed();
            // inventoryDisplay is the base class's instance, while InventoryDisplay is only the
            // prefab handed out by GetInventoryDisplayPrefab.
            inventoryDisplay.gameObject.SetActive(false);
            Inventory.DropAllItems(true);
        }

        public override void OnUnhexed()
        {
            base.OnUnhexed();
            inventoryDisplay.gameObject.SetActive(true);
        }

        private IEnumerator PowerupCycle()
        {
            // Random.Range with ints returns 1 to 4, giving a start delay of 0.25, 0.5, 0.75 or 1
            // second.
            yield return new WaitForSeconds(Random.Range(1, 5) * 0.25f);
            while (true)
            {
                targetColor = defaultColor;

                yield return new WaitForSeconds(2f);

                // Never starts a charge while a different avatar is in place.
                while (OriginalAvatar != Avatar)
                {
                    yield return null;
                }

                bool spellInterrupted;
                // If the avatar changes mid-charge, the loop waits for it to return and then
                // restarts the charge from the beginning, replaying the effect and AbilityOne.
                do
                {
                    spellInterrupted = false;
                    
                    this.InstantiateAndParent(ChargeEffect, SpawnEffectPoint.localPosition);
                    Avatar.AbilityOne();
                    
                    var totalTime = 1.75f;
                    var t = 0f;
                    while (t <= totalTime)
                    {
                        t += Time.deltaTime;
                        // Over 1.75 seconds the outline target walks the gradient; at t = 0.875 it
                        // samples the gradient's midpoint.
                        targetColor = GradientEffect.Evaluate(t / totalTime);
                    
                        if (OriginalAvatar != Avatar)
                        {
                            spellInterrupted = true;
                            while (OriginalAvatar != Avatar)
                            {
                                yield return null;
                            }
                            break;
                        }
                        yield return null;
                    }
                } while (spellInterrupted);

                Avatar.AbilityOneRecovery();
                
                // Picked before the item is spawned; the outline target goes back to default as
                // the gem appears.
                var powerup = RandomUtility.PickWeighted(Powerups);
                targetColor = defaultColor;

                var item = Scene.InstantiateInScene<PowerupItem>(powerup.Prefab, transform.position, Quaternion.identity);
                Inventory.AddPowerupToInventory(item, false);
                this.InstantiateAndParent(GemFlashInEffect, SpawnEffectPoint.localPosition);
                // Blocks the next cycle until every item has left the inventory and no ultimate is
                // being cast.
                while (Inventory.ItemCount > 0 || CastingUltimate)
                {
                    yield return null;
                }
            }
        }

        protected override EntityInventoryDisplay GetInventoryDisplayPrefab()
        {
            return InventoryDisplay;
        }
    }
}
