/*
 * Plays the round and fight announcements. Each one is a coroutine that shows an animated object,
 * schedules its sounds and its own hiding with ExecuteAfter, and then yields for a set time that
 * callers can wait on. That wait can end before the animation does, so a caller may go on while
 * the announcement is still on screen. Reset hides both announcement objects and also runs on
 * Awake.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Staple;

namespace WandWars
{
    /// <summary>
    /// This component plays various reactions and sounds to give the game that authentic arcade feel.
    /// </summary>
    public class AnnouncerController : MonoBehaviour
    {
        /// <summary>
        /// Added to the round clip's length to decide when AnnounceRound's wait ends. A negative
        /// value ends the wait early so the next step overlaps the animation.
        /// </summary>
        public float FightTextDelay = -0.3f;

        /// <summary>
        /// How long AnnounceFight's coroutine waits, whatever the length of the fight animation.
        /// </summary>
        public float DurationUntilFight = 0.8f;

        public float RoundNumberDelay = 0.3f;

        public float AnnounceSoundDelay = 0.5f;

        public Text RoundNumber;
        public Animation RoundAnnounceAnim;
        public Animation FightAnnounceAnimation;
        public AudioClip RoundStartSound;
        public AudioClip RoundNumberSound;
        public AudioClip WandsSound;
        public float WandsSoundDelay;

        private AudioSource audioSource;

        void Awake()
        {
            audioSource = GetComponent<AudioSource>();
            Reset();
        }

        public void Reset()
        {
            RoundAnnounceAnim.gameObject.SetActive(false);
            FightAnnounceAnimation.gameObject.SetActive(false);
        }

        public Coroutine AnnounceFight()
        {
            return StartCoroutine(AnnounceFightAsync());
        }

        IEnumerator AnnounceFightAsync()
        {
            FightAnnounceAnimation.gameObject.SetActive(true);

            // The round-start sound plays AnnounceSoundDelay seconds in, while the wands sound
            // below plays at once.
            this.ExecuteAfter(AnnounceSoundDelay, () =>
            {
                audioSource.PlayOneShot(RoundStartSound);
            });

            FightAnnounceAnimation.Play();
            audioSource.PlayOneShot(WandsSound);
            this.ExecuteAfter(FightAnnounceAnimation.clip.length, () =>
            {
                FightAnnounceAnimation.gameObject.SetActive(false);
            });

            yield return new WaitForSeconds(DurationUntilFight);
        }

        public Coroutine AnnounceRound(int roundNumber)
        {
            return StartCoroutine(AnnounceRoundAsync(roundNumber));
        }

        IEnumerator AnnounceRoundAsync(int roundNumber)
        {
            RoundAnnounceAnim.gameObject.SetActive(true);

            // A round number of 0 or less hides the number label.
            RoundNumber.gameObject.SetActive(roundNumber > 0);
            if (roundNumber > 0)
            {
                RoundNumber.text = roundNumber.ToString();
            }

            this.ExecuteAfter(RoundNumberDelay, () =>
            {
                audioSource.PlayOneShot(RoundNumberSound);
            });

            RoundAnnounceAnim.Play();
            // The object stays up for the full clip, or longer when FightTextDelay is positive,
            // since the larger of the two times is used.
            this.ExecuteAfter(Mathf.Max(RoundAnnounceAnim.clip.length, RoundAnnounceAnim.clip.length + FightTextDelay), () =>
            {
                RoundAnnounceAnim.gameObject.SetActive(false);
            });

            // With a 1.2 s clip and the default -0.3, callers resume after 0.9 s while the
            // animation still has 0.3 s to play.
            yield return new WaitForSeconds(RoundAnnounceAnim.clip.length + FightTextDelay);
        }
    }
}
