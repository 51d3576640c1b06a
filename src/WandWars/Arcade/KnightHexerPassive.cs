/*
 * Makes a PlayerController fire 1 + knightNumber arcane shots, capped at 7: knight 2 gets 3, and
 * knight 6 and above get 7. It also sets the shot speed modifier to 1.1 and the CharacterAI's
 * ArcaneShotFrequency range to 2–4.
 */
using UnityEngine;

namespace WandWars
{
  [CreateAssetMenu(menuName = "Knight Passives/Hexer")]
  public class KnightHexerPassive : KnightPassive
  {
    public override void Apply(GameEntity entity, int knightNumber)
    {
      PlayerController playerController = entity as PlayerController;
      if (playerController != null)
      {
        playerController.NumberOfArcaneShots = Mathf.Min(7, 1 + knightNumber);
        playerController.ArcaneShotSpeedModifier = 1.1f;
        CharacterAI ai = playerController.GetComponent<CharacterAI>();
        ai.ArcaneShotFrequency = new FloatRange(2f, 4f);
      }
    }
  }
}
