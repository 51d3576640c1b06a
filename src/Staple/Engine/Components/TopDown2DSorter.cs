using UnityEngine;

namespace Staple
{
    /// <summary>Draws lower objects in front of higher ones: each frame it sets the renderer's sorting order from the
    /// object's height plus OffsetY, ten orders a unit.</summary>
    public class TopDown2DSorter : MonoBehaviour
    {
        public float OffsetY;

        private Renderer sortedRenderer;

        private void Awake()
        {
            sortedRenderer = GetComponent<Renderer>();
        }

        private void LateUpdate()
        {
            sortedRenderer.sortingOrder = (int)(-(transform.position.y + OffsetY) * 10);
        }
    }
}
