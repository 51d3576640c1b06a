/*
 * Draws a trail by emitting particles by hand along the path the object moved since the last
 * frame. Awake turns off the particle system's own emission rate and speed, so every particle
 * comes from the Emit calls in Update. OnEnable resets the last position so a re-enabled trail
 * starts where the object now is.
 */
namespace WandWars
{
    using UnityEngine;

    [RequireComponent(typeof(ParticleSystem))]
    public class PixelTrailRenderer : MonoBehaviour
    {
        public const int ClockID = 2;

        public float PixelUnit = 0.05f;

        public float ParticleDistance = 0.025f;

        public int ParticleResolution = 10;

        public float TrailTime;

        public float EmissionNoise = 0.2f;

        public float EmissionSpeed = 2;

        public int StartWidth;

        public int EndWidth;

        public float UpdateInterval = 0.03f;

        public AnimationCurve SizeCurve = new AnimationCurve(
            new Keyframe(0, 1, -1, -1), new Keyframe(1, 0, -1, -1));

        private float distance;

        private Vector3 lastPosition;

        private ParticleSystem particleSystem;

        private int particleCount;

        private void Awake()
        {
            particleSystem = GetComponent<ParticleSystem>();
            particleSystem.emissionRate = 0;
            particleSystem.startSpeed = 0;
            // World simulation leaves emitted particles where they were placed while the object
            // moves on.
            particleSystem.simulationSpace = ParticleSystemSimulationSpace.World;
            particleSystem.enableEmission = true;
        }

        private void OnEnable()
        {
            lastPosition = transform.position;
        }

        private void Update()
        {
            float distanceToTravel = Vector3.Distance(transform.position, lastPosition);

            Vector3 position = lastPosition;
            float distanceToPos = Vector3.Distance(position, transform.position);
            
            // Share of this frame's path still ahead of a point: 1 at last frame's position, 0 at
            // the current one.
            float emissionWeight = distanceToPos / distanceToTravel;
            // Steps ParticleDistance at a time and emits one more particle on the end point. A
            // move of 0.1 with 0.025 spacing emits five, at 0, 0.025, 0.05, 0.075 and 0.1.
            while (distanceToPos > 0)
            {
                distanceToPos = Vector3.Distance(position, transform.position);
                emissionWeight = distanceToPos / distanceToTravel;

                ParticleSystem.Particle particle = new ParticleSystem.Particle();
                // With the defaults, a StartWidth of 2 gives 2 × 0.05 × 10 = 1.0.
                particle.size = StartWidth * PixelUnit * ParticleResolution;
                particle.position = position;

                // A TrailTime of 0.5 and a 0.016 s frame give 0.5 at the path start and 0.484 at
                // its end, each plus up to one frame of random jitter.
                particle.startLifetime =
                    (TrailTime - (1 - emissionWeight) * Time.deltaTime) + Random.Range(0f, Time.deltaTime);
                particle.lifetime = particle.startLifetime;
                particle.color = particleSystem.startColor;

                particle.velocity =
                    Random.insideUnitCircle * EmissionNoise * EmissionSpeed * Random.Range(0f, 1f);

                particleSystem.Emit(particle);
                position = Vector3.MoveTowards(position, transform.position, ParticleDistance);
            }

            lastPosition = transform.position;
        }
    }
}
