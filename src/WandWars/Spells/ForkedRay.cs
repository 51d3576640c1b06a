/*
 * An ultimate spell of rays arranged evenly around the caster. Cast clones the first trigger
 * ExtraBeamCount times, spreads all of them around the circle and routes their trigger-stay events
 * to OnTriggerStay2D. It also colours them, makes them ignore the owner's colliders and then hands
 * off to base.Cast. SpellLifeCycle then runs a timed sequence that shows a blinking warning,
 * rotates the rays and enables their colliders only during the damage phase. It ends by shrinking
 * the warning effect.
 */
using System.Collections;
using System.Collections.Generic;
using Staple;
using Staple.Effects;
using UnityEngine;

namespace WandWars
{
    public class ForkedRay : UltimateSpell
    {
        public Transform PreDamageEffect;
        public List<BoxCollider2D> Triggers;

        public int ExtraBeamCount { get; set; }

        SimpleAnimation[] simpleAnimations;

        float activationTime = 0.3f;
        float activationPauseTime = 0.5f;
        float animationStopTime = 0.95f;
        float damageTime = 1.9f;
        float recoveryTime = 0.2f;

        void Awake()
        {
            // The total is 0.3 + 0.5 + 1.9 + 0.2 = 2.9 seconds. That figure also sets the camera
            // shake and rotation length in SpellLifeCycle.
            CastDuration = activationTime + activationPauseTime + damageTime + recoveryTime;
        }

        public override void Cast()
        {   
            // Triggers must hold at least one collider. The first one is both the clone template
            // and the ray left at angle 0.
            var prefab = Triggers[0];
            for (int i = 0; i < ExtraBeamCount; i++)
            {
                Triggers.Add(transform.InstantiateAndParent(prefab));
            }

            var angle = 0.0f;
            // An example: ExtraBeamCount 2 gives 3 triggers and a 120-degree slice. Triggers 1 and
            // 2 end up at 120 and 240 degrees, and trigger 0 keeps its original rotation.
            var slice = 360.0f / Triggers.Count;
            for (int i = 1; i < Triggers.Count; i++)
            {
                angle += slice;
                var col = Triggers[i];
         
                col.transform.rotation = Quaternion.Euler(new Vector3(0, 0, angle));
                // Each rotated ray is also shifted by the vector DegToVector2 returns for its
                // angle.
                col.transform.position += Staple.MathUtils.DegToVector2(angle).ToVector3();
             
            }

            for (int i = 0; i < Triggers.Count; i++)
            {            
                var helper = Triggers[i].gameObject.AddComponent<TriggerHelper>();
                helper.TriggerStay += OnTriggerStay2D;
            }

            simpleAnimations = GetComponentsInChildren<SimpleAnimation>();
            // Die runs when the first animation completes. The Die override unsubscribes it, so a
            // later completion does not call Die again.
            simpleAnimations[0].AnimationComplete += Die;

            // The colliders start disabled. SpellLifeCycle enables them only after the activation
            // pause.
            ToggleBoxColliders(Triggers, false);
            
            IgnoreOwnerColliders(true, Triggers);

            foreach (var col in Triggers)
            {
                var sprite = col.GetComponent<SpriteRenderer>();
                sprite.color = Owner.Color;
                if (Owner.Color == Color.white)
                {
                    // For white owners, the material's _Saturation is also set to −0.2.
                    sprite.material.SetFloat("_Saturation", -0.2f);
                }
            }

            base.Cast();
        }

        protected override IEnumerator SpellLifeCycle()
        {
            CameraController.Camera.Shake(0.7f, CastDuration, Vector2.zero, false, 40f);

            transform.rotation = Random.insideUnitCircle.ToZQuaternion();

            // The target rotation is the random start angle plus or minus 70 degrees. RotateTo
            // sweeps there over the whole CastDuration.
            float targetRotation = transform.rotation.eulerAngles.z + 70 * RandomUtility.Sign();

            var circleSprite = PreDamageEffect.GetComponent<SpriteRenderer>();

            // The warning blinks for at least 0.5 s, even if CastDuration were shorter.
            circleSprite.BlinkColor(0.05f, Color.black.Clear(), Color.black, Mathf.Max(CastDuration, 0.5f));

            StartCoroutine(Auto.ScaleFrom(PreDamageEffect, Vector3.zero, 0.3f, EaseType.Linear));
            yield return new WaitForSeconds(activationTime);
            StartCoroutine(Auto.RotateTo(transform, Quaternion.Euler(new Vector3(0, 0, targetRotation)), CastDuration));
            for (int i = 0; i < simpleAnimations.Length; i++)
            {
                simpleAnimations[i].Pause();
            }
            yield return new WaitForSeconds(activationPauseTime);
            for (int i = 0; i < simpleAnimations.Length; i++)
            {
                simpleAnimations[i].Play();
            }
            // The colliders stay on for 0.95 s of playing, then 0.95 s paused (1.9 − 0.95), then
            // 0.25 s more. That is 2.15 s in total before they are switched off.
            ToggleBoxColliders(Triggers, true);
            yield return new WaitForSeconds(animationStopTime);
            for (int i = 0; i < simpleAnimations.Length; i++)
            {
                simpleAnimations[i].Pause();
            }
            yield return new WaitForSeconds(damageTime - animationStopTime);

            for (int i = 0; i < simpleAnimations.Length; i++)
            {
                simpleAnimations[i].Play();
            }
            yield return new WaitForSeconds(0.25f);
            ToggleBoxColliders(Triggers, false);

            DisableMuzzle();

            IgnoreOwnerColliders(false, Triggers);

            // The lifecycle waits for the warning circle to finish shrinking.
            yield return StartCoroutine(Auto.ScaleTo(PreDamageEffect, Vector3.zero, 0.5f, EaseType.BackIn));
        }

        void ToggleBoxColliders(List<BoxCollider2D> colliders, bool value)
        {
            for (int i = 0; i < colliders.Count; i++)
            {
                colliders[i].enabled = value;
            }
        }

        protected override void Die()
        {
            simpleAnimations[0].AnimationComplete -= Die;
            base.Die();
        }
    }
}
