/*
 * Each time a PlayerController spawns, sets its ultimate-cast immunity time to the perk's numeric
 * value.
 */
using UnityEngine;

namespace WandWars {
  public class MasterCasterPerk : Perk {
    public override void OnPlayerSpawned(Player player, GameEntity entity) {
      PlayerController playerController = entity as PlayerController;
      if (playerController) {
        playerController.UltimateCastImmunityTime = MetaData.NumberValue;
      }
    }
  }
}
