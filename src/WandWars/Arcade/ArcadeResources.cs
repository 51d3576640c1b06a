/*
 * Holds the arcade mode's designer-set assets and tuning values as a ScriptableObject: UI and
 * enemy prefabs, wave, knight and squire settings, perk lists and spell prefabs. ArcadeEntity
 * describes one spawnable enemy type and exposes its Chance as a weight, so weighted pickers can
 * draw from arrays of entities. PremadeTrial stores a fixed entity pattern together with its
 * spacing values.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace WandWars
{
  [global::System.Serializable]
  public class ArcadeEntity : Staple.RandomUtility.IWeighted
  {
    public string Name;
    public int Points;
    public GameObject[] Prefabs;
    public CurvedFloatRange SkillRange;
    public int SpawnCost;
    public int MinTrialIndex;
    public float Chance;
    public int MaxCount;
    public bool UniquePerTrial;
    public bool AllowSpawnShield;
    /// <summary>
    /// The Range attribute keeps the inspector value between 0 and 1.
    /// </summary>
    [Range(0, 1)]
    public float HeartDropChance;
    public FloatRange NumHearts;

    /// <summary>
    /// Chance doubles as the IWeighted weight, so a higher Chance makes the entity more likely in
    /// weighted picks.
    /// </summary>
    public float Weight
    {
      get { return Chance; }
    }
  }

  [CreateAssetMenu]
  public class ArcadeResources : ScriptableObject
  {
    public TrialSpawner TrialSpawner;
    public TrialPortal TrialPortal;
    public ArcadeScreen ArcadeUIPrefab;
    public PerkScreen PerkScreenPrefab;
    public SpellCardSelectionScreen SpellCardSelectionScreen;
    public SpellCardSelectionScreen PerkCardPickupScreen;
    public TrialHUD TrialHUD;
    public KnightHUD KnightHUD;
    public LoserScreen LoserScreen;
    public PerkCardDeck PerkCardDeck;
    public HighScoreDisplay HighScoreDisplay;
    public GameObject[] Beasts;
    public GameObject[] Sentinels;
    public Turret TurretPrefab;
    public float BossVictoryDelay = 3f;
    public float WaveTime = 10f;
    public float BonusWaveTimePerBossNumber = 3f;

    public string[] RefereeWelcomeMessages;

    public WeightedItem RespawnGem;

    public PowerupItem PerkCardPrefab;

    [Header("Wave Settings")]
    public FloatRange PowerupDropRate;
    public int NumPerksToRoll;

    [Header("Entity Pool")]
    public ArcadeEntity[] EntityPool;

    public List<PremadeTrial> PremadeTrials;
    public int PremadeTrialMinTrialIndex = 7;
    public float PremadeTrialChanceIncrement = 0.1f;

    public ArcadeEntity[] Knights;
    public string[] KnightRants;

    public KnightPassive[] KnightPassives;
    public KnightPassive[] KnightSpellSequences;
    public string[] KnightNames;
    public string[] KnightGodlyAdjectives;
    
    [Header("Knights")]
    public int KnightBaseHealth = 4;
    public int KnightSkillIncrement = 5;

    public ArcadeEntity[] Squires;
    public string[] SquireRants;
    public KnightPassive[] SquirePassives;
    [Header("Squire")]
    public int SquireBaseHealth = 4;
    public int SquireSkillIncrement = 5;
    public float SquireChanceIncrement = 0.1f;
    public int MinSquireAppearanceTrial = 7;

    /// <summary>
    /// LoadChallenge copies both arrays into each player's own pools at the start of a run.
    /// PerkCardPickupItem rolls dropped cards from the copy made from DroppablePerks.
    /// </summary>
    [Header("Perks")]
    public PerkMetaData[] Perks;
    public PerkMetaData[] DroppablePerks;

    [Header("Spell Cards")]
    public WeightedItem[] SpellCardItems;

    [Header("Other")]
    public Spell[] SpellPrefabs;

    public WayPointProvider[] WayPointProviders;

    /// <summary>
    /// Looks up a spell prefab by its Unity object name. First throws InvalidOperationException
    /// when no prefab matches.
    /// </summary>
    public Spell GetSpellByPrefabName(string prefabName)
    {
      return SpellPrefabs.First(x => x.name == prefabName);
    }
  }

  [global::System.Serializable]
  public class PremadeTrial
  {
    public string[] EntityPattern;
    public float EntityNumberFactor = 1;
    public float TimeBetweenWaves = 7;
  }
}
