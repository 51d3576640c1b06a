using UnityEngine;

namespace Staple
{
    public static class Utils
    {
        public static void EnableEmission(ParticleSystem particleSystem, bool enabled)
        {
            particleSystem.enableEmission = enabled;
        }

        /// <summary>Sets how many particles a second the system emits.</summary>
        public static void EmissionRate(ParticleSystem particleSystem, float rate)
        {
            particleSystem.emissionRate = rate;
        }
    }
}
