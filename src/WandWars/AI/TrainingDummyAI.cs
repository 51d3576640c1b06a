/*
 * Makes a training dummy wander the level without end. After a one-second delay it asks the
 * Pathfinding singleton for a random path from its collider centre. When the goal is reached
 * exactly, it walks each path point in turn, one frame at a time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace WandWars
{
    public class TrainingDummyAI : MonoBehaviour
    {
        #region Members
        private ICharacterActor actor;
        private PlayerController playerController;
        #endregion

        #region Unity
        private void Awake()
        {
            actor = GetComponent<ICharacterActor>();
            playerController = GetComponent<PlayerController>();
        }

        private void OnEnable()
        {
            StartCoroutine(Run());
        }
        #endregion

        #region Methods
        private IEnumerator Run()
        {
            yield return new WaitForSeconds(1f);
            while (true)
            {
                var result = SingletonBehaviour<Pathfinding>.Instance.FindRandomPath(playerPos);
                // Results other than GoalFound are dropped, and a new random path is requested on
                // the next frame.
                if (result.ResultType == PathfindingResultType.GoalFound)
                {
                    var pathCount = result.Path.Count;
                    for (int i = 0; i < pathCount; i++)
                    {
                        var point = result.Path[i];
                        // A point counts as reached once the collider centre is within
                        // NodeReachedThreshold (0.5) of it. The move direction is recomputed every
                        // frame until then.
                        while (Vector2.Distance(point, playerPos) > Pathfinding.NodeReachedThreshold)
                        {
                            actor.Move(transform.GetDirection2D(point));
                            yield return null;
                        }
                    }
                }
                yield return null;
            }
        }

        /// <summary>
        /// Collider centre of the attached PlayerController. It is the start point for path
        /// requests and the position used in distance checks.
        /// </summary>
        private Vector3 playerPos { get { return playerController.ColliderCenter; } }
        #endregion
    }
}
