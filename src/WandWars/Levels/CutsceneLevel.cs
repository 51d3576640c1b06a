/*
 * A level that adds three more player spawn fields.
 */
using UnityEngine;

namespace WandWars {
    public class CutsceneLevel : Level {
        public PlayerSpawn PlayerSpawnsTwo;
        public PlayerSpawn PlayerSpawnsThree;
        public PlayerSpawn PlayerSpawnsFour;
    }
}
