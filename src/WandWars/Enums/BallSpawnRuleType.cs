/*
 * Rules for spawning balls: all get one, none, or specific.
 */
namespace WandWars
{
    public enum BallSpawnRuleType
    {
        AllGetBall,
        NoBall,
        Specific
    }
}
