/*
 * KillInfo records one kill: time, victim, killer, round, multi-kill count and spell id.
 */
using UnityEngine;

namespace WandWars
{
    public class KillInfo
    {
        public float Time;

        public Player Victim;

        public Player Killer;

        public int RoundNumber;

        public int MultiKillCount = 1;

        public int SpellID = -1;
    }
}
