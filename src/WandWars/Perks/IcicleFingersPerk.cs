/*
 * Gives each spawned entity an OnCollisionFreeze, which freezes the entities it collides with.
 */
using UnityEngine;

namespace WandWars
{
  public class IcicleFingersPerk : Perk
  {
    public override void OnPlayerSpawned(Player player, GameEntity entity)
    {
      entity.gameObject.AddComponent<OnCollisionFreeze>();
    }
  }
}
