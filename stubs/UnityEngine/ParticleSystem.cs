// Plain stand-in for Unity's ParticleSystem: no particles are simulated or drawn. It keeps its settings and its
// playback clock; its modules are views made on demand onto those settings. It comes with its renderer, a
// ParticleSystemRenderer, added beside it when it is added.
namespace UnityEngine
{
    public enum ParticleSystemSimulationSpace
    {
        Local,
        World
    }

    [RequireComponent(typeof(ParticleSystemRenderer))]
    public sealed class ParticleSystem : Component
    {
        public float duration = 5f;
        public float startLifetime = 5f;
        public float startSpeed = 5f;
        public float startRotation;
        public Color startColor = Color.white;
        public ParticleSystemSimulationSpace simulationSpace;
        public float emissionRate = 10f;
        public bool enableEmission = true;
        public float time;
        [System.NonSerialized] internal bool playing;

        public EmissionModule emission { get { return new EmissionModule(this); } }

        public void Play() { playing = true; }

        public void Clear() { }

        public void Emit(int count) { }

        public void Emit(Particle particle) { }

        /// <summary>Moves the playback clock on by t seconds, from zero when restart is set.</summary>
        public void Simulate(float t, bool withChildren, bool restart)
        {
            time = restart ? t : time + t;
        }

        public struct Particle
        {
            public Vector3 position;
            public Vector3 velocity;
            public Color32 color;
            public float size;
            public float lifetime;
            public float startLifetime;
        }

        public struct MinMaxCurve
        {
            public float constantMax;
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem _owner;

            internal EmissionModule(ParticleSystem owner) { _owner = owner; }

            public MinMaxCurve rate { get { return new MinMaxCurve { constantMax = _owner.emissionRate }; } }
        }
    }

    /// <summary>The renderer of a ParticleSystem: nothing is drawn; it keeps its material as any renderer.</summary>
    public sealed class ParticleSystemRenderer : Renderer
    {
    }
}
