/*
 * Setup picks the sprite for the player number, tints it and starts Bounce. Bounce lifts the
 * indicator above its start position and then destroys its GameObject.
 */
using System.Collections;
using UnityEngine;

namespace WandWars
{
    // The player's number over a freshly spawned character, in its colour: it bounces a few times and goes.
    public class PlayerNumberIndicator : MonoBehaviour
    {
        public SpriteRenderer Renderer;
        public Sprite[] NumberSprites;
        public float BounceHeight = 0.25f;
        public float BounceDuration = 0.4f;

        public void Setup(Color color, PlayerNumber playerNumber, int numberOfBounces)
        {
            // Indexed by the enum value, so One uses element 0; the array needs an entry for each
            // number shown.
            Renderer.sprite = NumberSprites[(int)playerNumber];
            Renderer.color = color;
            StartCoroutine(Bounce(numberOfBounces));
        }

        private IEnumerator Bounce(int numberOfBounces)
        {
            Vector3 start = transform.localPosition;
            // For example, 3 bounces of 0.4 s last 1.2 s.
            float duration = BounceDuration * numberOfBounces;
            // Uses scaled time, so the bounce follows the game's time scale.
            for (float t = 0f; t < duration; t += Time.deltaTime)
            {
                // |sin(πt/d)| is 0 at each multiple of d and peaks halfway; at t = 0.2 with d =
                // 0.4 the height is the full 0.25.
                float height = Mathf.Abs(Mathf.Sin(Mathf.PI * t / BounceDuration)) * BounceHeight;
                transform.localPosition = start + new Vector3(0f, height, 0f);
                yield return null;
            }
            Destroy(gameObject);
        }
    }
}
