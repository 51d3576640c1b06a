/*
 * The tweens return IEnumerators that do nothing until run as coroutines. MoveTo and
 * TransformToPoint build on Auto.Tween directly, while ScaleTo and ScaleFrom pass through to Auto.
 * This MoveTo moves the world position, whereas Auto.MoveTo moves the local one.
 */
using System;
using System.Collections;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Staple
{
    // Tween routines and child helpers on transforms (see Auto for how the tweens run).
    public static class TransformExtensions
    {
        public static IEnumerator MoveTo(this Transform transform, Vector3 to, float duration, EaseType easeType = EaseType.Linear)
        {
            // Uses scaled frame time; the other overload takes any delta source.
            return transform.MoveTo(to, duration, Ease.FromType(easeType), Auto.DeltaTime);
        }

        // Moves the world position.
        public static IEnumerator MoveTo(this Transform transform, Vector3 to, float duration, Func<float, float> ease, Func<float> deltaTime)
        {
            return Auto.Tween(duration, ease, deltaTime, () =>
            {
                // The start is read when the routine first runs, not when it is made, so a move
                // queued after another starts where that one ends.
                Vector3 from = transform.position;
                return t => transform.position = from + (to - from) * t;
            });
        }

        public static IEnumerator ScaleTo(this Transform transform, Vector3 to, float duration, EaseType easeType = EaseType.Linear)
        {
            return Auto.ScaleTo(transform, to, duration, easeType);
        }

        public static IEnumerator ScaleTo(this Transform transform, Vector3 to, float duration, Func<float, float> ease, Func<float> deltaTime)
        {
            return Auto.ScaleTo(transform, to, duration, ease, deltaTime);
        }

        public static IEnumerator ScaleFrom(this Transform transform, Vector3 from, float duration, EaseType easeType = EaseType.Linear)
        {
            return Auto.ScaleFrom(transform, from, duration, easeType);
        }

        // Shakes the local position by up to the amount on each axis, then puts it back.
        public static IEnumerator Shake(this Transform transform, Vector3 amount, float duration)
        {
            Vector3 start = transform.localPosition;
            for (float elapsed = 0f; elapsed < duration; elapsed += Time.deltaTime)
            {
                // Each axis gets its own offset in [-amount, amount]; an amount of (1, 0, 0)
                // shakes only along x.
                transform.localPosition = start + new Vector3(Random.Range(-amount.x, amount.x), Random.Range(-amount.y, amount.y), Random.Range(-amount.z, amount.z));
                yield return null;
            }
            // Puts back the position read when the shake began.
            transform.localPosition = start;
        }

        // Scales from one scale to another, in unscaled time if asked.
        public static IEnumerator TransformToPoint(this Transform transform, Vector3 to, float duration, EaseType easeType, Vector3 from, bool unscaledTime)
        {
            // Unscaled time keeps the tween moving while Time.timeScale is 0.
            Func<float> deltaTime = unscaledTime ? () => Time.unscaledDeltaTime : Auto.DeltaTime;
            // The start scale is the given from, not the current scale, so the first frame sets
            // the scale straight to from.
            return Auto.Tween(duration, Ease.FromType(easeType), deltaTime, () => t => transform.localScale = from + (to - from) * t);
        }

        public static void DestroyChildren(this Transform transform)
        {
            // Works over a snapshot taken before any Destroy call; the objects go at the end of
            // the frame, so childCount still counts them until then.
            foreach (Transform child in transform.GetAllChildren())
                UnityEngine.Object.Destroy(child.gameObject);
        }

        // The transform's children as they are now.
        public static Transform[] GetAllChildren(this Transform transform)
        {
            // The array is empty when there are no children.
            var children = new Transform[transform.childCount];
            for (int i = 0; i < children.Length; i++)
                children[i] = transform.GetChild(i);
            return children;
        }
    }
}
