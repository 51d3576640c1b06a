using System;
using System.Collections;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Staple
{
    // Tween routines, to run as coroutines: each goes from its start value to its end over a duration, eased, and
    // ends on the exact end value. The start values are read when the routine first runs. Times are scaled unless
    // a deltaTime source is given. Waves are read each frame from the clock.
    public static class Auto
    {
        internal static readonly Func<float> DeltaTime = () => Time.deltaTime;

        public static IEnumerator ScaleTo(Transform transform, Vector3 to, float duration, EaseType easeType = EaseType.Linear)
        {
            return ScaleTo(transform, to, duration, Ease.FromType(easeType), DeltaTime);
        }

        public static IEnumerator ScaleTo(Transform transform, Vector3 to, float duration, Func<float, float> ease, Func<float> deltaTime)
        {
            return Tween(duration, ease, deltaTime, () =>
            {
                Vector3 from = transform.localScale;
                return t => transform.localScale = from + (to - from) * t;
            });
        }

        public static IEnumerator ScaleFrom(Transform transform, Vector3 from, float duration, EaseType easeType = EaseType.Linear)
        {
            return Tween(duration, Ease.FromType(easeType), DeltaTime, () =>
            {
                Vector3 to = transform.localScale;
                return t => transform.localScale = from + (to - from) * t;
            });
        }

        public static IEnumerator ScaleBy(Transform transform, Vector3 by, float duration, EaseType easeType)
        {
            return Tween(duration, Ease.FromType(easeType), DeltaTime, () =>
            {
                Vector3 from = transform.localScale;
                return t => transform.localScale = from + by * t;
            });
        }

        public static IEnumerator MoveTo(Transform transform, Vector3 to, float duration, EaseType easeType = EaseType.Linear)
        {
            return MoveTo(transform, to, duration, Ease.FromType(easeType), DeltaTime);
        }

        // Moves the local position.
        public static IEnumerator MoveTo(Transform transform, Vector3 to, float duration, Func<float, float> ease, Func<float> deltaTime)
        {
            return Tween(duration, ease, deltaTime, () =>
            {
                Vector3 from = transform.localPosition;
                return t => transform.localPosition = from + (to - from) * t;
            });
        }

        public static IEnumerator RotateTo(Transform transform, Quaternion to, float duration)
        {
            return Tween(duration, Ease.Linear, DeltaTime, () =>
            {
                Quaternion from = transform.localRotation;
                return t => transform.localRotation = Quaternion.Lerp(from, to, t);
            });
        }

        // Shakes the local position by up to the amount, then puts it back.
        public static IEnumerator Shake(Transform transform, float amount, float duration)
        {
            Vector3 start = transform.localPosition;
            for (float elapsed = 0f; elapsed < duration; elapsed += Time.deltaTime)
            {
                transform.localPosition = start + (Vector3)(Random.insideUnitCircle * amount);
                yield return null;
            }
            transform.localPosition = start;
        }

        public static IEnumerator Float(float from, float to, float duration, Action<float> setter, EaseType easeType = EaseType.Linear)
        {
            return Tween(duration, Ease.FromType(easeType), DeltaTime, () => t => setter(from + (to - from) * t));
        }

        public static IEnumerator Vector2(UnityEngine.Vector2 from, UnityEngine.Vector2 to, float duration, Action<UnityEngine.Vector2> setter, EaseType easeType = EaseType.Linear)
        {
            return Vector2(from, to, duration, setter, Ease.FromType(easeType), DeltaTime);
        }

        public static IEnumerator Vector2(UnityEngine.Vector2 from, UnityEngine.Vector2 to, float duration, Action<UnityEngine.Vector2> setter, Func<float, float> ease, Func<float> deltaTime)
        {
            return Tween(duration, ease, deltaTime, () => t => setter(from + (to - from) * t));
        }

        public static IEnumerator ColorLerp(Color from, Color to, float duration, Action<Color> setter)
        {
            return Tween(duration, Ease.Linear, DeltaTime, () => t => setter(from + (to - from) * t));
        }

        // Goes from 'from' to 'to' and back once a period; the offset shifts it by a part of the period.
        public static float Wave(float period, float from, float to = 0f, float offsetPercent = 0f)
        {
            return from + (to - from) * WaveAt(Time.time, period, offsetPercent);
        }

        public static float WaveUnscaled(float period, float from, float to, float offsetPercent)
        {
            return from + (to - from) * WaveAt(Time.unscaledTime, period, offsetPercent);
        }

        public static Vector3 Wave(float period, Vector3 from, Vector3 to)
        {
            return from + (to - from) * WaveAt(Time.time, period, 0f);
        }

        public static Color Wave(float period, Color from, Color to)
        {
            return from + (to - from) * WaveAt(Time.time, period, 0f);
        }

        private static float WaveAt(float time, float period, float offsetPercent)
        {
            return 0.5f - 0.5f * Mathf.Cos((time / period + offsetPercent) * 2f * Mathf.PI);
        }

        // Runs a tween; begin is called when the routine first runs, reads the start value and gives the setter of
        // the eased part gone.
        internal static IEnumerator Tween(float duration, Func<float, float> ease, Func<float> deltaTime, Func<Action<float>> begin)
        {
            Action<float> apply = begin();
            for (float elapsed = 0f; elapsed < duration; elapsed += deltaTime())
            {
                apply(ease(elapsed / duration));
                yield return null;
            }
            apply(ease(1f));
        }
    }
}
