/*
 * Temporarily converts a GameEntity to another SpellOwner. The Wololo coroutine swaps the entity's
 * owner, colors and aimer color, plus the catch spell owner for players. It then plays a random
 * hex sound, waits for the duration, and calls UnWololo with the saved owner to undo each change.
 */
using Staple;
using System.Collections;
using UnityEngine;

namespace WandWars
{
    public class WololoSpell : Spell
    {
        public static IEnumerator Wololo(SpellOwner converterOwner, GameEntity entity, float duration)
        {
            // With zero or negative duration, nothing is changed.
            if (duration <= 0)
                yield break;

            // The original owner is saved before it is overwritten, so UnWololo can restore it.
            var originalSpellOwner = entity.SpellOwner;
            entity.SpellOwner = converterOwner;

            entity.DefaultColor = converterOwner.Color;
            entity.OutlineColor = converterOwner.OutlineColor;

            var aimer = entity.GetComponent<PlayerAimer>();

            if (aimer != null)
            {
                aimer.AimerColor = converterOwner.Color;
            }

            var player = entity as PlayerController;

            if (player != null)
            {
                player.CatchSpell.Owner = converterOwner;
            }

            entity.Avatar.Audio.Source.PlayOneShot(Game.GlobalResources.HexSounds.PickRandom());
            yield return new WaitForSeconds(duration);
            UnWololo(entity, originalSpellOwner);
        }


        public static void UnWololo(GameEntity entity, SpellOwner originalSpellOwner)
        {
            // Unity's null check also catches an entity destroyed during the wait, which then
            // needs no restoring.
            if(entity != null)
            {
                entity.SpellOwner = originalSpellOwner;
                entity.DefaultColor = originalSpellOwner.Color;
                entity.OutlineColor = originalSpellOwner.OutlineColor;

                var aimer = entity.GetComponent<PlayerAimer>();

                if (aimer != null)
                {
                    aimer.AimerColor = originalSpellOwner.Color;
                }

                var player = entity as PlayerController;

                if (player != null)
                {
                    player.CatchSpell.Owner = originalSpellOwner;
                }
            }
        }
    }
}
