/*
 * Enables Unstoppaball on the controller's catch spell. A NumberValue above 1 also enables
 * Unstoppaball2.
 */
using UnityEngine;

namespace WandWars {
  public class UnstoppaballPerk : Perk {
    public override void OnPlayerSpawned(Player player, GameEntity entity) {
      PlayerController playerController = entity as PlayerController;

      if (playerController) {
        playerController.CatchSpell.Unstoppaball = true;

        if (MetaData.NumberValue > 1) {
          playerController.CatchSpell.Unstoppaball2 = true;
        }
      }
    }
  }
}
