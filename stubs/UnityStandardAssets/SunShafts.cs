// Stand-in for Unity's SunShafts image effect: a plain component keeping its settings (nothing is drawn).
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class SunShafts : MonoBehaviour
    {
        public Transform sunTransform;
        public Color sunColor;
        public float sunShaftIntensity;
    }
}
