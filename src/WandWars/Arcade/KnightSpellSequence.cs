/*
 * Builds a Knight's casting sequence from spells picked at random out of Spells. It hands the
 * spells to the Knight and gives its KnightAI matching arrays of waits and indices.
 */
using System.Linq;
using UnityEngine;

namespace WandWars
{
  [CreateAssetMenu(menuName = "Knight Passives/Spell Sequence")]
  public class KnightSpellSequence : KnightPassive
  {
    public Spell[] Spells;
    public FloatRange SpellInterval;
    public int SpellsPerKnightNumber = 1;
    public float IntervalDamperPerLevel = 0.1f;
    public int GuaranteedWait = 10;

    public override void Apply(GameEntity entity, int knightNumber)
    {
      Knight knight = entity as Knight;
      if (knight != null)
      {
        // The sequence has knightNumber × SpellsPerKnightNumber entries, so knight 3 with the
        // default of 1 gets 3. A knight number of 0 gives empty arrays.
        int spellMax = knightNumber * SpellsPerKnightNumber;
        Spell[] sequence = new Spell[spellMax];
        int[] timing = new int[spellMax];
        int[] spellIndeces = new int[spellMax];
        for (int i = 0; i < spellMax; i++)
        {
          Spell spell = Staple.RandomUtility.PickRandom(Spells);
          sequence[i] = spell;

          // The first wait comes from GuaranteedWait and later waits from SpellInterval. Each is
          // scaled by 1 - IntervalDamperPerLevel (never below 0), rounded, and raised to at least
          // 2. With the defaults the first wait is round(10 × 0.9) = 9.
          if (i == 0)
          {
            timing[i] = Mathf.Max(2,
              Mathf.RoundToInt(GuaranteedWait * Mathf.Max(0, 1 - IntervalDamperPerLevel)));
          }
          else
          {
            timing[i] = Mathf.Max(2,
              Mathf.RoundToInt(SpellInterval.PickRandom() * Mathf.Max(0, 1 - IntervalDamperPerLevel)));
          }
          // The indices run 0 to spellMax - 1 in order, matching the positions in the sequence.
          spellIndeces[i] = i;
        }

        knight.SpellPrefabs = sequence.ToList();
        KnightAI ai = knight.GetComponent<KnightAI>();
        ai.CastingPattern = timing;
        ai.PatternSpellIndeces = spellIndeces;
      }
    }
  }
}
