/*
 * Runs a repeating blizzard event once the level starts. After a random wait it plays audio, turns
 * on storm particles, fades in a blue vignette and, after an anticipation delay, spawns and casts
 * a spell. It then fades out, runs the northern lights for a while, and waits again. Every step
 * runs in coroutines on this object, and the spell field is shared with Stop so that a level reset
 * can destroy a spell cast during a running blizzard.
 */
using Staple;
namespace WandWars
{
    using UnityEngine;
    using System.Collections;
    using Staple.Effects;

    public class OwlLakeBlizzard : MonoBehaviour, ILevelResetHandler, ILevelStartHandler
    {
        public Spell Spell;

        public ParticleSystem[]  StormParticles;
        public NorthernLights NorthernLights;
        public AudioSourcePoolPlayer AudioPlayer;
        public SpriteRenderer BlueVignetteSprite;

        public FloatRange FirstBlizzardInterval = new FloatRange(10, 13);
        public FloatRange BlizzardInterval     = new FloatRange(5, 5);

        public float AnticipationDuration     = 2;
        public float BlizzardDuration         = 2;
        public float NorthernLightsDelay      = 4;
        public float NorthernLightsDuration   = 10;

        public float VignetteFadeInTime = 0.7f;
        public float VignetteFadeOutTime = 1.0f;

        // Main fields
        Spell spell;
        /// <summary>
        /// The full-alpha colour the vignette fades in to, captured in Awake before the sprite is
        /// made transparent.
        /// </summary>
        Color originalVignetteColor;
        /// <summary>
        /// One SpellOwner reused for every cast.
        /// </summary>
        SpellOwner owner = new SpellOwner();

        // Methods:
        void Awake()
        {
            Level.AddStartHandler(this);
            Level.AddResetable(this);

            // Must be read before the next line zeroes the alpha, or the fade-in target would be
            // transparent.
            originalVignetteColor = BlueVignetteSprite.color;
            BlueVignetteSprite.color = originalVignetteColor.Alpha(0);
            BlueVignetteSprite.gameObject.SetActive(false);
        }

        void OnDestroy()
        {
            Level.RemoveStartHandler(this);
            Level.RemoveResetable(this);
        }

        public void StartBlizzard()
        {
            // Stops any running loop first, so calling this again restarts the cycle instead of
            // running two in parallel.
            StopAllCoroutines();
            StartCoroutine(StartBlizzardAsync());
        }

        IEnumerator StartBlizzardAsync()
        {
            bool first = true;
            while (true)
            {
                // The interval counts from the end of the previous blizzard. With the defaults,
                // the first blizzard comes after 10 to 13 s, and each one takes 2 + 2 + 4 + 10 =
                // 18 s, so later ones start 23 s apart.
                yield return new WaitForSeconds(first ? FirstBlizzardInterval.PickRandom() : BlizzardInterval.PickRandom());

                yield return StartCoroutine(BlizzardAsync());

                first = false;
            }
        }

        IEnumerator BlizzardAsync()
        {
            AudioPlayer.Play();

            EnableParticles(true);
            BlueVignetteSprite.gameObject.SetActive(true);
            // The fade runs alongside the anticipation wait instead of being awaited.
            StartCoroutine(RendererRoutines.ColorLerpRoutine(BlueVignetteSprite, originalVignetteColor, VignetteFadeInTime));

            yield return new WaitForSeconds(AnticipationDuration);

            // Kept in a field so Stop can destroy it while the blizzard is running.
            spell = Staple.Scene.InstantiateInScene<Spell>(Spell);
            owner.Color = Color.blue;
            spell.Owner = owner;
            spell.Direction = Vector2.right;
            spell.Cast();

            yield return new WaitForSeconds(BlizzardDuration);

            StartCoroutine(RendererRoutines.ColorLerpRoutine(BlueVignetteSprite, originalVignetteColor.Alpha(0), VignetteFadeOutTime));
            // The sprite is deactivated only after the fade-out time, so the fade stays visible.
            this.ExecuteAfter(VignetteFadeOutTime, ()=>
            {
                BlueVignetteSprite.gameObject.SetActive(false);
            });
            EnableParticles(false);

            yield return new WaitForSeconds(NorthernLightsDelay);

            NorthernLights.StartLights();

            yield return new WaitForSeconds(NorthernLightsDuration);

            NorthernLights.StopLights();

            // Once the reference is cleared, a later Stop leaves this spell object alone.
            spell = null;
        }

        void Stop()
        {
            if (spell != null)
            {
                Object.Destroy(spell.gameObject);
                spell = null;
            }

            // Ends the blizzard loop and any fades started on this object, so the colour is then
            // set directly instead of being left part-way through a fade.
            StopAllCoroutines();
            EnableParticles(false);
            NorthernLights.StopLights();

            BlueVignetteSprite.color = originalVignetteColor.Alpha(0);
            BlueVignetteSprite.gameObject.SetActive(false);
        }

        void EnableParticles(bool value)
        {
            foreach(ParticleSystem system in StormParticles)
                system.EnableEmission(value);
        }

        public void OnLevelReset()
        {
            Stop();
        }

        public void OnLevelStart()
        {
            StartBlizzard();
        }
    }
}
