using System.Linq;
using Staple;
using UnityEngine;

namespace WandWars.Tests
{
    // Eggnarok's arenas: the hen hunt's chicken spawner, with the chicken and its spawn effect (its points off the lines
    // between the players' spawn points).
    public static partial class TestScene
    {
        private static void ChickenSpawner(GameObject root)
        {
            var spawner = Node<TimedPrefabSpawner>("ChickenSpawner", root);
            spawner.Prefabs = new[] { Cached("Chicken", () => EntityPrefab<Chicken>("chicken").gameObject) };
            spawner.SpawnEffectPrefab = new[] { Cached("ChickenSpawnEffect", () => Effect<SimpleAnimation>("ChickenSpawnEffect").gameObject) };
            // The two points are made as the spawner's children, at (-5, -5) and (5, -5) from it,
            // so they move with it.
            spawner.SpawnPoints = new[] { new Vector3(-5f, -5f), new Vector3(5f, -5f) }.Select(at =>
            {
                Transform point = Node("ChickenPoint", spawner).transform;
                point.localPosition = at;
                return point;
            }).ToArray();
            spawner.StartDelay = 2f;
            spawner.SpawnInterval = new FloatRange(2f, 4f);
            spawner.MaxObjectAtAtime = 3;
        }
    }
}
