/*
 * Gives each spawned entity an OnCollisionHexer whose hex lasts the perk's NumberValue.
 */
using UnityEngine;

namespace WandWars
{
  public class ChickenFingersPerk : Perk
  {
    public override void OnPlayerSpawned(Player player, GameEntity entity)
    {
      OnCollisionHexer hexer = entity.gameObject.AddComponent<OnCollisionHexer>();
      hexer.Duration = MetaData.NumberValue;
    }
  }
}
