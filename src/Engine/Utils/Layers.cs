// The physics layers that the game's objects are put on (see UnitySettings.Layers).
public static class Layers
{
    public const int Player = 8;
    public const int Entity = 8;
    public const int Ball = 10;
    public const int ProjectileEnemy = 10;
}
