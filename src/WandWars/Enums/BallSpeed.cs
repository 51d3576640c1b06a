/*
 * Ball speed settings: the normal speed or a fast one.
 */
namespace WandWars
{
    public enum BallSpeed
    {
        Normal,
        Fast
    }
}
