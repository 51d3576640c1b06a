/*
 * Moves a set of particle-emitting lights around a rectangle that follows this object, each
 * wandering at a random speed and turning by random angles at random intervals. Light emission is
 * switched on or off either by calling StartLights and StopLights directly or by changing Enabled,
 * which Update compares with the previous frame's value. StartLights places every light at its
 * start point and picks its first speed and interval. After that, Update steers each light by
 * rotating its Direction toward its TargetDirection and moves it. A level reset stops all lights.
 */
namespace WandWars
{
    using UnityEngine;

    public class NorthernLights : MonoBehaviour, ILevelResetHandler
    {
        /// <summary>
        /// One wandering light: its Transform is moved, its particle systems are toggled, and
        /// StartPoint is where each start puts it back; the hidden fields are runtime steering
        /// state written only by StartLights and Update.
        /// </summary>
        [System.Serializable]
        public class NorthernLight
        {
            public ParticleSystem[] ParticleSystems;

            public Transform Transform;
            public Transform StartPoint;

            [HideInInspector]
            public Vector3 Direction       = new Vector3();
            [HideInInspector]
            public Vector3 TargetDirection = new Vector3();

            [HideInInspector]
            public float TimeUntilDirectionChange    = 0;
            [HideInInspector]
            public float TimeUntilDirectionChangeEnd = 0;

            [HideInInspector]
            public float Speed          = 0;
            [HideInInspector]
            public float AngleRemaining = 0;
            [HideInInspector]
            public float AngleRate      = 0;
        }

        /// <summary>
        /// Re-centred on this object every Update; a light whose next step along TargetDirection
        /// would leave it gets re-aimed.
        /// </summary>
        public Rect Area = new Rect();

        public FloatRange Speed                   = new FloatRange(2, 3);
        public FloatRange DirectionChangeInterval = new FloatRange(1, 2);
        public FloatRange DirectionChangeAngle    = new FloatRange(3, 120);
        public FloatRange DirectionChangeAngleRate = new FloatRange(10, 30);

        public NorthernLights.NorthernLight[] Lights;
        public bool Enabled;

        /// <summary>
        /// Scales how far a new target that points up or down is turned further: the extra turn is
        /// up to 90 degrees times this value.
        /// </summary>
        public float VerticalDirectionReduction = 0.15f;

        // Private Fields
        bool m_prevEnabled;

        void Awake()
        {
            // StopLights sets Enabled to false before it is copied, so a light left Enabled in the
            // inspector still begins switched off.
            StopLights();
            m_prevEnabled = this.Enabled;

            // Registers for OnLevelReset; OnDestroy removes the registration.
            Level.AddResetable(this);
        }

        void OnDestroy()
        {
            Level.RemoveResetable(this);
        }

        public void StartLights()
        {
            this.Enabled = true;

            foreach(NorthernLight light in Lights)
            {
                light.Transform.position = light.StartPoint.position;
            
                // Set default direction
                Vector2 dir = light.Transform.GetDirection2D(Vector3.zero);

                // Speed is picked here and Direction is stored scaled by it; Update normalizes
                // Direction on the first frame and applies Speed only when moving.
                light.Speed   = Speed.PickRandom();
                light.Direction = dir * light.Speed;
                light.TimeUntilDirectionChange = DirectionChangeInterval.PickRandom();

                foreach(ParticleSystem particlesystem in light.ParticleSystems)
                    particlesystem.EnableEmission(true);
            }
        }

        public void StopLights()
        {
            this.Enabled = false;

            foreach(NorthernLight light in Lights)
            {
                foreach(ParticleSystem particlesystem in light.ParticleSystems)
                    particlesystem.EnableEmission(false);
            }
        }

        void Update()
        {
            Area.center = transform.position;

            // A change to Enabled starts or stops the lights. A direct StartLights call also sets
            // Enabled, so the next Update sees the change and runs StartLights once more, which
            // reapplies start positions and random picks.
            if (m_prevEnabled != Enabled)
            {
                if (Enabled)
                {
                    StartLights();
                }
                else
                {
                    StopLights();
                }
            }

            if (Enabled)
            {
                foreach(NorthernLight light in Lights)
                {
                    Vector2 currentDirection = light.Direction;
                    Vector2 position = light.Transform.position;
                    // Probes one step along TargetDirection rather than the current Direction, so
                    // re-aiming happens before the light actually turns outward.
                    Vector3 destination = position + (Vector2)light.TargetDirection * light.Speed * Time.deltaTime;

                    // Replaces the target with position.GetDirection2D(Vector2.zero), which is
                    // relative to the world origin and not to the Area centre.
                    if (!Area.Contains(destination))
                        light.TargetDirection = position.GetDirection2D(Vector2.zero);

                    // Example: with AngleRate 20 and deltaTime 0.02, the light turns at most 0.4
                    // degrees this frame.
                    float angleStep = light.AngleRate * Time.deltaTime;

                    // RotateTowards takes radians, and a magnitude delta of 0 keeps the length
                    // fixed; normalizing afterwards keeps Direction a unit vector.
                    light.Direction = Vector3.RotateTowards(currentDirection, light.TargetDirection, angleStep * Mathf.Deg2Rad, 0);
                    light.Direction = light.Direction.normalized;

                    // Turn phase: AngleRemaining only measures its length, for example 60 degrees
                    // at 20 per second lasts 3 seconds, and then a new straight interval is
                    // picked.
                    if (light.TimeUntilDirectionChange <= 0)
                    {
                        if (light.AngleRemaining > 0)
                        {
                            light.AngleRemaining -= angleStep;
                        }
                        else
                        {
                            light.AngleRemaining = 0;
                            light.TimeUntilDirectionChange = DirectionChangeInterval.PickRandom();
                        }
                    }
                    else
                    {
                        // Straight phase: when the countdown crosses zero on this frame, a new
                        // speed, turn angle and turn rate are picked at once.
                        light.TimeUntilDirectionChange -= Time.deltaTime;

                        if (light.TimeUntilDirectionChange <= 0)
                        {
                            light.Speed = Speed.PickRandom();
                            light.AngleRemaining = DirectionChangeAngle.PickRandom();
                            light.AngleRate = DirectionChangeAngleRate.PickRandom();
                            // Rotates the current heading about Vector3.back by AngleRemaining
                            // with a random sign, so the light turns either way.
                            light.TargetDirection = Quaternion.AngleAxis(Staple.RandomUtility.Sign() * light.AngleRemaining, Vector3.back) * light.Direction;

                            float verticalAlignment = Vector2.Dot(light.TargetDirection, Vector2.up);
                            float diff = verticalAlignment * VerticalDirectionReduction;
                            // Example: a target pointing straight up gives a dot of 1, so with
                            // 0.15 it turns a further 13.5 degrees either way; a horizontal target
                            // gets no extra turn.
                            float verticalAngle = Staple.RandomUtility.Sign() * diff * 90;

                            light.TargetDirection = Quaternion.AngleAxis(verticalAngle, Vector3.back) * light.TargetDirection;
                        }
                    }

                    position += (Vector2)light.Direction * light.Speed * Time.deltaTime;

                    light.Transform.position = position;
                }
            }

            // Stored after the loop so that next frame's comparison only reacts to changes made
            // outside Update.
            m_prevEnabled = Enabled;
        }

        public void OnLevelReset()
        {
            StopLights();
        }
    }
}
