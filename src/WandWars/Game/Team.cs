/*
 * A team's settings and match state: its players, score, alive count and first dead player. Score
 * displays read the settings through the explicit IScoreProvider members. Reset clears the score
 * and first dead player but keeps the players and alive count.
 */
using System;
using System.Collections.Generic;
using Staple;
using UnityEngine;

namespace WandWars
{
    [Serializable]
    public class Team : IScoreProvider
    {
        public string Name;
        public int Index;
        public Color Color = Color.white;
        public Color OutlineColor = Color.white;
        public Sprite HUDPortrait;
        public Sprite BigPortrait;

        /// <summary>
        /// Built from 0 and 0, the same value Reset restores.
        /// </summary>
        public FractionInt Score { get; private set; } = new FractionInt(0, 0);

        public List<Player> Players { get; private set; } = new List<Player>();

        public int AlivePlayers { get; set; }

        public Player FirstDeadPlayer { get; set; }

        public int TeamTag { get; set; }

        public IEnumerable<Player> PlayerList
        {
            get { return Players; }
        }

        /// <summary>
        /// Explicit implementations map the interface onto the public fields of the same names.
        /// </summary>
        string IScoreProvider.Name { get { return Name; } }

        Color IScoreProvider.Color { get { return Color; } }

        Sprite IScoreProvider.HUDPortrait { get { return HUDPortrait; } }

        Sprite IScoreProvider.BigPortrait { get { return BigPortrait; } }

        public void AddPlayer(Player player)
        {
            // A player is never listed twice.
            if (!Players.Contains(player))
            {
                Players.Add(player);
            }
        }

        public void ClearPlayers()
        {
            Players.Clear();
        }

        public void Reset()
        {
            Score = new FractionInt(0, 0);
            FirstDeadPlayer = null;
        }
    }
}
