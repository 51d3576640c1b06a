/*
 * Passes the sprite's world-space width and height to its material once in Awake, but only if the
 * shader declares both _Width and _Height.
 */
using UnityEngine;

namespace WandWars
{
    public class SpriteSizeShaderSetter : MonoBehaviour
    {
        private SpriteRenderer _renderer;

        private void Awake()
        {
            _renderer = GetComponent<SpriteRenderer>();
            // Reading material gives this renderer its own copy, so other sprites keep their
            // values.
            var mat = _renderer.material;
            if (mat.HasProperty("_Width") && mat.HasProperty("_Height"))
            {
                mat.SetFloat("_Width", _renderer.bounds.size.x);
                mat.SetFloat("_Height", _renderer.bounds.size.y);
            }
        }
    }
}
