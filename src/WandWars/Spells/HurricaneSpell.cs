/*
 * A spell object that follows its caster. Cast reparents Effector onto the caster's transform, and
 * FixedUpdate smoothly moves the spell toward the caster. When the caster's transform disappears,
 * it raises OnCasterNotPresent once and destroys itself after DieAfter seconds.
 */
using Staple;
using UnityEngine.Events;
using UnityEngine;
using System;
using UnityEngine.EventSystems;

namespace WandWars
{
    public class HurricaneSpell : Spell
    {
        public UnityEvent OnCasterNotPresent;
        public float DieAfter = 4;
        public Transform Effector;
        public float FollowSmoothDamp = 0.1f;
        
        [NonSerialized]
        public Transform Target;

        bool cast;
        bool casterDied;
        Vector3 velocity;
        Vector3 targetPosition;

        public override void Cast()
        {
            cast = true;
            Target = Caster.transform;
            targetPosition = Target.position;
            // Effector is placed on the caster at its origin, so it moves with the caster directly
            // rather than through smoothing.
            Effector.SetParent(Target);
            Effector.localPosition = Vector3.zero;
        }

        void FixedUpdate()
		{
            if (cast && !casterDied)
            {
                if (Target == null)
                {
                    OnCasterNotPresent.Invoke();
                    // casterDied makes the event and the destroy timer fire only once.
                    casterDied = true;
                    this.ExecuteAfter(DieAfter, () => Destroy(gameObject));
                }
                else
                {
                    targetPosition = Target.position;
                }

                // After the caster is gone, the spell keeps easing toward the last recorded
                // position until it is destroyed.
                transform.position = Vector3.SmoothDamp(transform.position, targetPosition, ref velocity, FollowSmoothDamp);
            }
        }
	}
}
