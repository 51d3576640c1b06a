using UnityEngine;

namespace Staple
{
    /// <summary>A scrolling sprite background.</summary>
    public class SpriteScroller : MonoBehaviour
    {
        /// <summary>Tints every sprite of the background.</summary>
        public void SetColor(Color color)
        {
            foreach (SpriteRenderer spriteRenderer in GetComponentsInChildren<SpriteRenderer>())
            {
                spriteRenderer.color = color;
            }
        }
    }
}
