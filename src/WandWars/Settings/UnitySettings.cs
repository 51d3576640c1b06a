/*
 * Collects shared constants: a pixels-to-units value, physics layer numbers, tag names, audio
 * source defaults, sorting layer names and one delay in seconds.
 */
namespace WandWars

{
    public class UnitySettings
    {
        public const float PixelsToUnits = 20.0f;

        /// <summary>
        /// These numbers must match the layer indices in the project's tag and layer settings.
        /// Indices 8 and above are user-defined layers in Unity.
        /// </summary>
        public class Layers
        {
            public const int Default = 0;
            public const int Player = 8;
            public const int Barrier = 9;
            public const int Spells = 10;
            public const int PlayerOnly = 11;
            public const int Sensors = 12;
            public const int Items = 13;
            public const int PlayerBarrier = 14;
            public const int Platforms = 15;
            public const int PlayerCollider = 16;
            public const int Lights = 17;
            public const int PlayerGround = 18;
            public const int GroundDetectors = 19;
        }

        /// <summary>
        /// Tag comparisons in Unity are exact string matches, so these must equal the project's tag
        /// names character for character.
        /// </summary>
        public class Tags
        {
            public const string Ultimate = "Ultimate";
            public const string Ball = "Ball";
            public const string Fence = "Fence";
            public const string ArcaneShot = "ArcaneShot";
        }

        public class Audio
        {
            public const float AudioSourceMinDistance = 25f;
            /// <summary>
            /// Spatial blend runs from 0, fully 2D, to 1, fully 3D, so 0.55 is a partly positional
            /// mix.
            /// </summary>
            public const float AudioSourceSpatialBlend = 0.55f;
        }

        public class SortingLayers
        {
            public const string Foreground = "Foreground";
            /// <summary>
            /// The constant's name differs from its value, and Unity looks up the value.
            /// </summary>
            public const string Balls = "Bullets";
            public const string Default = "Default";
            public const string PlatformObjects = "PlatformObjects";
            public const string BehindPlayers = "BehindPlayers";
            public const string HUD = "HUD";
        }

        public const float ShitDelay = 3f;
    }
}
