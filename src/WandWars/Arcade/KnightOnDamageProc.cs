/*
 * Adds Proc to a PlayerController's OnDamageSpellProcs after raising its Chance by
 * ChancePerKnightLevel for each knight past the first. Knight 1 keeps the base chance, and knight
 * 4 gains 3 with the default.
 */
using UnityEngine;

namespace WandWars
{
  [CreateAssetMenu(menuName = "Knight Passives/On Damage Proc")]
  public class KnightOnDamageProc : KnightPassive
  {
    public SpellProc Proc;
    public float ChancePerKnightLevel = 1f;

    public override void Apply(GameEntity entity, int knightNumber)
    {
      PlayerController playerController = entity as PlayerController;
      if (playerController != null)
      {
        SpellProc proc = Proc;
        proc.Chance += ChancePerKnightLevel * (knightNumber - 1);
        playerController.OnDamageSpellProcs.Add(proc);
      }
    }
  }
}
