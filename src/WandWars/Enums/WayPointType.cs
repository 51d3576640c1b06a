/*
 * A single waypoint kind, BubbleBoss, which is also the default zero value.
 */
namespace WandWars
{
    public enum WayPointType
    {
        BubbleBoss
    }
}
