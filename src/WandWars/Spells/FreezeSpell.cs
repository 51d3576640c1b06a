/*
 * An expanding freeze field. The trigger grows from InitialScale to FinalScale over ScaleDuration.
 * Every GameEntity it touches whose SpellTag differs from the owner's is frozen once for a random
 * time between MinFreezeDuration and MaxFreezeDuration. The static Freeze runs the freeze as a
 * scene routine tagged per entity, so refreezing replaces the old freeze. HexHitFreezeProc uses
 * the same method.
 */
using System.Collections;
using System.Collections.Generic;
using Staple;
using UnityEngine;

namespace WandWars
{
    [RequireComponent(typeof(Rigidbody2D))]
    public class FreezeSpell : Spell
    {
        public float InitialScale;
        public float FinalScale = 5.0f;
        public float ScaleDuration = 1;
        public float MinFreezeDuration = 4;
        public float MaxFreezeDuration = 6;
        public Transform TriggerTransform;
        public ParticleSystem[] Particles;
        public GameObject DefrostEffect;

        public AudioClip FreezeSpellSound;

        List<GameObject> affectedObjects = new List<GameObject>();

        public override void Cast()
        {
            StartCoroutine(CastAsync());
        }

        IEnumerator CastAsync()
        {
            TriggerTransform.transform.localScale = Vector3.one * InitialScale;

            yield return new WaitForSeconds(0.02f);

            SingletonBehaviour<AudioSourcePool>.Instance.PlayAtPoint(FreezeSpellSound, transform.position, 1, 1, false, null, 1);
            yield return StartCoroutine(Auto.ScaleTo(TriggerTransform, Vector3.one * FinalScale, ScaleDuration));

            foreach (var ps in Particles)
            {
                // The particles are moved to the scene root and stop emitting. The ones already
                // emitted finish their lifetime instead of vanishing with the spell.
                ps.transform.SetParent(Scene.CurrentScene);
                ps.EnableEmission(false);
                ps.DestroyAfter(ps.startLifetime);
            }
            TriggerTransform.gameObject.SetActive(false);
            var deathCheckTime = 1.0f;
            while (true)
            {
                // Once the field is hidden, the spell checks every second and destroys itself when
                // none of its routines are running.
                if (!this.AnyRoutinesRunning())
                {
                    Destroy(gameObject);
                }

                yield return new WaitForSeconds(deathCheckTime);
            }
        }

        void OnTriggerEnter2D(Collider2D col)
        {
            // affectedObjects limits each object to one freeze per cast, even if the trigger
            // touches it again while expanding.
            if (affectedObjects.Contains(col.gameObject))
            {
                return;
            }
            var entity = col.GetComponent<GameEntity>();
            if (entity != null && entity.SpellOwner.SpellTag != Owner.SpellTag)
            {
                Freeze(entity, MinFreezeDuration, MaxFreezeDuration);
                affectedObjects.Add(col.gameObject);
            }
        }

        public static void Freeze(GameEntity entity, float minTime, float maxTime)
        {
            // The tag comes from the entity's hash code, so repeated calls for the same entity use
            // the same tag. StopAllRoutines then cancels that entity's earlier freeze.
            var routineTag = entity.GetHashCode().ToString();
           
            Scene.CurrentScene.StopAllRoutines(routineTag);

            // A stopped routine never reaches its cleanup. The leftover freeze effect is therefore
            // found by name and recycled here before the new routine spawns its own.
            var existingEffect = entity.EffectsContainer.FindChild(Game.GlobalResources.FreezePlayerEffect.name);
          
            if (existingEffect != null)
            {
                var previousFreezeEffect = existingEffect.gameObject;
                previousFreezeEffect.Recycle();
            }

            Scene.CurrentScene.StartRoutine(routineTag, FreezeEntityAsync(entity, minTime, maxTime));
        }

        static IEnumerator FreezeEntityAsync(GameEntity entity, float minTime, float maxTime)
        {
            var effect = Game.GlobalResources.FreezePlayerEffect.Spawn(entity.EffectsContainer, entity.Feet.localPosition);
            entity.SpeedBuff = -1;
            entity.OnFrozen();

            // The freeze time is random in the range. With 4 and 6 it falls between 4 and 6
            // seconds, and equal bounds give exactly that value.
            var duration = Random.Range(minTime, maxTime);
            // The countdown also ends early when the entity is destroyed or deactivated.
            while (entity != null && entity.gameObject.activeInHierarchy && duration > 0)
            {
                duration -= Time.deltaTime;
                yield return null;
            }
            if (entity != null)
            {
               entity.SpeedBuff = 0;
                entity.OnUnfrozen();
                // The defrost effect appears only if the entity is still active. The freeze effect
                // is recycled in every case.
                if (entity.gameObject.activeInHierarchy)
                {
                    Game.GlobalResources.DefrostEffect.Spawn(entity.transform.position);
                }
            }
            effect.Recycle();
        }


        void OnDrawGizmosSelected()
        {
            // The editor draws a wire sphere whose radius is FinalScale.
            Gizmos.DrawWireSphere(transform.position, FinalScale);
        }


    }
}
