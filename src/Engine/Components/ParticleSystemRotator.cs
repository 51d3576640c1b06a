/*
 * Cycles the particle system's start rotation through AllowedRotations, given in degrees, moving
 * one step every RotationChangeRate seconds, but only while the system is emitting.
 */
using UnityEngine;
using WandWars;

public class ParticleSystemRotator : MonoBehaviour
{
    public float[] AllowedRotations;

    public float RotationChangeRate = 0.05f;
    private int index = -1;
    private ParticleSystem ps;

    private float t =0f;

    private void Awake()
    {
        ps = GetComponent<ParticleSystem>();
    }

    private void Update()
    {
        if (ps.emissionRate > 0f)
        {
            if (t <= 0f)
            {
                t = RotationChangeRate;
                // The index starts at -1, so the first step uses entry 0, and it wraps back to 0
                // after the last entry.
                index = (index + 1) % AllowedRotations.Length;
                // Converts degrees to radians, so 90 becomes about 1.571.
                ps.startRotation = 0.01745329f * AllowedRotations[index];
            }
            t -= Time.deltaTime;
        }
    }
}
