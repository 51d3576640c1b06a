namespace Staple
{
    /// <summary>GameTime's clock for the HUD, which cinematic events leave running.</summary>
    public static class TimeScaleKey
    {
        public const int HUD = 3;
    }
}
