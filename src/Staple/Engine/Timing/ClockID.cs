namespace Staple
{
    /// <summary>GameTime's clocks that cinematic events pause.</summary>
    public static class ClockID
    {
        public const int llamaClock = 0;
        public const int ButlerClock = 1;
    }
}
