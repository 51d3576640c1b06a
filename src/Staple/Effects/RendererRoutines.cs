/*
 * Extension coroutines that animate sprite colour, material colour, alpha and a _Displacement
 * shader value frame by frame. Each IEnumerator does the work, and each Routine-returning method
 * passes the target object and that enumerator to a new Routine. The blink routines share one
 * scheme: current measures time within a half-cycle, start and end swap every blinkTime, and total
 * counts toward duration. When a blink ends it restores the initial start value.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;

namespace Staple.Effects
{
    public static class RendererRoutines
    {
        /// <summary>
        /// Ramps _Displacement from 0 up to amount and back to 0, then ends; t moves by deltaTime ×
        /// speed, so speed 10 takes about 0.1 s each way.
        /// </summary>
        public static IEnumerator Displace(this SpriteRenderer[] spriteRenderers, float amount, float speed = 10f)
        {
            float t = 0f;
            float currentLerp = 0f;
            float direction = 1f;
            bool goingBack = false;

            while (true)
            {
                currentLerp = Mathf.Lerp(0f, amount, t);
                t += Time.deltaTime * speed * direction;

                // The reset is checked only on the way back, so the starting t of 0 does not end
                // the loop at once.
                if (t <= 0 && goingBack)
                {
                    foreach (var sr in spriteRenderers)
                    {
                        // Renderer.material gives each renderer its own material instance, so the
                        // value is set per renderer.
                        sr.material.SetFloat("_Displacement", 0f);
                    }
                    break;
                }

                foreach (var sr in spriteRenderers)
                {
                    sr.material.SetFloat("_Displacement", currentLerp);
                }

                if (t >= 1f)
                {
                    goingBack = true;
                    direction = -1f;
                }

                yield return null;
            }
        }

        /// <summary>
        /// Returns a Routine built from the sprite and its lerp enumerator.
        /// </summary>
        public static Routine ColorLerp(this SpriteRenderer sr, Color to, float duration, Action callback = null)
        {
            return new Routine(sr, ColorLerpRoutine(sr, to, duration, callback));
        }

        public static IEnumerator ColorLerpRoutine(this SpriteRenderer sr, Color to, float duration, Action callback = null)
        {
            // t advances by deltaTime / duration, so a 0.5 s lerp at 60 fps takes about 30 frames.
            // The exact target and the callback are applied after t passes 1.
            float t = 0;
            Color start = sr.color;

            while (t < 1f)
            {
                // With duration 0, float division gives infinity, so the lerp finishes in one
                // frame.
                t += Time.deltaTime / duration;
                sr.color = Color.Lerp(start, to, t);
                yield return null;
            }
            sr.color = to;
            if (callback != null)
                callback();
        }

        public static Routine ColorLerp(this Renderer renderer, string propertyName, Color to, float duration, Action callback = null)
        {
            return new Routine(renderer, ColorLerpRoutine(renderer, propertyName, to, duration, callback));
        }

        /// <summary>
        /// Same as the sprite version, but reads and writes the named colour property on the
        /// renderer's material.
        /// </summary>
        public static IEnumerator ColorLerpRoutine(this Renderer renderer, string propertyName, Color to, float duration, Action callback = null)
        {
            float t = 0;
            Color start = renderer.material.GetColor(propertyName);

            while (t < 1f)
            {
                t += Time.deltaTime / duration;
                renderer.material.SetColor(propertyName, Color.Lerp(start, to, t));
                yield return null;
            }
            renderer.material.SetColor(propertyName, to);
            if (callback != null)
                callback();
        }

        public static Routine AlphaTo(this SpriteRenderer sr, float target, float duration = .5f)
        {
            return new Routine(sr, AlphaToRoutine(sr, target, duration));
        }

        /// <summary>
        /// Only alpha is animated; the RGB read at the start is written back every frame. Capping
        /// elapsed with MoveTowards makes the last frame land exactly on target; a fade from 1 to 0
        /// over 0.5 s is at 0.5 after 0.25 s. A zero duration skips the loop and sets target at
        /// once.
        /// </summary>
        public static IEnumerator AlphaToRoutine(this SpriteRenderer sr, float target, float duration = .5f)
        {
            Color color = sr.color;
            float start = color.a;
            float range = target - start;
            float elapsed = 0f;

            while (elapsed < duration)
            {
                elapsed = Mathf.MoveTowards(elapsed, duration, Time.deltaTime);
                color.a = start + (range * (elapsed / duration));
                sr.color = color;

                yield return null;
            }

            color.a = target;
            sr.color = color;
        }

        public static Routine BlinkColor(this Renderer renderer, string propertyName, float blinkTime, Color start, Color end, float duration = 0f)
        {
			return new Routine(renderer, BlinkColorPropertyRoutine(renderer, propertyName, blinkTime, start, end, duration));
        }

        // This variant is efficient, an array of calls to the fn above will use a closure instead
        public static Routine[] BlinkColor(this Renderer[] renderers, string propertyName, float blinkTime, Color start, Color end, float duration = 0f)
        {
            Routine [] routines = new Routine[renderers.Length];

            for (int i = 0; i < renderers.Length; i++)
            {
                var renderer = renderers[i];
                routines[i] = new Routine(renderer, BlinkColorPropertyRoutine(renderer, propertyName, blinkTime, start, end, duration));
            }
            return routines;
        }

        public static IEnumerator BlinkColorPropertyRoutine(this Renderer renderer, string propertyName, float blinkTime, Color start, Color end, float duration)
        {
            Color initialStart = start;
			Color currentColor = start;
            float current = 0;
            // A duration of 0 leaves total at -1 for good, so the loop ends only when the
            // coroutine is stopped; a duration of -1 or less skips the loop and only restores the
            // start colour.
            float total = duration <= 0 ? -1 : 0;
            while (total < duration)
            {
                // The ends swap every blinkTime, so the colour runs from start to end and back;
                // blinkTime 0.5 with red and white goes from red to white in 0.5 s, then from
                // white to red.
                if (current >= blinkTime)
                {
                    current = 0;
                        Color oldStart = start;
                        start = end;
                        end = oldStart;
                }
                if (total >= 0)
                {
                    total += Time.deltaTime;
                }
                current += Time.deltaTime;
                    // current can pass blinkTime on a long frame; Color.Lerp clamps the factor to
                    // 1.
                    currentColor = Color.Lerp(start, end, current / blinkTime);
                    renderer.material.SetColor(propertyName, currentColor);
                yield return null;
            }
            // Restores the original start colour even when an odd number of swaps left start
            // holding end.
            renderer.material.SetColor(propertyName, initialStart);
        }

        // Blinks a collection of renderers that is fetched again every frame
        public static IEnumerator BlinkColorRoutine(Func<SpriteRenderer[]> getRenderers, float blinkTime, Color start, Color end, float duration)
        {
            // getRenderers is called every frame and once more at the end, so renderers added or
            // removed while blinking are picked up.
            SpriteRenderer [] renderers = null;
            Color initialStart = start;
			Color currentColor = start;
            float current = 0;
            float total = duration <= 0 ? -1 : 0;
            while (total < duration)
            {
                if (current >= blinkTime)
                {
                    current = 0;
                        Color oldStart = start;
                        start = end;
                        end = oldStart;
                }
                if (total >= 0)
                {
                    total += Time.deltaTime;
                }
                current += Time.deltaTime;
                    currentColor = Color.Lerp(start, end, current / blinkTime);
                    renderers = getRenderers();
                    for (int i = 0; i < renderers.Length; i++)
                        renderers[i].color = currentColor;
                yield return null;
            }
            renderers = getRenderers();
            for (int i = 0; i < renderers.Length; i++)
                renderers[i].color = initialStart;
        }

        public static Routine BlinkColor(this SpriteRenderer renderer, float blinkTime, Color start, Color end, float duration)
        {
            return new Routine(renderer, BlinkColorRoutine(renderer, blinkTime, start, end, duration));
        }

        public static IEnumerator BlinkColorRoutine(this SpriteRenderer renderer, float blinkTime, Color start, Color end, float duration)
        {
            Color initialStart = start;
			Color currentColor = start;
            float current = 0;
            float total = duration <= 0 ? -1 : 0;
            while (total < duration)
            {
                if (current >= blinkTime)
                {
                    current = 0;
                        Color oldStart = start;
                        start = end;
                        end = oldStart;
                }
                if (total >= 0)
                {
                    total += Time.deltaTime;
                }
                current += Time.deltaTime;
                    currentColor = Color.Lerp(start, end, current / blinkTime);
                    renderer.color = currentColor;
                yield return null;
            }
            renderer.color = initialStart;
        }

        public static Routine BlinkAlpha(this Renderer renderer, float blinkTime, float start, float end, float duration = 0f)
        {
            // Wraps the renderer in a lambda so the Func-based routine can be reused.
            return new Routine(renderer, BlinkAlphaRoutine(() => renderer, blinkTime, start, end, duration));
        }

        /// <summary>
        /// Changes only the alpha of material.color, keeping whatever RGB the material has on each
        /// frame, and ends by setting alpha back to start.
        /// </summary>
        public static IEnumerator BlinkAlphaRoutine(Func<Renderer> getRenderer, float blinkTime, float start, float end, float duration = 0f)
        {
            float startAlpha = start;
			float currentAlpha = start;
            float current = 0;
            float total = duration <= 0 ? -1 : 0;
            while (total < duration)
            {
                if (current >= blinkTime)
                {
                    current = 0;
                        float oldStart = start;
                        start = end;
                        end = oldStart;
                }
                if (total >= 0)
                {
                    total += Time.deltaTime;
                }
                current += Time.deltaTime;
                currentAlpha = Mathf.Lerp(start, end, current / blinkTime);
                // getRenderer is called twice per frame: once to read the colour and once to write
                // it back.
                Color color = getRenderer().material.color;
                color.a = currentAlpha;
                getRenderer().material.color = color;
                yield return null;
            }
            Color rendererColor = getRenderer().material.color;
            rendererColor.a = startAlpha;
            getRenderer().material.color = rendererColor;
        }

        public static Routine[] BlinkAlpha(this Renderer[] renderers, float blinkTime, float start, float end, float duration = 0f)
        {
            Routine [] routines = new Routine[renderers.Length];

            for (int i = 0; i < renderers.Length; i++)
            {
                var renderer = renderers[i];
                // renderer is declared inside the loop body, so each lambda captures its own
                // element rather than the last one.
                routines[i] = new Routine(renderer, BlinkAlphaRoutine(() => renderer, blinkTime, start, end, duration));
            }
            return routines;
        }

        /// <summary>
        /// Same alpha blink for a set fetched from getRenderers every frame and once more at the
        /// end.
        /// </summary>
        public static IEnumerator BlinkAlphaRoutine(Func<Renderer[]> getRenderers, float blinkTime, float start, float end, float duration = 0f)
        {
            Renderer [] renderers = null;
            float startAlpha = start;
			float currentAlpha = start;
            float current = 0;
            float total = duration <= 0 ? -1 : 0;
            while (total < duration)
            {
                if (current >= blinkTime)
                {
                    current = 0;
                    float oldStart = start;
                        start = end;
                        end = oldStart;
                }
                if (total >= 0)
                {
                    total += Time.deltaTime;
                }
                current += Time.deltaTime;
                currentAlpha = Mathf.Lerp(start, end, current / blinkTime);
                renderers = getRenderers();
                for (int i = 0; i < renderers.Length; i++)
                {
                    Color color = renderers[i].material.color;
                    color.a = currentAlpha;
                    renderers[i].material.color = color;
                }
                yield return null;
            }
            renderers = getRenderers();
            for (int i = 0; i < renderers.Length; i++)
            {
                Color color = renderers[i].material.color;
                color.a = startAlpha;
                renderers[i].material.color = color;
            }
        }

        public static Routine BlinkColor(this Graphic graphic, string propertyName, float blinkTime, Color start, Color end, float duration = 0f)
        {
            return new Routine(graphic, BlinkColorRoutine(graphic, propertyName, blinkTime, start, end, duration));
        }

        public static IEnumerator BlinkColorRoutine(this Graphic graphic, string propertyName, float blinkTime, Color start, Color end, float duration = 0f)
        {
            Color initialStart = start;
			Color currentColor = start;
            float current = 0;
            float total = duration <= 0 ? -1 : 0;
            while (total < duration)
            {
                if (current >= blinkTime)
                {
                    current = 0;
						Color oldStart = start;
                        start = end;
                        end = oldStart;
                }
                if (total >= 0)
                {
                    // Runs on unscaled time, unlike the SpriteRenderer and Image versions, so it
                    // keeps blinking when Time.timeScale is 0.
                    total += Time.unscaledDeltaTime;
                }
                current += Time.unscaledDeltaTime;
                    currentColor = Color.Lerp(start, end, current / blinkTime);
                    // Sets the named colour property on the Graphic's material, not its color.
                    graphic.material.SetColor(propertyName, currentColor);
                yield return null;
            }
            graphic.material.SetColor(propertyName, initialStart);
        }

        public static Routine BlinkColor(this CanvasRenderer renderer, float blinkTime, Color start, Color end, float duration = 0f)
        {
            return new Routine(renderer, BlinkColorRoutine(renderer, blinkTime, start, end, duration));
        }

        public static IEnumerator BlinkColorRoutine(this CanvasRenderer renderer, float blinkTime, Color start, Color end, float duration = 0f)
        {
            Color initialStart = start;
			Color currentColor = start;
            float current = 0;
            float total = duration <= 0 ? -1 : 0;
            while (total < duration)
            {
                if (current >= blinkTime)
                {
                    current = 0;
						Color oldStart = start;
                        start = end;
                        end = oldStart;
                }
                if (total >= 0)
                {
                    // Also on unscaled time, while the CanvasRenderer array routine below uses
                    // scaled time.
                    total += Time.unscaledDeltaTime;
                }
                current += Time.unscaledDeltaTime;
                    currentColor = Color.Lerp(start, end, current / blinkTime);
                    renderer.SetColor(currentColor);
                yield return null;
            }
            renderer.SetColor(initialStart);
        }

        public static IEnumerator BlinkColorRoutine(this Image image, float blinkTime, Color start, Color end, float duration = 0f)
        {
            Color initialStart = start;
			Color currentColor = start;
            float current = 0;
            float total = duration <= 0 ? -1 : 0;
            while (total < duration)
            {
                if (current >= blinkTime)
                {
                    current = 0;
						Color oldStart = start;
                        start = end;
                        end = oldStart;
                }
                if (total >= 0)
                {
                    total += Time.deltaTime;
                }
                current += Time.deltaTime;
                    currentColor = Color.Lerp(start, end, current / blinkTime);
                    // Writes Image.color directly, on scaled time.
                    image.color = currentColor;
                yield return null;
            }
            image.color = initialStart;
        }

        // This variant is efficient, an array of calls to the fn above will use a closure instead
        public static Routine[] BlinkColor(this CanvasRenderer[] renderers, float blinkTime, Color start, Color end, float duration = 0f)
        {
            Routine [] routines = new Routine[renderers.Length];

            for (int i = 0; i < renderers.Length; i++)
            {
                var renderer = renderers[i];
                // Builds one independent routine per renderer, each with its own timing state.
                routines[i] = new Routine(renderer, BlinkColorRoutine(renderer, blinkTime, start, end, duration));
            }
            return routines;
        }

        /// <summary>
        /// One routine drives every renderer with the same colour, so they all stay in step.
        /// </summary>
        public static IEnumerator BlinkColorRoutine(this CanvasRenderer[] renderers, float blinkTime, Color start, Color end, float duration = 0f)
        {
            Color initialStart = start;
			Color currentColor = start;
            float current = 0;
            float total = duration <= 0 ? -1 : 0;
            while (total < duration)
            {
                if (current >= blinkTime)
                {
                    current = 0;
					Color oldStart = start;
                        start = end;
                        end = oldStart;
                }
                if (total >= 0)
                {
                    total += Time.deltaTime;
                }
                current += Time.deltaTime;
                    currentColor = Color.Lerp(start, end, current / blinkTime);
                    for (int i = 0; i < renderers.Length; i++)
                        renderers[i].SetColor(currentColor);
                yield return null;
            }
            for (int i = 0; i < renderers.Length; i++)
                renderers[i].SetColor(initialStart);
        }
    }
}
