// Stand-in for Unity's ColorCorrectionCurves image effect: a plain component keeping its settings (nothing is drawn).
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class ColorCorrectionCurves : MonoBehaviour
    {
        public AnimationCurve redChannel;
        public AnimationCurve greenChannel;
        public AnimationCurve blueChannel;
        public float saturation = 1f;

        /// <summary>The effect would rebuild its colour ramps from the curves here; nothing is drawn in the stand-in.</summary>
        public void UpdateParameters()
        {
        }
    }
}
