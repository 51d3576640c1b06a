/*
 * Outcomes of a pathfinding search, with None for no result.
 */
namespace WandWars
{
    public enum PathfindingResultType
    {
        None,
        GoalFound,
        GoalNotReached,
        UnreachableStart,
        UnreachableGoal
    }
}
