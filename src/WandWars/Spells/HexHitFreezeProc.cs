/*
 * A hex-hit effect that freezes the hit entity for exactly Duration seconds, passing it as both
 * the minimum and the maximum to FreezeSpell.Freeze.
 */
using System;
using Staple;
using UnityEngine;

namespace WandWars
{
    [Serializable]
    public class HexHitFreezeProc : OnHexHitProc
    {
        public float Duration = 5;

        public override void Apply(GameEntity entity, SpellOwner casterSpellOwner)
        {
            FreezeSpell.Freeze(entity, Duration, Duration);
        }
    }
}
