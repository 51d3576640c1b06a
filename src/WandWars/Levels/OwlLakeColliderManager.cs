/*
 * Places a random subset of obstacle objects at random spawn points when play begins and on each
 * level reset. Every object is first deactivated and its Rigidbody2D velocity zeroed. Then a count
 * is picked from NumberOfObjectsToEnable, and objects are taken from a shuffled copy and placed at
 * random spawn points, skipping any point within MinSpread of a point already used.
 */
namespace WandWars
{
    using System.Linq;
    using System.Collections.Generic;
    using UnityEngine;
    using Staple;

    public class OwlLakeColliderManager : MonoBehaviour, ILevelResetHandler
    {
        public GameObject[] Colliders;
        public Transform[] SpawnPoints;

        public FloatRange NumberOfObjectsToEnable = new FloatRange(2, 3);

        /// <summary>
        /// Distance that spawn points must exceed from each other; a point at or within this
        /// distance of a used one is rejected.
        /// </summary>
        public float MinSpread = 3;

        public bool DebugSpawnPoints;

        void Start()
        {
            // Runs after Awake has registered for resets, so the first layout is made when play
            // begins and later ones on each reset.
            Shuffle();
        }

        void Awake()
        {
            Level.AddResetable(this);
        }

        void OnDestroy()
        {
            Level.RemoveResetable(this);
        }

        public void Shuffle()
        {
            // Reset objects:
            for (int i = 0; i < Colliders.Length; i++)
            {
                Rigidbody2D rigidbody = Colliders[i].GetComponent<Rigidbody2D>();

                if (rigidbody != null)
                {
                    // Clears any leftover motion so a reactivated obstacle starts at rest.
                    rigidbody.velocity = Vector2.zero;
                }

                Colliders[i].SetActive(false);
            }

            // A count of zero or less leaves every object inactive.
            int count = NumberOfObjectsToEnable.PickRandomInt();

            if (count > 0)
            {
                // Shuffled, then taken from the end, so each object is placed at most once.
                List<GameObject> colliders        = RandomUtility.Shuffle(Colliders).ToList();
                List<Transform> spawnPoints       = SpawnPoints.ToList();
                List<Transform> spawnPointsToUse  = new List<Transform>();

                // Ends because every pass removes one spawn point; fewer than count objects are
                // placed if points run out, are too close together, or objects run out.
                while (spawnPointsToUse.Count < count && spawnPoints.Count > 0 && colliders.Count > 0)
                {
                    Transform point = RandomUtility.PickRandom(spawnPoints);

                    bool exit = false;
                    // Example: with MinSpread 3, a candidate 2.5 units from a used point is
                    // rejected, while one 3.1 units away is accepted.
                    for (int i = 0; i < spawnPointsToUse.Count; i++)
                        if (Vector3.Distance(spawnPointsToUse[i].position, point.position) <= MinSpread)
                        {
                            exit = true;
                            break;
                        }

                    // Removed whether accepted or rejected, so a rejected point is never tried
                    // again.
                    spawnPoints.Remove(point);

                    if (exit)
                        continue;

                    spawnPointsToUse.Add(point);

                    GameObject collider = colliders[colliders.Count - 1];
                    collider.SetActive(true);
                    collider.transform.position = point.position;

                    colliders.Remove(collider);
                }
            }
        }

        // Interfaces:
        #region ILevelResetHandler
        public void OnLevelReset()
        {
            Shuffle();
        }
        #endregion
    }
}
