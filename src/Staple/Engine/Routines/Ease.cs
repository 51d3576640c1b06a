/*
 * Easing curves are shared delegates that map a tween's progress from 0 to 1 onto the part of the
 * way gone, and each gives 0 at 0 and 1 at 1. FromType turns an EaseType into one of them for the
 * Auto tweens, and ScaleTo passes a curve straight to Auto.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Staple
{
    // Easing functions: each maps the part of a tween done (0 to 1) to the part of the way gone.
    public static class Ease
    {
        /// <summary>
        /// Sets how far BackIn dips below 0 and how far BackOut rises above 1 before settling.
        /// </summary>
        private const float BackOvershoot = 1.70158f;

        public static readonly Func<float, float> Linear = t => t;

        public static readonly Func<float, float> QuadIn = t => t * t;

        /// <summary>
        /// At t = 0.5 this gives 0.75, ahead of Linear.
        /// </summary>
        public static readonly Func<float, float> QuadOut = t => t * (2f - t);

        public static readonly Func<float, float> CubeIn = t => t * t * t;

        /// <summary>
        /// At t = 0.5: (-0.5)^3 + 1 = 0.875.
        /// </summary>
        public static readonly Func<float, float> CubeOut = t => (t - 1f) * (t - 1f) * (t - 1f) + 1f;

        public static readonly Func<float, float> SineOut = t => Mathf.Sin(t * Mathf.PI * 0.5f);

        public static readonly Func<float, float> BackIn = t => t * t * ((BackOvershoot + 1f) * t - BackOvershoot);

        public static readonly Func<float, float> BackOut = t => (t - 1f) * (t - 1f) * ((BackOvershoot + 1f) * (t - 1f) + BackOvershoot) + 1f;

        /// <summary>
        /// Runs BackIn over the first half and BackOut over the second, each squeezed into half the
        /// range; both halves give 0.5 at t = 0.5.
        /// </summary>
        public static readonly Func<float, float> BackInOut = t => t < 0.5f ? BackIn(t * 2f) * 0.5f : BackOut(t * 2f - 1f) * 0.5f + 0.5f;

        /// <summary>
        /// The ends are clamped so a tween lands on exactly 0 and 1; between them a sine that
        /// decays by powers of two overshoots and settles.
        /// </summary>
        public static readonly Func<float, float> ElasticOut = t =>
            t <= 0f || t >= 1f ? Mathf.Clamp01(t) : Mathf.Pow(2f, -10f * t) * Mathf.Sin((t * 10f - 0.75f) * (2f * Mathf.PI / 3f)) + 1f;

        public static Func<float, float> FromType(EaseType type)
        {
            // CubeIn has no EaseType, so only direct use reaches it; Linear and any unlisted value
            // fall to the default.
            switch (type)
            {
                case EaseType.QuadIn: return QuadIn;
                case EaseType.QuadOut: return QuadOut;
                case EaseType.CubeOut: return CubeOut;
                case EaseType.SineOut: return SineOut;
                case EaseType.BackIn: return BackIn;
                case EaseType.BackOut: return BackOut;
                case EaseType.BackInOut: return BackInOut;
                case EaseType.ElasticOut: return ElasticOut;
                default: return Linear;
            }
        }

        /// <summary>
        /// Runs on scaled frame time through Auto.DeltaTime.
        /// </summary>
        public static IEnumerator ScaleTo(Transform transform, Vector3 to, float duration, Func<float, float> ease)
        {
            return Auto.ScaleTo(transform, to, duration, ease, Auto.DeltaTime);
        }
    }
}
