/*
 * Holds per-run counters and chances; ArcadeDirector.LoadChallenge creates a fresh one for each
 * run.
 */
using UnityEngine;

namespace WandWars
{
  public class ArcadeSession
  {
    public int TrialIndex;
    public int Points;
    public int EnemiesDefeated;
    public float Time;

    public float PowerupDropRateBonus;
    public float HeartDropRateBonus;

    public float SquireChance = 0.40f;
    public float PremadeWaveChance = 0.30f;
    public float SpellCardChance = 1f;
    public float BossPerkCardChance = 1f;

    /// <summary>
    /// Zeroes the progress counters and the powerup bonus, but leaves HeartDropRateBonus and the
    /// chance fields unchanged.
    /// </summary>
    public void Reset()
    {
      TrialIndex = 0;
      Points = 0;
      Time = 0;
      EnemiesDefeated = 0;
      PowerupDropRateBonus = 0;
    }
  }
}
