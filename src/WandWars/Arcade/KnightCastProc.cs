/*
 * Adds Proc to a PlayerController's SpellProcs after raising its Chance by knightNumber times
 * ChanceMultiplier. For example, knight 3 with the default multiplier of 1 adds 3.
 */
using UnityEngine;

namespace WandWars
{
  [CreateAssetMenu(menuName = "Knight Passives/Cast Proc")]
  public class KnightCastProc : KnightPassive
  {
    public SpellProc Proc;
    public float ChanceMultiplier = 1f;

    public override void Apply(GameEntity entity, int knightNumber)
    {
      PlayerController playerController = entity as PlayerController;
      if (playerController != null)
      {
        SpellProc proc = Proc;
        proc.Chance += knightNumber * ChanceMultiplier;
        playerController.SpellProcs.Add(proc);
      }
    }
  }
}
