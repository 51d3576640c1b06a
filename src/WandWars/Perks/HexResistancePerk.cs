
/*
 * Sets a spawned PlayerController's HexResistance to the perk's NumberValue, replacing any earlier
 * value.
 */
namespace WandWars
{
  public class HexResistancePerk : Perk
  {
    public override void OnPlayerSpawned(Player player, GameEntity entity)
    {
      PlayerController p = entity as PlayerController;
      if (p)
      {
        p.HexResistance = MetaData.NumberValue;
      }
    }
  }
}
