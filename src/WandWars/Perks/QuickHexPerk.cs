/*
 * Sets a fixed 1.3 arcane shot speed modifier. A NumberValue above 1 also applies a fixed 0.7 cast
 * time modifier.
 */
using UnityEngine;

namespace WandWars {
  public class QuickHexPerk : Perk {
    public override void OnPlayerSpawned(Player player, GameEntity entity) {
      PlayerController playerController = entity as PlayerController;

      if (playerController) {
        playerController.ArcaneShotSpeedModifier = 1.3f;

        if (MetaData.NumberValue > 1) {
          playerController.ArcaneShotCastTimeModifier = 0.7f;
        }
      }
    }
  }
}
