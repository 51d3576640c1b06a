
/*
 * Sets a spawned PlayerController's arcane shot count to the perk's NumberValue, truncated to an
 * int.
 */
namespace WandWars
{
  public class HexCountPerk : Perk
  {
    public override void OnPlayerSpawned(Player player, GameEntity entity)
    {
      PlayerController p = entity as PlayerController;
      if (p)
      {
        p.NumberOfArcaneShots = (int)MetaData.NumberValue;
      }
    }
  }
}
