/*
 * Destroys an asteroid item bubble that drifts out of play. Each frame the asteroid's world
 * rectangle is tested against the play area. Time spent outside builds up in game time and resets
 * whenever it overlaps again. Once the limit is reached, a single 100-damage hit is dealt to the
 * bubble, and the flag stops any further checks.
 */
using Staple;
using UnityEngine;

namespace WandWars
{
    public class AsteroidItemController : MonoBehaviour
    {
        public ItemBubble ItemBubble;

        public Rect AsteroidRectangle;

        public float TimeToSelfDestructOutsideOfBounds = 6f;

        private float _timer;
        private bool _selfDestructing;

        private void Update()
        {
            if (_selfDestructing)
                return;

            bool doesAsteroidOverlapPlayArea = SingletonBehaviour<PlayArea>.Instance.OverlapsPlayArea(GetWorldRectangle());

            if (doesAsteroidOverlapPlayArea)
            {
                _timer = 0f;
            }
            else
            {
                // Uses the game's own delta time rather than Unity's, so the countdown follows
                // whatever timing `GameTime` applies.
                _timer += SingletonBehaviour<GameTime>.Instance.DeltaTime();

                if (_timer >= TimeToSelfDestructOutsideOfBounds)
                {
                    _selfDestructing = true;
                    ItemBubble.TakeDamage(100, gameObject);
                }
            }
        }

        /// <summary>
        /// Treats `AsteroidRectangle.position` as the centre's offset from the transform, keeping
        /// its size. For example, a rect at (1, 0) with size 2×2 on an object at (5, 5) is centred
        /// at (6, 5).
        /// </summary>
        private Rect GetWorldRectangle()
        {
            var rect = new Rect(this.AsteroidRectangle);
            rect.center = this.transform.position + (Vector3)rect.position;
            return rect;
        }
    }
}
