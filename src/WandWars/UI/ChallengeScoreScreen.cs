/*
 * Show runs ShowAsync as a coroutine and returns it for callers to yield on. ShowAsync ends
 * without waiting and doesn't touch Score.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace WandWars
{
    [RequireComponent(typeof(CanvasGroup))]
    public class ChallengeScoreScreen : MonoBehaviour
    {
        public Text Score;

        public Coroutine Show(ArcadeSession session)
        {
            return StartCoroutine(ShowAsync(session));
        }

        IEnumerator ShowAsync(ArcadeSession session)
        {
            yield break;
        }
    }
}
