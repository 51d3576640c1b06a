/*
 * Lets level platforms be parked off-screen and then flown back to their placed positions. Each
 * platform adds itself to a shared static list while enabled and records its placed position and
 * an off-screen position when enabled. The static methods act on every registered platform, and
 * FlyAllPlatformsIn flies them in one after another.
 */
namespace WandWars
{
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using Staple;

    public class Platform : MonoBehaviour
    {
        public ParticleSystem EarthParticles;

        public float FlightDuration = 0.7f;

        int earthParticlesToEmit = 30;

        /// <summary>
        /// Shared by all instances; it holds only enabled platforms.
        /// </summary>
        static List<Platform> platforms = new List<Platform>();

        Vector3 targetPos;
        Vector3 offScreenPos;

        // Methods:

        void OnEnable()
        {
            platforms.Add(this);

            // The target is wherever the platform sits when enabled, so it must be enabled at its
            // final position, before PlaceOffScreen is called.
            targetPos = transform.position;

            float x = Camera.main.ScreenToWorldPoint(new Vector3(0.5f, 0.5f)).x;

            // Shifts along x by the world x of screen pixel (0.5, 0.5), scaled by the sign of the
            // platform's x. Example: at x = 4 with that world x at -12, the result is 4 - 1 *
            // (-12) = 16. Mathf.Sign(0) is 1, so a platform at x = 0 moves the same way as one on
            // the right.
            offScreenPos = new Vector3(transform.position.x - Mathf.Sign(transform.position.x) * x, transform.position.y, transform.position.z);
        }

        void OnDisable()
        {
            platforms.Remove(this);
        }

        public IEnumerator FlyIn()
        {
            // Waits for the move to finish before emitting particles and shaking the camera.
            yield return StartCoroutine(transform.MoveTo(targetPos, FlightDuration, EaseType.QuadIn));

            if (EarthParticles != null)
            {
                EarthParticles.Emit(earthParticlesToEmit);
            }

            CameraController.Camera.Shake(0.6f, 0.1f);
        }

        public void PlaceOffScreen()
        {
            transform.position = offScreenPos;
        }

        public static IEnumerator FlyAllPlatformsIn()
        {
            foreach (Platform platform in platforms)
            {
                // Each platform's flight is awaited, so they land in list order rather than all at
                // once.
                yield return platform.StartCoroutine(platform.FlyIn());
            }
        }

        public static void PlaceAllOffScreen()
        {
            foreach (Platform platform in platforms)
            {
                platform.PlaceOffScreen();
            }
        }
    }
}
