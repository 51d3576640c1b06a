/*
 * Adds the perk's NumberValue on top of a spawned PlayerAvatar's current broom PercentSpeed.
 */
using UnityEngine;

namespace WandWars
{
  public class HastePerk : Perk
  {
    public override void OnPlayerSpawned(Player player, GameEntity entity)
    {
      PlayerAvatar avatar = entity.Avatar as PlayerAvatar;
      if (avatar != null)
      {
        avatar.Broom.PercentSpeed += MetaData.NumberValue;
      }
    }
  }
}
