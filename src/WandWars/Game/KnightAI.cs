/*
 * When the ultimate-casting phase starts, four endless coroutines run side by side: three patterns
 * (special spells, shields and summons) through one shared loop, and a timed teleport. Each caster
 * returns whether its cast happened. The pattern retries a step every frame until movement is
 * allowed and the cast succeeds, and only then moves to the next step.
 */
using System;
using System.Collections;
using UnityEngine;

namespace WandWars
{
    // The knight boss: the common character AI, plus its special spells, shields, summons and teleports cast on
    // patterns. A pattern is a list of seconds that loops: a positive entry waits that long and then casts, a
    // negative one only waits.
    public class KnightAI : CharacterAI
    {
        public int[] CastingPattern;
        /// <summary>
        /// Read with CastingPattern's step index, so it needs at least as many entries as
        /// CastingPattern.
        /// </summary>
        public int[] PatternSpellIndeces;
        public int[] ShieldCastingPattern;
        public int[] SummoningPattern;
        public int NumberOfSummons;
        public bool Teleporting;
        public float TimeBetweenTeleports;

        private Knight knight;

        protected override IEnumerator CastingUltimate()
        {
            // If the controller is not a Knight, no pattern starts.
            knight = playerController as Knight;
            if (knight == null)
            {
                yield break;
            }

            StartCoroutine(RunPattern(CastingPattern, CastSpecialSpell));
            StartCoroutine(RunPattern(ShieldCastingPattern, step => knight.CastShieldSpell()));
            StartCoroutine(RunPattern(SummoningPattern, CastSummoningSpell));
            StartCoroutine(TeleportRoutine());
        }

        private IEnumerator RunPattern(int[] pattern, Func<int, bool> cast)
        {
            if (pattern == null || pattern.Length == 0)
            {
                yield break;
            }

            // The step wraps around; a length of 3 runs 0, 1, 2, 0 and so on.
            for (int step = 0; ; step = (step + 1) % pattern.Length)
            {
                // Abs lets negative entries wait as well; a zero entry waits no time and casts
                // nothing, since only positive entries cast.
                yield return new WaitForSeconds(Mathf.Abs(pattern[step]));
                if (pattern[step] > 0)
                {
                    // notAllowedToMove is checked first, so no cast is tried while blocked and the
                    // pattern stalls on this step.
                    while (notAllowedToMove || !cast(step))
                    {
                        yield return null;
                    }
                }
            }
        }

        private bool CastSpecialSpell(int step)
        {
            knight.CurrentSpellIndex = PatternSpellIndeces[step];
            if (targetEntity != null)
            {
                // Faces the target, with the AI's accuracy error, before the spell is cast.
                playerController.Move(ApplyAccuracyError(targetEntityDirection));
            }
            return knight.CastSpecialSpell();
        }

        private bool CastSummoningSpell(int step)
        {
            if (NumberOfSummons <= 0)
            {
                // Once the summons are used up the step counts as done, so the pattern keeps
                // cycling.
                return true;
            }
            if (!knight.CastSummoningSpell())
            {
                return false;
            }
            // Only a successful cast uses up a summon.
            NumberOfSummons--;
            return true;
        }

        private IEnumerator TeleportRoutine()
        {
            while (true)
            {
                // A skipped teleport is not made up; the routine waits a full interval again.
                yield return new WaitForSeconds(TimeBetweenTeleports);
                if (Teleporting && !notAllowedToMove && !knight.CastingUltimate)
                {
                    knight.Teleport();
                }
            }
        }
    }
}
