/*
 * Puts a ball in the level at this object's position. On enable the spawner registers itself with
 * `Level` as a start handler and in `Level.BallSpawners`, and on disable it removes itself from
 * both. At level start it spawns automatically unless `ManualSpawning` is set, in which case
 * another caller must invoke `Spawn`. In the editor a blue sphere gizmo marks where the spawner
 * sits.
 */
using Staple;
using UnityEngine;

namespace WandWars
{
    public class BallSpawner : MonoBehaviour, ILevelStartHandler
    {
        public bool ManualSpawning;
        public AudioClip AdditionalSpawningSound;

        private void OnEnable()
        {
            Level.AddStartHandler(this);
            Level.BallSpawners.Add(this);
        }

        private void OnDisable()
        {
            Level.RemoveStartHandler(this);
            Level.BallSpawners.Remove(this);
        }

        public void OnLevelStart()
        {
            if (!ManualSpawning)
            {
                Spawn();
            }
        }

        /// <summary>
        /// Plays the shared spawn effect, instantiates the global ball prefab, and plays
        /// `AdditionalSpawningSound` through the pooled audio source, all at this transform's
        /// position with no rotation.
        /// </summary>
        public void Spawn()
        {
            Game.GlobalResources.BallSpawnEffect.Spawn(transform.position, Quaternion.identity);
            Scene.InstantiateInScene<Ball>(Game.GlobalResources.BallPrefab, transform.position, Quaternion.identity);
            SingletonBehaviour<AudioSourcePool>.Instance.PlayAtPoint(AdditionalSpawningSound, transform.position);
        }

        private void OnDrawGizmos()
        {
            Gizmos.color = Color.blue;
            Gizmos.DrawSphere(transform.position, 0.4f);
        }
    }
}
