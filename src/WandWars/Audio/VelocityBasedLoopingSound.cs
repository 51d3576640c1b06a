/*
 * Plays a looping sound whose volume and pitch follow a Rigidbody2D's speed through two animation
 * curves, evaluated each frame. For example, a speed of 5 is looked up on both curves.
 */
using UnityEngine;

namespace WandWars
{
    public class VelocityBasedLoopingSound : MonoBehaviour
    {
        public AnimationCurve VolumeFromVelocity, PitchFromVelocity;
        public Rigidbody2D Rigidbody;
        public AudioSource AudioSource;
        public float FadeInSpeed = 1F, FadeOutSpeed = 1F;

        void Awake()
        {
            AudioSource.loop = true;
            AudioSource.volume = 0F;
        }

        void OnEnable()
        {
            // Playback starts silent; Update sets the curve volume on the next frame.
            AudioSource.Play();
            AudioSource.volume = 0F;
        }

        void Update()
        {
            float vel = Rigidbody.velocity.magnitude;

            AudioSource.volume = VolumeFromVelocity.Evaluate(vel);
            AudioSource.pitch = PitchFromVelocity.Evaluate(vel);
        }
    }
}
