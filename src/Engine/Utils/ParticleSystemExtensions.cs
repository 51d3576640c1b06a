using Staple;
using UnityEngine;

// The particle helpers of Staple.Utils as extension methods, seen from every file.
public static class ParticleSystemExtensions
{
    /// <summary>
    /// Only forwards to Utils, so any behaviour comes from there.
    /// </summary>
    public static void EnableEmission(this ParticleSystem particleSystem, bool enabled)
    {
        Utils.EnableEmission(particleSystem, enabled);
    }

    public static void EmissionRate(this ParticleSystem particleSystem, float rate)
    {
        Utils.EmissionRate(particleSystem, rate);
    }
}
