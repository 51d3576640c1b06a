/*
 * Switches an item bubble's animation to match its health. It listens to `DamageTaken` while
 * enabled and also checks once at `Start`. Each check plays the configured animation for every
 * entry whose health equals the bubble's current health.
 */
using UnityEngine;

namespace WandWars
{
    public class AsteroidItemVisuals : MonoBehaviour
    {
        [System.Serializable]
        public class HealthToAnimation
        {
            public int Health;
            public string AnimationName;
        }

        public ItemBubble ItemBubble;
        /// <summary>
        /// Each `Health` value must equal a health the bubble actually reaches. Only exact matches
        /// trigger a play, and when nothing matches the current animation continues.
        /// </summary>
        public HealthToAnimation[] HealthBasedAnimations = new HealthToAnimation[0];

        private void OnEnable()
        {
            this.ItemBubble.DamageTaken += this.OnDamageTaken;
        }

        void Start()
        {
            Evaluate();
        }

        private void OnDisable()
        {
            this.ItemBubble.DamageTaken -= this.OnDamageTaken;
        }

        private void OnDamageTaken(ItemBubble itemBubble)
        {
            Evaluate();
        }

        private void Evaluate()
        {
            for (int i = 0; i < HealthBasedAnimations.Length; i++)
            {
                var healthToAnimation = HealthBasedAnimations[i];

                if (healthToAnimation.Health == ItemBubble.Health)
                {
                    ItemBubble.Animator.Play(healthToAnimation.AnimationName);
                }
            }
        }
    }
}
