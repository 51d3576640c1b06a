/*
 * Turns the caster's player into a temporary entity spawned from EntityPrefab, then turns it back.
 * Cast starts a coroutine that clears any running hex, hides the player, and hands its spells and
 * player tracking to the new entity. It then shows a transformation avatar under immunity and runs
 * a countdown for Duration seconds before UnTransform swaps everything back and destroys the new
 * entity. The coroutine and both teardown paths share the oldEntity and newEntity fields. If the
 * new entity is despawned early, OnBeforeDespawned destroys the hidden player and this spell
 * instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Staple;

namespace WandWars
{
    public class TransformationSpell : Spell
    {
        public EntityAvatar TransformationAvatar;
        [UnityEngine.Serialization.FormerlySerializedAs("PacmanEntity")]
        public GameEntity EntityPrefab;
        public TransformationSpellTimer TimerPrefab;
        public AudioClip SpellSound;
        public float TransformationDuration = 0.7f;
        public float Duration = 7f;
        public float TimerYOffset = 1.5f;

        public Action SpellEnded;

        PlayerController oldEntity;
        GameEntity newEntity;

        public override void Cast()
        {
            StartCoroutine(CastAsync());
        }

        IEnumerator CastAsync()
        {
            oldEntity = Owner.Entity as PlayerController;

            // Any active hex is stopped and undone first, so the player is not left hexed while it
            // is hidden.
            if (oldEntity.AnyRoutinesRunning("hex"))
            {
                oldEntity.StopAllRoutines("hex");
                HexSpell.Unhex(oldEntity);
            }

            SingletonBehaviour<AudioSourcePool>.Instance.PlayAtPoint(SpellSound, transform.position);

            oldEntity.OnTransformed();

            newEntity = Scene.InstantiateInScene(EntityPrefab, oldEntity.transform.position, Quaternion.identity);
            // Parenting this spell to the new entity means that destroying the entity also
            // destroys this object.
            transform.SetParent(newEntity.transform);
            newEntity.BecomeAMinionOf(oldEntity);

            var children = oldEntity.SpellsContainer.GetAllChildren();

            // Every spell under the player's container moves to the new entity, so the entity
            // keeps those spells while transformed.
            foreach (var child in children)
            {
                var spell = child.GetComponent<Spell>();
                spell.Owner = newEntity.SpellOwner;
                spell.transform.SetParent(newEntity.SpellsContainer);
            }

            // The player is deactivated rather than destroyed, so UnTransform can restore it
            // later.
            oldEntity.gameObject.SetActive(false);

            // An early despawn of the new entity goes through OnBeforeDespawned, not UnTransform.
            newEntity.BeforeDespawned += OnBeforeDespawned;
            newEntity.HexPrefab = oldEntity.HexPrefab;

            oldEntity.Player.AddEntity(newEntity);
            newEntity.Player.RemoveEntity(oldEntity); 

            var avatar = Instantiate(TransformationAvatar);
            newEntity.SetAvatar(avatar, false);

            newEntity.StartCoroutine(avatar.transform.ScaleFrom(Vector3.zero, 0.4f, EaseType.BackOut));

            newEntity.ActivateImmunity(TransformationDuration);

            // For TransformationDuration (0.7 s by default), the transformation avatar shows and
            // the entity is immune; after that the entity's own avatar returns.
            yield return new WaitForSeconds(TransformationDuration);

            newEntity.SetAvatar(newEntity.OriginalAvatar, true);

            var timer = newEntity.InstantiateAndParent(TimerPrefab, new Vector3(0, TimerYOffset, 0), null);
            timer.SetTimeLeft(Duration);

            float time = 0;

            // Time accumulates per frame, so with Duration 7 the loop ends on the first frame
            // after 7 seconds have passed.
            while (time < Duration)
            {
                time += Time.deltaTime;
                yield return null;
            }

            UnTransform();
        }

        void OnBeforeDespawned(GameEntity entity)
        {
            // The handler unsubscribes itself, and it destroys the player because that object was
            // only deactivated.
            newEntity.BeforeDespawned -= OnBeforeDespawned;
            if (oldEntity != null)
                Destroy(oldEntity.gameObject);
            
            Destroy(gameObject);
        }

        void UnTransform()
        {
            // Unsubscribing first keeps OnBeforeDespawned from running for this entity once the
            // swap back begins.
            newEntity.BeforeDespawned -= OnBeforeDespawned;
            
            if (oldEntity != null)
            {
                // The restored player reappears where the transformed entity stood.
                oldEntity.transform.position = newEntity.transform.position;
                newEntity.Player.TrackAlreadySetupEntity(oldEntity);
                oldEntity.Player.RemoveEntity(newEntity);
                oldEntity.gameObject.SetActive(true);

                foreach (var child in newEntity.SpellsContainer.GetAllChildren())
                {
                    var spell = child.GetComponent<Spell>();
                    spell.Owner = oldEntity.SpellOwner;
                    spell.transform.SetParent(oldEntity.SpellsContainer);
                }

                Game.GlobalResources.SmokeEffect.Spawn(oldEntity.EffectsContainer, Vector3.zero);
            }

            // SpellEnded is raised before the new entity, and with it this spell, is destroyed.
            if(SpellEnded != null)
                SpellEnded();

            Destroy(newEntity.gameObject);
        }
    }
}
