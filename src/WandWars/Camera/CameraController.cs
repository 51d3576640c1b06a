/*
 * Gives global static access to the scene camera, its CameraFollow, an overlay camera and the
 * vignette, all set in this component's Awake. If more than one instance wakes, the last one
 * overwrites the statics.
 */
using Staple.Cam;
using UnityEngine;

namespace WandWars
{
    public class CameraController : MonoBehaviour
    {
        static CustomVignette vignette;

        public static UnityEngine.Camera CurrentCamera { get; private set; }
        public static CameraFollow Camera { get; private set; }

        [SerializeField]
        public UnityEngine.Camera _overlayCamera;
        public static UnityEngine.Camera OverlayCamera { get; private set; }

        void Awake()
        {
            CurrentCamera = GetComponent<UnityEngine.Camera>();
            Camera = GetComponent<CameraFollow>();

            vignette = GetComponent<CustomVignette>();
            OverlayCamera = _overlayCamera;
        }

        public static void ForcePosition(Vector3 target)
        {
            // Keeps the camera's own z so that only its x and y move.
            Camera.transform.position = new Vector3(target.x, target.y, Camera.transform.position.z);
        }

        /// <summary>
        /// Aberration is added while intensity is subtracted, so positive arguments raise
        /// aberration and lower the vignette intensity; the changes add up across calls.
        /// </summary>
        public static void AddToAberrationAndIntensity(float aberration, float intensity)
        {
            vignette.chromaticAberration += aberration;
            vignette.intensity -= intensity;
        }


        public static UnityStandardAssets.ImageEffects.Bloom GetBloom()
        {
            // Returns null when no controller has woken yet, instead of throwing.
            if (Camera == null)
                return null;

            return Camera.GetComponent<UnityStandardAssets.ImageEffects.Bloom>();
        }
    }
}
