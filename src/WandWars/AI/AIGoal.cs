/*
 * Empty plain class with no members, so it holds no data or behaviour.
 */
namespace WandWars
{
    public class AIGoal
    {
    }
}
