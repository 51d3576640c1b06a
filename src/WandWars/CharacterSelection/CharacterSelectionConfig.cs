/*
 * Serializable settings for one character slot: chosen skins, character index and bot difficulty.
 * A Difficulty of -1 or below marks a human player, and 0 or above marks a bot. The difficulty is
 * shown as a level label.
 */
using FullSerializer;

using System;
using System.Runtime.Serialization;

namespace WandWars
{
    [Serializable]
    [FullSerializer.fsObject]
    public class CharacterSelectionConfig
    {
        /// <summary>
        /// OptionalField lets serialized data without this field still load; SkinIndeces then stays
        /// null.
        /// </summary>
        [OptionalField]
        public int[] SkinIndeces = null;
        public int Difficulty = -1;
        public bool IsBot
        {
            get { return Difficulty >= 0;  }
        }

        public int CharacterIndex { get; set; }

        public string GetDifficultyString()
        {
            return GetDifficultyString(Difficulty);
        }

        /// <summary>
        /// Integer division gives the level: 45 shows as "LVL 4" and 9 as "LVL 0". Anything from
        /// 100 upward shows as "LVL 10". -1 also truncates to "LVL 0".
        /// </summary>
        public static string GetDifficultyString(int difficulty)
        {
            if (difficulty >= 100)
                return "LVL " + 10;
            return "LVL " + difficulty / 10;
        }
    }
}
