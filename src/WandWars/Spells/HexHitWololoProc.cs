/*
 * A hex-hit effect for entities whose names start with "acolyte" or "henry". It starts
 * WololoSpell.Wololo under the "wololo" routine tag for Duration seconds, crediting the caster's
 * owner.
 */
using System;
using Staple;
using UnityEngine;

namespace WandWars
{
    [Serializable]
    public class HexHitWololoProc : OnHexHitProc
    {
        public float Duration = 10;

        public override void Apply(GameEntity entity, SpellOwner casterSpellOwner)
        {
            if (entity.name.StartsWith("acolyte") || entity.name.StartsWith("henry"))
            {
                // A second hit while a "wololo" routine is still running does nothing and does not
                // restart the timer.
                if (entity.AnyRoutinesRunning("wololo"))
                {
                    return;
                }
                else
                {
                    entity.StartRoutine("wololo", WololoSpell.Wololo(casterSpellOwner, entity, Duration));
                }
            }
        }
    }
}
