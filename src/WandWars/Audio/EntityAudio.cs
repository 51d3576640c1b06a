/*
 * Gives a game entity its sound cues: ability, pickup, death and damage sounds, and voice clips
 * whose pitch wanders smoothly over time. Ability and pickup sounds play on the entity's own
 * AudioSource, so a pitch randomized for one carries over to the next. Death, damage and voice
 * sounds go through AudioSourcePool, whose sources are separate objects from this one.
 */
using Staple;
using UnityEngine;
using UnityEngine.Audio;


using Random = UnityEngine.Random;

using System.Collections;

namespace WandWars
{
    public class EntityAudio : MonoBehaviour
    {
        public AudioMixerGroup Output;

        public AudioClip[] PrimaryAbilitySounds;
        public AudioClip PrimaryAbilityRecoverySound;
        public AudioClip AbilityTwoSound;

        public AudioClip[] DeathSounds;
        public AudioClip ItemPickupSound;
        public AudioClip AbilityThreeSound;

        public AudioClip[] DamagedSounds;

        public AudioSource Source { get; private set; }

        public AudioClip[] VoiceSounds;
        [Header("Voice")]
        public int CharactersPerClip = 4;
        public float MinVocalRange = 0.7F, MaxVocalRange = 1.3F;
        public float VolumeMultiplier = 1F;
        [Range(0.1F, 1F)]
        public float IntonationChangeRate = 0.3F;

        /// <summary>
        /// Coordinates into Perlin noise; X advances with each voice clip while Y stays fixed, so
        /// each entity follows its own path through the noise.
        /// </summary>
        private float perlinNoiseX;
        private float perlinNoiseY;

        void Awake()
        {
            // The source gets DefaultMixerGroup, because no mixer group is passed here.
            Source = gameObject.SetupAudioSource();
            perlinNoiseX = Random.Range(0F, 10F);
            perlinNoiseY = Random.Range(0F, 10F);
        }

        public void AbilityOne()
        {
            // Sets a pitch from 0.95 to 1.05 that stays on Source until the next randomization.
            RandomizePitch();
            if (PrimaryAbilitySounds.Length > 0)
            {
                Source.PlayOneShot(PrimaryAbilitySounds.PickRandom());
            }
        }

        public void AbilityOneRecovery()
        {
            if (PrimaryAbilityRecoverySound != null)
            {
                Source.PlayOneShot(PrimaryAbilityRecoverySound);
            }
        }

        public void AbilityTwo()
        {
            RandomizePitch();
            if (AbilityTwoSound != null)
            {
                Source.PlayOneShot(AbilityTwoSound);
            }
        }

        public void AbilityThree()
        {
            if (AbilityThreeSound != null)
            {
                Source.PlayOneShot(AbilityThreeSound);
            }
        }

        public void ItemPickup(PowerupLogic powerup)
        {
            if (ItemPickupSound != null)
            {
                Source.PlayOneShot(ItemPickupSound);
            }
        }

        public void Death(GameEntity entity, GameObject killSource)
        {
            if (DeathSounds.Length > 0)
            {
                AudioSourcePool.Instance.PlayAtPoint(DeathSounds.PickRandom(), transform.position);
            }

            // A shared default death sound always plays, quieter at 0.6 and with a slightly varied
            // pitch, on top of the entity's own clip when it has one.
            AudioSourcePool.Instance.PlayAtPoint(Game.GlobalResources.DefaultDeathSound, transform.position, UnityEngine.Random.Range(0.93F, 1.08F), 0.6F);
        }

        public void OnDamaged()
        {
            // Unlike the other arrays, DamagedSounds is checked for null.
            if (DamagedSounds != null && DamagedSounds.Length > 0)
            {
                AudioSourcePool.Instance.PlayAtPoint(DamagedSounds.PickRandom(), transform.position, UnityEngine.Random.Range(0.93F, 1.08F));
            }
        }

        public void RandomizePitch()
        {
            Source.pitch = Random.Range(0.95F, 1.05F);
        }

        public void PlayRandomVoiceClip(float voiceRangeMultiplier = 1, float volume = 1F)
        {
            if (VoiceSounds.Length <= 0)
                return;


            // Stepping X by IntonationChangeRate and wrapping it at 10 makes successive pitches
            // related rather than independent; smaller rates change the intonation more slowly.
            perlinNoiseX = Mathf.Repeat(perlinNoiseX + IntonationChangeRate, 10F);

            // Noise scales the pitch between the vocal range ends. For example, with 0.7 to 1.3
            // and noise 0.5 the pitch is 1.0, and a multiplier of 1.2 turns it into 1.2.
            // Mathf.PerlinNoise can go slightly outside 0 to 1, so the result can too.
            var range = MinVocalRange + (Mathf.PerlinNoise(perlinNoiseX, perlinNoiseY) * (MaxVocalRange - MinVocalRange));
            range *= voiceRangeMultiplier;

            if (VoiceSounds.Length > 0)
            {
                AudioSourcePool.Instance.PlayAtPoint(VoiceSounds.PickRandom(), transform.position,
                    range, volume * VolumeMultiplier);
            }
        }

        /// <summary>
        /// Returns the Coroutine so a caller can yield until the snippet ends.
        /// </summary>
        public Coroutine PlayRandomVoiceSnippet()
        {
            return StartCoroutine(PlayRandomVoiceSnippetAsync());
        }

        IEnumerator PlayRandomVoiceSnippetAsync()
        {
            if (VoiceSounds.Length <= 0)
                yield break;

            // The integer Random.Range excludes its upper bound, so a snippet holds 1 to 3 clips.
            int length = Random.Range(1, 4);

            for (int i = 0; i < length; i++)
            {
                // Snippets sit at the top of the vocal range; with MaxVocalRange 1.3 the pitch
                // falls between 1.3 and 1.43.
                float range = Random.Range(MaxVocalRange, MaxVocalRange * 1.1F);
                AudioSourcePool.Instance.PlayAtPoint(VoiceSounds.PickRandom(), transform.position, range, VolumeMultiplier);
                yield return new WaitForSeconds(Random.Range(0.02F, 0.25F));
            }
        }
    }
}
