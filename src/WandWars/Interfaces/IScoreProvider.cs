/*
 * What a score holder exposes to be shown: name, FractionInt score, colour, two portraits, its
 * players, and Reset.
 */
using System.Collections.Generic;
using Staple;
using UnityEngine;

namespace WandWars
{
    public interface IScoreProvider
    {
        string Name { get; }

        FractionInt Score { get; }

        Color Color { get; }

        Sprite HUDPortrait { get; }

        Sprite BigPortrait { get; }

        IEnumerable<Player> PlayerList { get; }

        void Reset();
    }
}
