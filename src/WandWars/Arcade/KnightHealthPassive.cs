/*
 * Raises a PlayerController's Health by HealthBonus plus BonusPerKnightNumber for each knight
 * after the first. With the defaults, knight 1 gains 5 and knight 3 gains 7.
 */
using UnityEngine;

namespace WandWars
{
  [CreateAssetMenu(menuName = "Knight Passives/Health")]
  public class KnightHealthPassive : KnightPassive
  {
    public int HealthBonus = 5;
    public int BonusPerKnightNumber = 1;

    public override void Apply(GameEntity entity, int knightNumber)
    {
      PlayerController playerController = entity as PlayerController;
      if (playerController != null)
      {
        playerController.Health += HealthBonus + BonusPerKnightNumber * (knightNumber - 1);
      }
    }
  }
}
