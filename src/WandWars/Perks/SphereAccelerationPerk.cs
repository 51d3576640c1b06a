/*
 * On spawn, sets the controller's catch spell acceleration bonus to the perk's NumberValue.
 */
using UnityEngine;

namespace WandWars {
  public class SphereAccelerationPerk : Perk {
    public override void OnPlayerSpawned(Player player, GameEntity entity) {
      PlayerController playerController = entity as PlayerController;

      if (playerController) {
        playerController.CatchSpell.AccelerationBonus = MetaData.NumberValue;
      }
    }
  }
}
