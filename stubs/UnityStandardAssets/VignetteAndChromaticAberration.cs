// Stand-in for Unity's VignetteAndChromaticAberration image effect: a plain component keeping its settings (nothing is drawn).
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class VignetteAndChromaticAberration : MonoBehaviour
    {
        public float intensity;
        public float chromaticAberration;
    }
}
