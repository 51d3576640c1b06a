/*
 * Random picks, weighted picks, shuffles and coin flips, all drawn from UnityEngine.Random. Both
 * Shuffle overloads copy their input and share one in-place pass.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Staple
{
    public static class RandomUtility
    {
        public interface IWeighted
        {
            float Weight { get; }
        }

        public static T PickRandom<T>(IList<T> items)
        {
            // The int overload of Range excludes its max, giving an index from 0 to Count-1; an
            // empty list has no valid index.
            return items[Random.Range(0, items.Count)];
        }

        /// <summary>Picks an item with a chance in proportion to its weight; items weighing nothing are never picked.</summary>
        public static T PickWeighted<T>(IEnumerable<T> items) where T : IWeighted
        {
            List<T> candidates = items.Where(x => x.Weight > 0f).ToList();
            // The float overload of Range includes both ends. With weights 1 and 3 the sum is 4; a
            // roll of 2.5 leaves 1.5 after the first and -1.5 after the second, which is picked. A
            // roll of exactly 4 never goes below zero, and the last candidate stays picked.
            float roll = Random.Range(0f, candidates.Sum(x => x.Weight));
            // Stays default when no item has a positive weight.
            T picked = default(T);

            foreach (T candidate in candidates)
            {
                picked = candidate;
                roll -= candidate.Weight;
                if (roll < 0f)
                {
                    break;
                }
            }

            return picked;
        }

        /// <summary>A shuffled copy; the array given stays as it was.</summary>
        public static T[] Shuffle<T>(T[] items)
        {
            T[] shuffled = (T[])items.Clone();
            ShuffleInPlace(shuffled);
            return shuffled;
        }

        /// <summary>A shuffled copy; the list given stays as it was.</summary>
        public static List<T> Shuffle<T>(List<T> items)
        {
            List<T> shuffled = new List<T>(items);
            ShuffleInPlace(shuffled);
            return shuffled;
        }

        private static void ShuffleInPlace<T>(IList<T> items)
        {
            // Fisher–Yates: each slot from the end swaps with a slot from 0 to i inclusive, since
            // Range excludes i+1.
            for (int i = items.Count - 1; i > 0; i--)
            {
                int j = Random.Range(0, i + 1);
                T item = items[i];
                items[i] = items[j];
                items[j] = item;
            }
        }

        public static float Sign()
        {
            return Bool() ? 1f : -1f;
        }

        public static bool Bool()
        {
            return Random.value < 0.5f;
        }

        public static bool Roll(float chance)
        {
            // A chance of 0 is never true and one above 1 always is.
            return Random.value < chance;
        }
    }
}
