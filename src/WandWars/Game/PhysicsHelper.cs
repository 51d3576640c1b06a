/*
 * Delays coroutines until after physics has run. Callers queue a behaviour and a coroutine through
 * ExecuteAfterCollisions. FixedUpdate marks that a physics step happened, and the next Update
 * starts every queued coroutine on its own behaviour and empties the queue.
 */
using System.Collections;
using System.Collections.Generic;
using Staple;
using UnityEngine;

namespace WandWars
{
    public class PhysicsHelper : Singleton<PhysicsHelper>
    {
        /// <summary>
        /// Set in FixedUpdate and cleared in Update, so the queue is drained at most once per
        /// frame, and only in frames that had a physics step.
        /// </summary>
        private bool digest;
        private struct CoroutineData
        {
            public MonoBehaviour MonoBehaviour;

            public IEnumerator IEnumerator;
        }

        private List<CoroutineData> coroutines = new List<CoroutineData>();

        public void AddAfterCollisionDelegate(MonoBehaviour behaviour, IEnumerator coroutine)
        {
            coroutines.Add(new CoroutineData()
            {
                MonoBehaviour = behaviour,
                IEnumerator = coroutine
            });
        }

        private void Awake()
        {
            this.gameObject.name = "physics_helper";
        }

        private void FixedUpdate()
        {
            digest = true;
        }

        private void Update()
        {
            if (digest)
            {
                digest = false;
                LateFixedUpdate();
            }
        }

        private void LateFixedUpdate()
        {
            for (int i = 0; i < coroutines.Count; i++)
            {
                CoroutineData data = coroutines[i];

                // A destroyed behaviour compares equal to null in Unity, so its coroutine is
                // dropped without being started.
                if (data.MonoBehaviour != null)
                {
                    data.MonoBehaviour.StartCoroutine(data.IEnumerator);
                }
                // Removing the entry shifts the later entries down, so the index steps back to
                // read the next element at the same position.
                coroutines.Remove(data);
                i--;
            }
        }
    }

    public static class PhysicsHelperExtensions
    {
        public static void ExecuteAfterCollisions(this MonoBehaviour behaviour, IEnumerator coroutine)
        {
            Singleton<PhysicsHelper>.Instance.AddAfterCollisionDelegate(behaviour, coroutine);
        }
    }
}
