using UnityEngine;

namespace Staple.UI
{
    /// <summary>A progress bar drawn in tiles: it shows Value, its fill from 0 to 1 (nothing is drawn here).</summary>
    public class UIBarTiled : MonoBehaviour
    {
        /// <summary>
        /// Nothing here clamps it to the 0 to 1 range.
        /// </summary>
        public float Value;
    }
}
