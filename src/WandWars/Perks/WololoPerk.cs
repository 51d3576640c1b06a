/*
 * On spawn, adds a hex-hit proc named wololo_hex with a fixed 25% chance and duration 10, ignoring
 * the perk's values.
 */
namespace WandWars {
  public class WololoPerk : Perk {
    public override void OnPlayerSpawned(Player player, GameEntity entity) {
      PlayerController playerController = entity as PlayerController;

      if (playerController) {
        playerController.OnHexHitProcs.Add(new HexHitWololoProc() {
          Name = "wololo_hex",
          Chance = .25f,
          Duration = 10
        });
      }
    }
  }
}
