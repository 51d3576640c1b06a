/*
 * Sets a PlayerAvatar's broom PercentSpeed to BroomSpeedModifier plus BonusPerKnightNumber for
 * each knight past the first, replacing any earlier value. Knight 3 gets 1.29 with the defaults.
 */
using UnityEngine;

namespace WandWars
{
  [CreateAssetMenu(menuName = "Knight Passives/Knight Speed")]
  public class KnightSpeedPassive : KnightPassive
  {
    public float BroomSpeedModifier = 1.25f;
    public float BonusPerKnightNumber = 0.02f;

    public override void Apply(GameEntity entity, int knightNumber)
    {
      PlayerAvatar avatar = entity.Avatar as PlayerAvatar;
      if (avatar != null)
      {
        avatar.Broom.PercentSpeed = BroomSpeedModifier + BonusPerKnightNumber * (knightNumber - 1);
      }
    }
  }
}
