/*
 * Plays the sounds of a CatchSpell by listening to its CaughtBall and Launched events. Both
 * handlers scale pitch and volume by how far the ball's LaunchDelay lies between
 * CatchSpell.MinLaunchDelay and MaxLaunchDelay. The launch sound plays on the ball's own source.
 * Catch sounds play on this object's source and through AudioSourcePool.
 */
using Staple;
using UnityEngine;
using UnityEngine.Audio;

namespace WandWars
{
    [RequireComponent(typeof(CatchSpell))]
    public class CatchSpellAudio : MonoBehaviour
    {

        public AudioMixerGroup Output;

        public AudioClip BaseCatchSound, FadedCatchSound, Launch, LongCatchExtraBoom;

        CatchSpell catchSpell;
        AudioSource audioSource;

        void Awake()
        {
            catchSpell = GetComponent<CatchSpell>();
            audioSource = gameObject.SetupAudioSource(Output);
        }

        /// <summary>
        /// Awake runs before OnEnable, so catchSpell is already set; the handlers are removed in
        /// OnDisable so a disabled object does not react.
        /// </summary>
        void OnEnable()
        {
            catchSpell.CaughtBall += catchSpell_CaughtBall;
            catchSpell.Launched += catchSpell_Launched;
        }
        void OnDisable()
        {
            catchSpell.CaughtBall -= catchSpell_CaughtBall;
            catchSpell.Launched -= catchSpell_Launched;
        }

        void catchSpell_Launched(CatchSpell.BallInfo ballInfo)
        {

            // fraction is 0 at the minimum delay and 1 at the maximum. For example, with a range
            // of 0.2 to 1.0 and a delay of 0.6, fraction = 0.4 / 0.8 = 0.5.
            float fraction = (ballInfo.LaunchDelay - CatchSpell.MinLaunchDelay) / (CatchSpell.MaxLaunchDelay - CatchSpell.MinLaunchDelay);
            // These values stay on the ball's source after the one-shot. With fraction 0.5 the
            // pitch is 1.6 ± 0.1; the volume reaches 1 once fraction is 0.3 or more.
            ballInfo.Ball.Audio.pitch = 1.2F + fraction * 0.8F + Random.Range(-0.1F, 0.1F);
            ballInfo.Ball.Audio.volume = Mathf.Min(1F, 0.7F + fraction);

            ballInfo.Ball.Audio.PlayOneShot(Launch);
        }

        void catchSpell_CaughtBall(CatchSpell.BallInfo ballInfo)
        {
            const float volumeSubtract = 0.70F;
            const float longHoldDelayThreshold = 0.10F;
            const float goodCatchOffset = 0.25F;
            const float pitchOffset = 0.5F;

            float fraction = (ballInfo.LaunchDelay - CatchSpell.MinLaunchDelay) / (CatchSpell.MaxLaunchDelay - CatchSpell.MinLaunchDelay);

            // The extra boom is tied to the ball's speed rather than the delay; its volume is 0.3
            // + fraction, capped at 0.8.
            if (ballInfo.VelocityMagnitude > CatchSpell.RippleThreshold)
                audioSource.PlayOneShot(LongCatchExtraBoom, Mathf.Min(0.8F, 0.3F + fraction));

            // Quick catches (fraction ≤ 0.25) get full volume, and past that the volume drops as
            // 0.7 - fraction. For example, fraction 0.3 gives 0.4 and fraction 0.6 gives 0.1,
            // which is muted by the 0.2 cut below, so the base sound stops at fraction 0.5 and
            // above.
            float vol = volumeSubtract - fraction;
            if (fraction <= goodCatchOffset)
                vol = 1F;

            if (vol > 0.2F)
                AudioSourcePool.Instance.PlayAtPoint(BaseCatchSound, transform.position, 1F, vol, true);

            // Above 0.1 the faded layer is added, overlapping the base sound between 0.1 and 0.5.
            // For example, fraction 0.5 gives pitch 1 + 0.25 × 0.5 = 1.125 and volume 0.7.
            if (fraction > longHoldDelayThreshold)
            {
                AudioSourcePool.Instance.PlayAtPoint(FadedCatchSound, transform.position, 1F + (fraction - goodCatchOffset) * pitchOffset, Mathf.Min(1F, fraction + 0.2F));
            }
        }

        void RandomizePitch()
        {
            audioSource.pitch = Random.Range(0.9F, 1.1F);
        }
    }
}
