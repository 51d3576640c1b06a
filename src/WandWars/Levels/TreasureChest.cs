/*
 * A collectible bubble that skips the base class's collision handling and goes away only when Open
 * starts the inherited Death coroutine.
 */
using UnityEngine;

namespace WandWars
{
    public class TreasureChest : ItemBubble
    {
        protected override void Awake()
        {
            base.Awake();
        }

        public void Open()
        {
            StartCoroutine(Death());
        }
        
        /// <summary>
        /// The override is empty, so any contact behaviour of the base ItemBubble is skipped for
        /// chests.
        /// </summary>
        protected override void OnCollisionEnter2D(Collision2D coll) 
        {
            // NOOP
        }
    }
}
