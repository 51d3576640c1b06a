/*
 * Advances the particle system by hand every frame, using either unscaled frame time or the delta
 * of the GameTime clock chosen by ClockID.
 */
using Staple;
using UnityEngine;
namespace WandWars
{
    [RequireComponent(typeof(ParticleSystem))]
    public class ParticleSystemTimeDriver : MonoBehaviour
    {
        public int ClockID;
        public bool UseUnscaledTime = true;

        private ParticleSystem ps;

        private void Awake()
        {
            ps = GetComponent<ParticleSystem>();
        }

        private void Update()
        {
            if (UseUnscaledTime)
            {
                // Simulate with restart false continues from the current state instead of starting
                // over, and withChildren true also steps any child systems.
                ps.Simulate(Time.unscaledDeltaTime, true, false);
            }
            else
            {
                ps.Simulate(GameTime.Instance.DeltaTime(this.ClockID), true, false);
            }
        }
    }
}
