/*
 * Gives a Knight a shield spell and sets its KnightAI shield pattern to three entries: the first
 * interval, the repeat interval, and the negated difference between the two. The knight number is
 * not used.
 */
using UnityEngine;

namespace WandWars
{
  [CreateAssetMenu(menuName = "Knight Passives/Shield Ability")]
  public class KnightShielding : KnightPassive
  {
    public Spell ShieldSpellPrefab;
    public int FirstShieldInterval = 3;
    public int ShieldInterval = 15;
    public float IntervalReductionPerLevel = 1;

    public override void Apply(GameEntity entity, int knightNumber)
    {
      Knight knight = entity as Knight;
      if (knight != null)
      {
        knight.ShieldSpell = ShieldSpellPrefab;
        // The repeat interval is always at least FirstShieldInterval + 1. With the defaults it is
        // max(4, 15 - 1) = 14, giving the pattern {3, 14, -11}.
        int interval = Mathf.RoundToInt(Mathf.Max(FirstShieldInterval + 1,
          ShieldInterval - IntervalReductionPerLevel));
        knight.GetComponent<KnightAI>().ShieldCastingPattern = new[]
          { FirstShieldInterval, interval, -(interval - FirstShieldInterval) };
      }
    }
  }
}
