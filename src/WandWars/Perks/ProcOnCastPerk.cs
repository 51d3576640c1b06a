/*
 * On spawn, looks up the spell named by StringValue. If the controller already has a cast proc
 * with that spell name, adds NumberValue to that proc's chance. Otherwise it adds a new proc with
 * that chance and the PerSpellProc flag.
 */
using Staple;
using UnityEngine;

namespace WandWars {
  public class ProcOnCastPerk : Perk {
    public override void OnPlayerSpawned(Player player, GameEntity entity) {
      PlayerController playerController = entity as PlayerController;

      bool replacedAnExistingProc = false;

      if (playerController) {
        Spell spell = ArcadeDirector.ArcadeResources.GetSpellByPrefabName(MetaData.StringValue);

        for (int i = 0; i < playerController.SpellProcs.Count; i++) {
          if (playerController.SpellProcs[i].Prefab.name == spell.name) {
            var oldSpellProc = playerController.SpellProcs[i];
            // The chances stack. An existing 0.1 plus a value of 0.05 gives 0.15.
            oldSpellProc.Chance += MetaData.NumberValue;
            playerController.SpellProcs[i] = oldSpellProc;
            replacedAnExistingProc = true;
          }
        }

        if (!replacedAnExistingProc) {
          playerController.SpellProcs.Add(new SpellProc() {
            Prefab = spell,
            Chance = MetaData.NumberValue,
            PerSpellProc = MetaData.BoolValue
          });
        }
      }
    }
  }
}
