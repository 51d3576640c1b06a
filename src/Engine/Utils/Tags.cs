// Clock IDs of GameTime by their use: the gameplay clock, also the default one.
public static class Tags
{
    public const int Default = 0;
    public const int Gameplay = 0;
}
