/*
 * Turns on teleporting in a Knight's KnightAI with TimeBetweenTeleports between jumps. The setting
 * is the same for every knight number.
 */
using UnityEngine;

namespace WandWars
{
  [CreateAssetMenu(menuName = "Knight Passives/Teleporter")]
  public class KnightTeleportingPassive : KnightPassive
  {
    public float TimeBetweenTeleports = 5f;

    public override void Apply(GameEntity entity, int knightNumber)
    {
      Knight knight = entity as Knight;
      if (knight != null)
      {
        KnightAI ai = knight.GetComponent<KnightAI>();
        ai.TimeBetweenTeleports = TimeBetweenTeleports;
        ai.Teleporting = true;
      }
    }
  }
}
