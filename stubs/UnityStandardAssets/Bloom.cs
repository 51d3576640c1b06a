// Stand-in for Unity's Bloom image effect: a plain component keeping its settings (renderer effect: nothing is drawn).
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class Bloom : MonoBehaviour
    {
        public float bloomThreshold;
    }
}
