using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace WandWars.Tests
{
    // The throne room that the black mage's Reverse Spellstorm is fought in: the arena with a CutsceneLevel whose spawns
    // for two, three and four are one cutscene spawn, the throne above and the three challengers below.
    public static partial class TestScene
    {
        /// <summary>The throne room registered under its level name, "Cutscene_Throne" (after Boot).</summary>
        public static void RegisterThroneRoom()
        {
            SceneManager.SetContent("Cutscene_Throne", ThroneRoom);
        }

        private static void ThroneRoom()
        {
            BuildArena("Cutscene_Throne");
            // The cast needs BuildArena to have added a CutsceneLevel, which a name starting with
            // "Cutscene" gets.
            var level = (CutsceneLevel)Level.Instance;
            PlayerSpawn arenaSpawn = Object.FindObjectOfType<PlayerSpawn>();
            GameObject go = Node("ThroneSpawns", level);
            // Inactive until its points exist and its fields are copied, so the PlayerSpawn added
            // below wakes fully set.
            go.SetActive(false);
            // The first point is the throne above the middle, then the three challengers below.
            foreach (Vector3 at in new[] { new Vector3(0f, 3f), new Vector3(-3f, -2f), new Vector3(0f, -3f), new Vector3(3f, -2f) })
            {
                var point = Node<PlayerSpawnPoint>("ThroneSpawnPoint", go);
                point.transform.localPosition = at;
                // Points right of the middle face left. The rest, x 0 included, face right.
                point.FacingDirection = at.x > 0f ? FacingDirection.Left : FacingDirection.Right;
            }
            var spawn = go.AddComponent<PlayerSpawn>();
            spawn.IsCutsceneSpawner = true;
            // Borrows the arena's spawn effects so both spawns use the same prefabs.
            spawn.SpawnEffect = arenaSpawn.SpawnEffect;
            spawn.DustPrefab = arenaSpawn.DustPrefab;
            spawn.CharacterShowDelay = arenaSpawn.CharacterShowDelay;
            go.SetActive(true);
            level.PlayerSpawnsTwo = level.PlayerSpawnsThree = level.PlayerSpawnsFour = spawn;
        }
    }
}
