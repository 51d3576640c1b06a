/*
 * Adds to each spawned PlayerController a hex-hit proc that freezes with chance 0.25 and duration
 * 5.
 */
using UnityEngine;

namespace WandWars
{
  public class FrozenHexPerk : Perk
  {
    public override void OnPlayerSpawned(Player player, GameEntity entity)
    {
      PlayerController p = entity as PlayerController;
      if(p)
      {
        p.OnHexHitProcs.Add(new HexHitFreezeProc { Name = "frozen_hex", Chance = 0.25f, Duration = 5});
      }
    }
  }
}
