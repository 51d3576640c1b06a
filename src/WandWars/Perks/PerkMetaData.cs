/*
 * A perk asset that describes one perk. It holds display text, how long the perk lasts in trials,
 * prerequisite and inhibitor perks, a minimum level, and a chance. It also has three generic
 * values (number, string, bool) that perk classes read as their settings. The chance is exposed as
 * Weight through RandomUtility.IWeighted, so random selection uses it as a relative weight. The
 * static PerkTypes table maps each PerkType to the class associated with it.
 */
using System.Collections.Generic;
using Staple;
using UnityEngine;

namespace WandWars {
  [CreateAssetMenu]
  public class PerkMetaData : ScriptableObject, RandomUtility.IWeighted {
    public PerkType Type;

    public string DisplayName;
    public string Description;

    public int LastsThisManyTrials;
    public bool ReplacePrerequisites;
    public float Chance;

    public Sprite Image;

    /// <summary>
    /// Both lists default to empty arrays rather than null when none are assigned.
    /// </summary>
    public PerkMetaData[] Prerequisites = new PerkMetaData[0];
    public PerkMetaData[] Inhibitors = new PerkMetaData[0];

    public int MinimumLevel;

    /// <summary>
    /// What these mean depends on the perk. ProcOnCastPerk, for example, uses the string as a spell
    /// prefab name, the number as a proc chance and the bool as PerSpellProc.
    /// </summary>
    public float NumberValue;
    public string StringValue;
    public bool BoolValue;

    /// <summary>
    /// A static table shared by all instances. Some entries map to typeof(PerkMetaData) itself
    /// rather than to a Perk subclass.
    /// </summary>
    public static Dictionary<PerkType, System.Type> PerkTypes = new Dictionary<PerkType, System.Type>() {
      { PerkType.Health, typeof(HealthPerk) },
      { PerkType.SpawnWithShield, typeof(SpawnWithShieldPerk) },
      { PerkType.QuickHex, typeof(QuickHexPerk) },
      { PerkType.HexCount, typeof(HexCountPerk) },
      { PerkType.HexDuration, typeof(HexDurationPerk) },
      { PerkType.HexResistance, typeof(HexResistancePerk) },
      { PerkType.RandomPowerupOnSpawn, typeof(RandomPowerupOnSpawnPerk) },
      { PerkType.SphereAcceleration, typeof(SphereAccelerationPerk) },
      { PerkType.SpellProc, typeof(ProcOnCastPerk) },
      { PerkType.OnDamageProc, typeof(ProcOnDamagePerk) },
      { PerkType.FriendInNeed, typeof(FriendInNeedPerk) },
      { PerkType.FullyLoaded, typeof(FullyLoadedPerk) },
      { PerkType.ChickenFingers, typeof(ChickenFingersPerk) },
      { PerkType.ImproveNova, typeof(PerkMetaData) },
      { PerkType.ImproveDeathRay, typeof(PerkMetaData) },
      { PerkType.ImproveFireball, typeof(PerkMetaData) },
      { PerkType.ImproveFirestorm, typeof(PerkMetaData) },
      { PerkType.ImproveFreeze, typeof(PerkMetaData) },
      { PerkType.ImproveBok, typeof(PerkMetaData) },
      { PerkType.ImproveBeast, typeof(PerkMetaData) },
      { PerkType.ImproveSentinel, typeof(PerkMetaData) },
      { PerkType.ImproveCloudBeings, typeof(PerkMetaData) },
      { PerkType.ImproveClone, typeof(PerkMetaData) },
      { PerkType.MasterCaster, typeof(MasterCasterPerk) },
      { PerkType.Unstoppaball, typeof(UnstoppaballPerk) },
      { PerkType.PowerupDropRate, typeof(PowerupDropRatePerk) },
      { PerkType.Wololo, typeof(WololoPerk) },
      { PerkType.CarryOn, typeof(CarryOnPerk) },
      { PerkType.SlowEnemies, typeof(PerkMetaData) },
      { PerkType.Haste, typeof(HastePerk) },
      { PerkType.IcicleFingers, typeof(IcicleFingersPerk) },
      { PerkType.TimeDilation, typeof(TimeDilationPerk) },
      { PerkType.FrozenHex, typeof(FrozenHexPerk) },
    };

    /// <summary>
    /// The weight is relative. A perk with Chance 2 has twice the weight of one with Chance 1.
    /// </summary>
    public float Weight {
      get { return this.Chance; }
    }
  }
}
