/*
 * A serializable leaderboard row: rank, score, one or two character IDs, trial number, username.
 */
using System;

namespace WandWars
{
    [Serializable]
    public struct WWRank
    {
        public int Rank;
        public int Score;
        public string CharacterID;
        public string SecondCharacterID;
        public int TrialNumber;
        public string Username;
    }
}
