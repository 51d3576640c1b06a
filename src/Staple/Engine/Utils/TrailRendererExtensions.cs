using System.Collections;
using UnityEngine;

namespace Staple
{
    public static class TrailRendererExtensions
    {
        /// <summary>Clears the trail: no time to keep points this frame, its time back on the next.</summary>
        public static void Reset(this TrailRenderer trail, MonoBehaviour instance)
        {
            instance.StartCoroutine(ResetTrail(trail));
        }

        private static IEnumerator ResetTrail(TrailRenderer trail)
        {
            float time = trail.time;
            trail.time = -1f;
            yield return null;
            trail.time = time;
        }
    }
}
