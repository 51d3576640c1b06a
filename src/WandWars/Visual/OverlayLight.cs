/*
 * Gives an object a light drawn as a sprite. Awake spawns Game.GlobalResources.LightPrefab as a
 * child, so the resources must already be loaded. Update copies Color, with Intensity as alpha and
 * Radius as scale, on every frame, so changes made while the game runs show at once.
 */
namespace WandWars
{
    using Staple;
    using UnityEngine;

    public class OverlayLight : MonoBehaviour
    {
        private SpriteRenderer lightSprite;
        [Range(0.1f, 30f)]
        public float Radius = 1;
        [Range(0f, 1f)]
        public float Intensity = 1;
        public Color Color = Color.white;

        void Awake()
        {
            lightSprite = this.InstantiateAndParent<SpriteRenderer>(Game.GlobalResources.LightPrefab);
        }

        void Update()
        {
            lightSprite.color = Color.Alpha(Intensity);
            lightSprite.transform.localScale = new Vector3(Radius, Radius);
        }

        void OnDrawGizmosSelected()
        {
            Gizmos.color = UnityEngine.Color.grey;
            Gizmos.DrawWireSphere(transform.position, Radius);
        }
    }
}
