/*
 * On every spawn, gives the entity a shield powerup through GivePowerup.
 */
namespace WandWars {
  public class SpawnWithShieldPerk : Perk {
    public override void OnPlayerSpawned(Player player, GameEntity entity) {
      entity.GivePowerup("shield", true);
    }
  }
}
