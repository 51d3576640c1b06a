/*
 * Drives a boss-controlled player through three coroutines, started on enable, that run side by
 * side and share the chosen target and the PlayerController. One patrols back and forth along the
 * BubbleBoss waypoints. Another picks a random entity on a different side every half second while
 * no target is held. The third fires the Ultimate powerup at that target after a delay, aiming
 * ahead towards its predicted position by an amount set by Difficulty.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Staple;

namespace WandWars
{
    public class BubbleBossAI : MonoBehaviour
    {
        /// <summary>
        /// Seconds to wait after an Ultimate is found in the inventory before it is used.
        /// </summary>
        public float CastDelay = 2;

        /// <summary>
        /// Blend used when aiming, from the target's current centre at 0 to its predicted position
        /// at 1.
        /// </summary>
        public float Difficulty = 0.5f;

        /// <summary>
        /// Switches to CastingUltimate only for the single frame between the delay and the cast.
        /// </summary>
        public AIState State;

        private GameEntity targetEntity;

        private PlayerController playerController;

        public enum AIState
        {
            Idle,
            CastingUltimate
        }

        private void Awake()
        {
            playerController = GetComponent<PlayerController>();
        }

        private void OnEnable()
        {
            StartCoroutine(Run());
            StartCoroutine(FindEntityTarget());
            StartCoroutine(CastingUltimate());
        }

        /// <summary>
        /// Index of the waypoint currently being walked to; it moves by the patrol direction each
        /// time a point is reached.
        /// </summary>
        private int wayPointsIndex;

        private IEnumerator Run()
        {
            WayPointProvider wayPointProvider = null;
            // Polls once per frame until a BubbleBoss waypoint provider has been registered.
            while (wayPointProvider == null)
            {
                WayPointProvider.All.TryGetValue(WayPointType.BubbleBoss, out wayPointProvider);
                yield return null;
            }
            var points = wayPointProvider.WayPoints;
            var minDistance = float.PositiveInfinity;
            var closest = 0;
            // The patrol starts at the nearest waypoint rather than the first one.
            for (int i = 0; i < points.Length; i++)
            {
                var distance = Vector3.Distance(points[i].transform.position, transform.position);
                if (distance < minDistance)
                {
                    minDistance = distance;
                    closest = i;
                }
            }

            wayPointsIndex = closest;

            var direction = (int)RandomUtility.Sign();
            while (true)
            {
                var nextPoint = points[wayPointsIndex];
                // Calls Move every frame until the collider centre is within 0.5 units of the
                // waypoint.
                while (Vector2.Distance(nextPoint.transform.position, GetPlayerPosition()) > 0.5f)
                {
                    playerController.Move(MathExtensions.GetDirection2D(GetPlayerPosition(), nextPoint.transform.position));
                    yield return null;
                }
                wayPointsIndex += direction;
                // The patrol turns back at each end: with 4 points and index 3 moving up, index 4
                // is out of range, so the direction flips and the index returns to 3. That point
                // is already reached, so the boss then heads to 2.
                if (wayPointsIndex >= points.Length || wayPointsIndex < 0)
                {
                    direction *= -1;
                    wayPointsIndex += direction;
                }
            }
        }

        private IEnumerator CastingUltimate()
        {
            while (true)
            {
                if (targetEntity != null)
                {
                    // While a target exists, this lookup repeats every frame, and nothing happens
                    // until an Ultimate is in the inventory.
                    var powerup = playerController.Inventory.GetPowerup(PowerupType.Ultimate);

                    if (powerup != null)
                    {
                        yield return new WaitForSeconds(CastDelay);
                        State = AIState.CastingUltimate;
                        yield return null;

                        // A player-aimed powerup is pointed by calling Move with the aim direction
                        // just before the cast; the target is checked again because it may have
                        // been lost during the delay.
                        if (powerup.PowerupUseType == PowerupUseType.PlayerAimed && targetEntity != null)
                        {
                            playerController.Move(targetEntityDirection);
                        }

                        playerController.AbilityTwo();

                        State = AIState.Idle;

                    }

                }

                yield return null;
            }
        }

        private IEnumerator FindEntityTarget()
        {
            var waitFor = new WaitForSeconds(0.5f);
            var entities = new List<GameEntity>();
            while (true)
            {
                // Searches only while no target is held; once chosen, a target is kept until it
                // becomes null.
                if (targetEntity == null && EntityTracker.Instance.Entities.Count > 1)
                {
                    for (int i = 0; i < EntityTracker.Instance.Entities.Count; i++)
                    {
                        var entity = EntityTracker.Instance.Entities[i];

                        // Entities that share this player's spell tag are skipped, so only other
                        // sides are candidates.
                        if (entity.SpellOwner.SpellTag != playerController.SpellOwner.SpellTag)
                        {
                            entities.Add(entity);
                        }
                    }

                    if (entities.Count > 0)
                        targetEntity = RandomUtility.PickRandom(entities);
                }
                // The candidate list is reused on every pass and emptied each time.
                entities.Clear();
                yield return waitFor;
            }
        }

        private Vector2 targetEntityDirection
        {
            get
            {
                // With no prediction the aim goes straight at the target's centre; otherwise, with
                // Difficulty 0.5, the aim point lies halfway between the centre and the
                // prediction.
                var targetPos = EntityTracker.Instance.GetPredictedPosition(targetEntity);

                if (targetPos == null)
                    return MathExtensions.GetDirection2D(GetPlayerPosition(), targetEntity.ColliderCenter);

                return MathExtensions.GetDirection2D(GetPlayerPosition(),
                    Vector3.Lerp(targetEntity.ColliderCenter, targetPos.Value, Difficulty));
            }
        }

        private Vector3 GetPlayerPosition() { return playerController.ColliderCenter; }

    }
}
