/*
 * Places a random number of beast rocks on spread-out spawn points at start and on each level
 * reset, then checks them every frame. When every active rock is lit by owners that share one
 * spell tag, it unlights them and plays a beam toward the monster spawn point. It then casts a
 * summoning spell for a random monster prefab as that owner. A one-second cooldown follows each
 * summon. Shuffle clears the active list and the cooldown, so it can safely be called again.
 */
using UnityEngine;
using Staple;
using System.Collections.Generic;
using System.Linq;

namespace WandWars {
    public class BeastRockShuffler : MonoBehaviour, ILevelResetHandler {
        public BeastRock[] BeastRocks;
        public Transform[] SpawnPoints;
        public Transform MonsterSpawnPoint;
        public List<GameObject> MonsterPrefabs;
        public GameObject CastEffect;
         
        public FloatRange NumberOfObjectsToEnable = new FloatRange(2f, 3f);
        public float CastEffectDuration = 2f;
        public float MonsterAIDifficulty = 50f;

        public float MinSpread = 5f;

        public bool DebugSpawnPoints;

        /// <summary>
        /// Counts down in Update. The frame is skipped while it is positive or while no rocks are
        /// active, and it keeps falling below zero during that time because only &gt; 0 is tested.
        /// </summary>
        private float spawnCooldown = 0f;
        private List<BeastRock> activeBeastRocks = new List<BeastRock>();

        private void Start() {
            Shuffle();
        }

        private void Awake() {
            Level.AddResetable(this);
        }

        private void OnDestroy() {
            Level.RemoveResetable(this);
        }

        private void Update() {
            if (spawnCooldown > 0 || activeBeastRocks.Count <= 0) {
                spawnCooldown -= Time.deltaTime;
                return;
            }

            var spawnMonster = true;
            BeastRock lastBeastRock = null;
            // Stops at the first unlit rock, the first lit rock with no owner, or the first tag
            // that differs from the previous rock's. Comparing each rock with its predecessor is
            // enough to require all tags to match.
            for (int i = 0; i < activeBeastRocks.Count; i++)
            {
                var beastRock = activeBeastRocks[i];
                if (beastRock.State == BeastRock.BeastRockState.Lit)
                {
                    // make sure all beast rocks are from the same owner
                    if (beastRock.SpellOwner == null)
                    {
                        spawnMonster = false;
                        break;
                    }
                    else if (lastBeastRock != null && lastBeastRock.SpellOwner.SpellTag != beastRock.SpellOwner.SpellTag)
                    {
                        spawnMonster = false;
                        break;
                    }
                }
                else
                {
                    spawnMonster = false;
                    break;
                }

                lastBeastRock = beastRock;
            }

            if (spawnMonster)
            {
                // Ends up as the owner of the last lit rock, and that owner is the one the summon
                // is cast for.
                SpellOwner spellOwner = null;
                // "pass the torch" on the beast rock to the the monster spawn point
                for (int i = 0; i < activeBeastRocks.Count; i++)
                {
                    var beastRock = activeBeastRocks[i];
                    if (beastRock.State == BeastRock.BeastRockState.Lit)
                    {
                        spellOwner = beastRock.SpellOwner;
                        // play particle effect
                        beastRock.PlayBeamEffect(MonsterSpawnPoint.position);
                        beastRock.SetState(BeastRock.BeastRockState.Unlit);
                        
                        
                    }
                }
                if (spellOwner != null)
                {
                    SummoningSpell.CastSummoningSpell(spellOwner, MonsterPrefabs.PickRandom(), CastEffect, CastEffectDuration, MonsterSpawnPoint.transform.position, MonsterAIDifficulty);
                }
                // Blocks the next check for one second so the just-unlit rocks are not evaluated
                // again immediately.
                spawnCooldown = 1f;
            }
        }

        public void Shuffle() {
            activeBeastRocks.Clear();
            spawnCooldown = 0f;
            // deactivate all and set state
            for (int i = 0; i < BeastRocks.Length; i++) {
                var beastRock = BeastRocks[i];
                beastRock.SetState(BeastRock.BeastRockState.Unlit);
                beastRock.gameObject.SetActive(false);
            }

            // Capped at the number of rocks. For example, a pick of 3 with only two rocks enables
            // at most two.
            int totalObjectsToEnable = Mathf.Min(NumberOfObjectsToEnable.PickRandomInt(), BeastRocks.Length);

            if (totalObjectsToEnable > 0) {
                var totalSpawns = new List<BeastRock>(Staple.RandomUtility.Shuffle(BeastRocks)); // select all possible spawn points, to have all spawn points available again with each shuffle.
                var spawnPoints = SpawnPoints.ToList();
                var enabledSpawnPoints = new List<Transform>();

                // Ends when enough rocks are placed or when candidate points or rocks run out. If
                // many points lie within MinSpread of each other, fewer rocks than requested are
                // placed.
                while (enabledSpawnPoints.Count < totalObjectsToEnable && spawnPoints.Count > 0 && totalSpawns.Count > 0) {
                   // select spawn from list of spawn points
                    var selectedSpawnPoint = spawnPoints.PickRandom(); 

                    // make sure there is at least MinSpread amount of distance between spawn points
                    var tooClose = false;
                    for (int j = 0; j < enabledSpawnPoints.Count; j++) {
                        var sp = enabledSpawnPoints[j];
                        // The distance check is inclusive, so a point exactly MinSpread away is
                        // also rejected.
                        if (Vector3.Distance(sp.position, selectedSpawnPoint.position) <= MinSpread) {
                            tooClose = true;
                            break;
                        }
                    }

                    // ignore spawn point if it too close
                    spawnPoints.Remove(selectedSpawnPoint);

                    if (tooClose) { 
                        continue;
                    }
                    enabledSpawnPoints.Add(selectedSpawnPoint);
                    // activate the element from the total spawns
                    var beastRock = totalSpawns[totalSpawns.Count-1];
                    beastRock.gameObject.SetActive(true);
                    beastRock.transform.position = selectedSpawnPoint.position;
                    totalSpawns.Remove(beastRock);
                    activeBeastRocks.Add(beastRock);
                }
            }
        }

        public void OnLevelReset() {
            Shuffle();
        }
    }
}
