/*
 * Holds per-level settings and ambience audio, and serves as the central registry that starts and
 * resets a level. Other objects add start and reset handlers to static lists. StartLevel and
 * ResetLevel call every registered handler first and then the singleton Instance's virtual hook,
 * so a subclass override always runs last. At start, the level counts living treasure tiles, seeds
 * the treasure countdown, and fades out or stops the ambience loop begun in Awake. While the level
 * is enabled, a static tile-destroyed event steps that countdown and completes an achievement when
 * the last counted tile falls.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Staple;

namespace WandWars
{
    public class Level : SingletonBehaviour<Level>
    {
        public AudioClip Track;
        public AudioClip LevelAmbience;
        [Range(0, 1f)]
        public float AmbienceVolume = 1f;
        AudioSource ambienceSource;
        public bool NoMusic;
        public AnimationCurve DestructibleTileHealthCurve;
        public bool EnableCustomSpawnList;
        public List<WeightedItem> CustomSpawnList = new List<WeightedItem>();
        public bool EnableBallGlint;
        public bool IsInTrialMode;
        public bool IsInSpellstormMode;
        public bool DisableSpellCinematics;

        public int TilesPerTreasure = 15;

        /// <summary>
        /// These static lists are shared by every level instance and are not cleared here;
        /// components add and remove themselves, as MerlinBallTarget does in OnEnable and
        /// OnDisable.
        /// </summary>
        public static List<PowerupSpawner> PowerupSpawners = new List<PowerupSpawner>();
        public static List<BallSpawner> BallSpawners = new List<BallSpawner>();
        public static PlayerSpawn PlayerSpawn;
        public static TrialSpawner TrialSpawner;
        public static List<MerlinBallTarget> MerlinBallTargets = new List<MerlinBallTarget>();
        private static List<ILevelResetHandler> levelResetHandlers = new List<ILevelResetHandler>();
        private static List<ILevelStartHandler> levelStartHandlers = new List<ILevelStartHandler>();

        /// <summary>
        /// Set in OnLevelStart and decremented once per TileDestroyed event.
        /// </summary>
        private int aliveTreasureTileCount;

        public virtual void OnLevelReset() { }

        public virtual void OnLevelStart()
        {
            // Only tiles with Health above zero are counted, so tiles already broken before the
            // start do not keep the achievement from firing.
            aliveTreasureTileCount = TileMap.Tiles[TileType.DestructibleTreasure].Where(x=>(x as DestructibleTreasureTile).Health > 0).Count();
            // Integer Random.Range excludes the upper bound, so with TilesPerTreasure 15 the
            // countdown starts between 1 and 14.
            DestructibleTreasureTile.TilesUntilNextTreasure = Random.Range(1, TilesPerTreasure);
            if (ambienceSource != null)
            {
                // If the ambience is audible, it fades to zero over 2 seconds; the lambda only
                // sets the volume, so the clip keeps playing silently. It is stopped only when it
                // is already silent.
                if(ambienceSource.volume > 0f)
                {
                    StartCoroutine(Auto.Float(ambienceSource.volume, 0f, 2f, val => ambienceSource.volume = val));
                }
                else
                {
                    ambienceSource.Stop();
                }
            }
        }

        protected override void Awake()
        {
            base.Awake();
            if(LevelAmbience != null)
            {
                // The ambience goes through the music mixer group, loops, and fades in from 0 to
                // AmbienceVolume over 2 seconds.
                ambienceSource = gameObject.SetupAudioSource(AudioManager.Instance.MusicMixerGroup);
                ambienceSource.clip = LevelAmbience;
                ambienceSource.loop = true;
                ambienceSource.Play();
                StartCoroutine(Auto.Float(0f, AmbienceVolume, 2f, val =>ambienceSource.volume = val));
            }
           
        }

        void OnEnable()
        {
            DestructibleTreasureTile.TileDestroyed += OnTileDestroyed;
        }

        void OnDisable()
        {
            DestructibleTreasureTile.TileDestroyed -= OnTileDestroyed;
        }

        void OnTileDestroyed(DestructibleTreasureTile tile)
        {
            // Mathf.Repeat wraps the value into the range 0 up to TilesPerTreasure, excluding
            // TilesPerTreasure. With 15, a countdown of 5 becomes 4, and a countdown of 0 becomes
            // Repeat(-1, 15) = 14.
            DestructibleTreasureTile.TilesUntilNextTreasure =
               (int)Mathf.Repeat(DestructibleTreasureTile.TilesUntilNextTreasure - 1, TilesPerTreasure);
            aliveTreasureTileCount--;
            // Only an exact zero triggers the achievement. Later destructions push the count below
            // zero, so it fires at most once per start, and never if no living tiles were counted.
            if(aliveTreasureTileCount == 0)
            {
                AchievementManager.Instance.CompleteAchievement(AchievementID.TREASURE_HUNTERS, false);
            }
        }

        public static void AddStartHandler(ILevelStartHandler startHandler)
        {
            levelStartHandlers.Add(startHandler);
        }

        public static void RemoveStartHandler(ILevelStartHandler startHandler)
        {
            levelStartHandlers.Remove(startHandler);
        }

        public static void AddResetable(ILevelResetHandler resetHandler)
        {
            levelResetHandlers.Add(resetHandler);
        }

        public static void RemoveResetable(ILevelResetHandler resetHandler)
        {
            levelResetHandlers.Remove(resetHandler);
        }

        public static void StartLevel()
        {
            // The handlers are copied to an array, so a handler can add or remove itself during
            // its callback without breaking the enumeration.
            var startHandlers = levelStartHandlers.ToArray();
            foreach (var startHandler in startHandlers)
            {
                startHandler.OnLevelStart();
            }
            Instance.OnLevelStart();
        }

        public static void ResetLevel()
        {
            // A snapshot is taken for the same reason as in StartLevel; the Instance hook runs
            // after every handler.
            var resetHandlers = levelResetHandlers.ToArray();
            foreach (var resetHandler in resetHandlers)
            {
                resetHandler.OnLevelReset();
            }
            Instance.OnLevelReset();
        }
    }
}
