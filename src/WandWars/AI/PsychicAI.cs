/*
 * Drives a computer-controlled Psychic through three coroutines that run side by side from
 * OnEnable. AcquireTarget polls the EntityTracker for an active entity on another spell team and
 * stores it in currentTarget. Run and Shoot read that shared field: Run wanders along random paths
 * while a target exists, and Shoot aims and casts ability one at it. Shoot and Run hold off until
 * PlayerInput.Enabled first turns true. AcquireTarget does not wait, so a target can already be
 * chosen when input opens.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Staple;

namespace WandWars
{
    public class PsychicAI : MonoBehaviour
    {
        #region Properties
        /// <summary>
        /// Used as a 0..1 blend. Shoot passes it to Vector3.Lerp, which clamps to that range, and
        /// samples fireInterval at 1 - Difficulty.
        /// </summary>
        public float Difficulty { get; set; }
        #endregion

        #region Members
        private ICharacterActor actor;
        private GameEntity currentTarget;
        private Psychic psychic;
        private AIPathingAgent pathingAgent;

        /// <summary>
        /// Range for the extra delay added after each shot, on top of the Psychic's cast time and
        /// recovery. Shoot samples it with Difficulty.
        /// </summary>
        private FloatRange fireInterval = new FloatRange(0.05f, 2.0f);
        /// <summary>
        /// Seconds between AcquireTarget checks. A single WaitForSeconds is built from it once, so
        /// changing it after OnEnable has no effect until the coroutine restarts.
        /// </summary>
        private float targetCheckFrequency = 0.3f;
        #endregion

        #region Unity
        private void Awake()
        {
            actor = GetComponent<ICharacterActor>();
            psychic = GetComponent<Psychic>();
            pathingAgent = this.GetOrAddComponent<AIPathingAgent>();
            // The agent reads the transform position as its own location. Run depends on this
            // setup having been done in Awake.
            pathingAgent.Configure(actor, () => transform.position);
        }
        private void OnEnable()
        {
            // All three loops run at once and share currentTarget. Only AcquireTarget writes it.
            StartCoroutine(AcquireTarget());
            StartCoroutine(Run());
            StartCoroutine(Shoot());
        }
        #endregion

        #region Methods
        private IEnumerator Shoot()
        {
            while (!PlayerInput.Enabled)
            {
                yield return null;
            }

            while (true)
            {
                // Input can be switched off again mid-match. Shoot then stalls here without
                // casting, even though the first gate has already passed.
                while (!PlayerInput.Enabled)
                {
                    yield return null;
                }


                // When already casting or without a target, only the single-frame yield at the end
                // of the loop runs, so the check repeats every frame.
                if (!psychic.Casting && currentTarget != null)
                {
                    var targetPos = SingletonBehaviour<EntityTracker>.Instance.GetPredictedPosition(currentTarget);
                    if (targetPos != null)
                    {
                        // The aim point blends the target's current collider centre with its
                        // predicted position. For example, Difficulty 0.5 with centre (0,0) and
                        // prediction (2,0) aims at (1,0).
                        var pos = Vector3.Lerp(currentTarget.ColliderCenter, targetPos.Value,Difficulty);
                        var direction = psychic.ShootPosition.GetDirection2D(pos);
                        actor.Move(direction);
                        actor.AbilityOne();
                    }

                    // The wait happens even when no predicted position was returned and nothing
                    // was cast.
                    yield return new WaitForSeconds(psychic.CastTime + psychic.CastRecovery + fireInterval.Lerp(1f - Difficulty));
                }
                yield return null;
            }
        }

        private IEnumerator Run()
        {
            while (!PlayerInput.Enabled)
            {
                yield return null;
            }
            while (true)
            {
                // Wandering only starts while a target exists. Once a path is found, it is
                // followed to the end before currentTarget is checked again.
                if (currentTarget != null && pathingAgent.FindRandomPath())
                {
                    while (pathingAgent.MoveOnPath())
                    {
                        yield return null;
                    }
                }
                yield return null;
            }
        }
        private IEnumerator AcquireTarget()
        {
            var waitFor = new WaitForSeconds(targetCheckFrequency);
            while (true)
            {
                yield return waitFor;
                // Keeps the current target until it is cleared or its GameObject goes inactive,
                // then scans the whole tracker list again.
                if (currentTarget == null || !currentTarget.gameObject.activeInHierarchy)
                {
                    currentTarget = null;

                    for (int i = 0; i < SingletonBehaviour<EntityTracker>.Instance.Entities.Count; i++)
                    {
                        var targetEntity = SingletonBehaviour<EntityTracker>.Instance.Entities[i];

                        
                        // Your target must be active + not on your team
                        if (targetEntity.gameObject.activeInHierarchy && targetEntity.SpellOwner.SpellTag != psychic.SpellOwner.SpellTag)
                        {
                            // The loop does not break, so the last qualifying entity in the
                            // tracker list becomes the target.
                            currentTarget = targetEntity;
                        }
                    }
                }
            }
        }
        #endregion
    }
}
