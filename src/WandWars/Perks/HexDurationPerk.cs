
/*
 * Sets a spawned PlayerController's ArcaneShotDurationModifier to the perk's NumberValue,
 * replacing any earlier value.
 */
namespace WandWars
{
  public class HexDurationPerk : Perk
  {
    public override void OnPlayerSpawned(Player player, GameEntity entity)
    {
      PlayerController p = entity as PlayerController;
      if (p)
      {
        p.ArcaneShotDurationModifier = MetaData.NumberValue;
      }
    }
  }
}
