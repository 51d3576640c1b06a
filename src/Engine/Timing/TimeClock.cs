using Staple;

// GameTime's clocks by their use: Game is the gameplay clock, also the default one; cinematic events leave the HUD's running.
public static class TimeClock
{
    /// <summary>
    /// Clock ids passed to GameTime.DeltaTime.
    /// </summary>
    public const int Game = 0;
    public const int Intense = 1;
    public const int SuperIntense = 2;
    public const int HUD = 3;

    /// <summary>The delta time of the game clock.</summary>
    public static float DeltaTime(this GameTime gameTime)
    {
        // Same as calling gameTime.DeltaTime(TimeClock.Game).
        return gameTime.DeltaTime(Game);
    }
}
