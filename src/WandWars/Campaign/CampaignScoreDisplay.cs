/*
 * Counts a number up on a UI label, one step per time interval, after showing a title label that
 * shrinks in from 1.5 times its size. StartCounter stops any count already running on this object
 * before it starts a new one, so only one count animates at a time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Staple;

namespace WandWars
{
    public class CampaignScoreDisplay : MonoBehaviour
    {
        public float Interval = 0.05f;

        public AudioClip CounterSound;
        public Text TextLabel;
        public Text CounterText;

        public Coroutine StartCounter(string name, int start, int end, int increment)
        {
            StopAllCoroutines();
            return StartCoroutine(StartCounterAsync(name, start, end, increment));
        }

        IEnumerator StartCounterAsync(string name, int start, int end, int increment)
        {
            int current = start;
            float t = 0;

            TextLabel.text = name;
            TextLabel.transform.localScale = Vector3.one;
            StartCoroutine(Auto.ScaleFrom(TextLabel.transform, 1.5f * Vector3.one, 0.3f, EaseType.QuadIn));

            while (current <= end)
            {
                // Clamping keeps the last step from overshooting: with start 0, end 10 and
                // increment 3, the label shows 3, 6, 9 and then 10 before the loop breaks.
                current = Mathf.Clamp(current + increment, start, end);
                CounterText.text = current.ToString();

                while (t <= Interval)
                {
                    t += Time.deltaTime;
                    yield return null;
                }

                // Subtracting Interval instead of zeroing t carries leftover frame time into the
                // next step, so the pace doesn't drift with frame length.
                t -= Interval;

                if (current >= end)
                {
                    break;
                }
            }
        }        
    }
}
