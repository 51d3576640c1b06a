/*
 * On spawn, removes every on-damage proc whose spell has the looked-up spell's name, then adds one
 * proc with chance NumberValue. Repeated calls therefore replace the proc instead of stacking it.
 */
using Staple;
using UnityEngine;

namespace WandWars {
  public class ProcOnDamagePerk : Perk {
    public override void OnPlayerSpawned(Player player, GameEntity entity) {
      PlayerController playerController = entity as PlayerController;

      if (playerController) {
        Spell spell = ArcadeDirector.ArcadeResources.GetSpellByPrefabName(MetaData.StringValue);

        for (int i = 0; i < playerController.OnDamageSpellProcs.Count; i++) {
          if (playerController.OnDamageSpellProcs[i].Prefab.name == spell.name) {
            playerController.OnDamageSpellProcs.RemoveAt(i);
            // Stepping back re-checks the element that RemoveAt shifted into index i.
            i--;
          }
        }

        playerController.OnDamageSpellProcs.Add(new SpellProc() {
          Prefab = spell,
          Chance = MetaData.NumberValue
        });
      }
    }
  }
}
