/*
 * Gives a Knight a summoning spell and sets its KnightAI summoning pattern to the first interval,
 * the repeat interval, and their negated difference. It also caps the number of summons at
 * SummonLimit.
 */
using UnityEngine;

namespace WandWars
{
  [CreateAssetMenu(menuName = "Knight Passives/Summoner")]
  public class KnightSummonerPassive : KnightPassive
  {
    public Spell SummoningSpellPrefab;
    public int FirstSummonInterval = 5;
    public int SummoningInterval = 30;
    public float IntervalReductionPerLevel = 1;
    public int SummonLimit = 100;

    public override void Apply(GameEntity entity, int knightNumber)
    {
      Knight knight = entity as Knight;
      if (knight != null)
      {
        knight.SummoningSpell = SummoningSpellPrefab;
        // The repeat interval is always at least FirstSummonInterval + 1. With the defaults it is
        // max(6, 30 - 1) = 29, so the pattern is {5, 29, -24}.
        int interval = Mathf.RoundToInt(Mathf.Max(FirstSummonInterval + 1,
          SummoningInterval - IntervalReductionPerLevel));
        KnightAI ai = knight.GetComponent<KnightAI>();
        ai.SummoningPattern = new[]
          { FirstSummonInterval, interval, -(interval - FirstSummonInterval) };
        ai.NumberOfSummons = SummonLimit;
      }
    }
  }
}
