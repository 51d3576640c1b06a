/*
 * Transforms every tracked entity, optionally skipping those with the caster's SpellTag. Each
 * entity runs its own coroutine: it becomes an immune egg for 0.7 s and then a hex avatar, and is
 * finally restored by Unhex. The spell object destroys itself after Duration.
 */
using System.Collections;
using Staple;
using UnityEngine;

namespace WandWars
{
    public class HexSpell : Spell
    {
        public float Speed = 30.0f;
        public float Duration = 5;

        public AudioClip CastSound;

        public bool DontCastOnSelf;

        public override void Cast()
        {
            StartCoroutine(Run(Duration));
        }

        IEnumerator Run(float duration)
        {
            // The entity list is copied to an array first. Changes to the tracker during the loop
            // do not affect this pass.
            var entities = SingletonBehaviour<EntityTracker>.Instance.Entities.ToArray();
            
            foreach (var entity in entities)
            {
                if (entity != null)
                {
                    if (DontCastOnSelf && entity.SpellOwner.SpellTag == Owner.SpellTag)
                    {
                        continue;
                    }
                    // The coroutine runs on the entity itself, so the transformation continues
                    // after this spell object is destroyed.
                    entity.StartCoroutine(TransformEntityAsync(entity, duration));
                }
            }

            yield return new WaitForSeconds(duration);

            Destroy(gameObject);
        }

        IEnumerator TransformEntityAsync(GameEntity entity, float duration)
        {
            // An entity with HexResistance of 1 or more is skipped entirely. One with 0.5
            // proceeds, since 5 − 2.5 is still positive.
            if (duration - duration * entity.HexResistance <= 0)
            {
                yield break;
            }

            // Any earlier hex on this entity is stopped, so a new hex replaces it.
            entity.StopAllRoutines("hex");
            
            entity.OnHexed();

            var eggDuration = 0.7f;
            var eggAvatar = Instantiate(Game.GlobalResources.EggAvatar);
            entity.SetAvatar(eggAvatar);

            entity.StartCoroutine(Auto.ScaleFrom(eggAvatar.transform, Vector3.zero, 0.4f, EaseType.BackOut));
            entity.ActivateImmunity(eggDuration);
            yield return new WaitForSeconds(eggDuration);
            // Resistance is applied again inside TransformIntoAvatar. Worked through with duration
            // 5 and resistance 0.5: 5 − 0.7 = 4.3, and 4.3 − 2.15 leaves a 2.15 s hex.
            entity.StartRoutine("hex", TransformIntoAvatar(entity, entity.HexPrefab, duration - eggDuration));
        }

        public static IEnumerator TransformIntoAvatar(GameEntity entity, EntityAvatar avatar, float duration)
        {
            duration -= duration * entity.HexResistance;
            if (duration <= 0)
            {
                yield break;
            }
            entity.OnHexed();
            Game.GlobalResources.SmokeEffect.Spawn(entity.EffectsContainer, Vector3.zero, Quaternion.identity);
            // A null avatar falls back to the default chicken avatar.
            var avatarPrefab = avatar ?? Game.GlobalResources.DefaultChickenAvatar;
            entity.SetAvatar(Instantiate(avatarPrefab));
            entity.Avatar.Audio.Source.PlayOneShot(Game.GlobalResources.HexSounds.PickRandom());
            yield return new WaitForSeconds(duration);
            Unhex(entity);
        }

        public static void Unhex(GameEntity entity)
        {
            // A destroyed entity is skipped without error.
            if (entity != null)
            {
                entity.OnUnhexed();
                entity.SetAvatar(entity.OriginalAvatar, true);
                Game.GlobalResources.SmokeEffect.Spawn(entity.EffectsContainer, Vector3.zero, Quaternion.identity);
            }
        }
    }
}
