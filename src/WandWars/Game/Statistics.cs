/*
 * Computes overall game progress from the saved progress data and exposes empty hooks for trial
 * and play-session events.
 */
using System.Linq;
using UnityEngine;

namespace WandWars
{
    public static class Statistics
    {
        /// <summary>
        /// Returns the game's progress as a value between 0 and 1 based
        /// on the different points the user has collected.
        /// </summary>
        public static float UpdateGameProgress()
        {
            // Unlock points as a fraction of the maximum, clamped so that extra points can't push
            // it past 1.
            float unlockProgress = Mathf.Clamp(Game.Progress.UnlockPoints / (float)Game.GlobalResources.UnlockPointsMax, 0f, 1f);

            int validCP = 0;
            foreach (var entry in Game.Progress.CampaignCompletion)
            {
                // A campaign counts as done when its completion entry is non-empty.
                if (entry.Value.Length > 0)
                {
                    validCP++;
                }
            }

            // Both halves weigh equally. With 3 of 6 campaigns done and 40 of 100 unlock points,
            // the result is 0.5 * 0.5 + 0.4 * 0.5 = 0.45.
            float cProgress = Mathf.Clamp(validCP / (float)Game.Progress.CampaignCompletion.Count, 0f, 1f);
            float totalProgress = cProgress * 0.5f + unlockProgress * 0.5f;

            return totalProgress;
        }

        public static void TrialsEnded(WWRank rank)
        {
        }

        public static void PlaySessionStart(MatchBase match)
        {
        }

        public static void PlaySessionEnd(MatchBase match)
        {
        }

        public static void PlaySessionPause(MatchBase match)
        {
        }

        public static void PlaySessionResume(MatchBase match)
        {
        }
    }
}
