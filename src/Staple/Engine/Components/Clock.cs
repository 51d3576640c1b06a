/*
 * Scales each raw frame delta by TimeScale and stores the result as DeltaTime.
 */
namespace Staple
{
    public class Clock
    {
        public float DeltaTime { get; private set; }
        public float TimeScale = 1F;
        public float PreviousTimeScale = 1F;

        public void Update(float delta)
        {
            // For example, delta 0.02 at TimeScale 0.5 gives 0.01, and TimeScale 0 gives zero.
            DeltaTime = delta * TimeScale;
        }
    }
}
