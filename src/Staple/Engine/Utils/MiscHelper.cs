using System;
using System.Collections;
using UnityEngine;

namespace Staple
{
    public static class MiscHelper
    {
        /// <summary>Hands a value going linearly from one to the other over the duration (real time) to the setter, a frame at a time.</summary>
        public static IEnumerator DoAlphaFader(float from, float to, float duration, Action<float> setter)
        {
            for (float elapsed = 0f; elapsed < duration; elapsed += Time.unscaledDeltaTime)
            {
                setter(Mathf.Lerp(from, to, elapsed / duration));
                yield return null;
            }
            setter(to);
        }

        public static IEnumerator DoSizeFader(Vector2 from, Vector2 to, float duration, Action<Vector2> setter)
        {
            return DoAlphaFader(0f, 1f, duration, t => setter(from + (to - from) * t));
        }
    }
}
