/*
 * Distance heuristics to choose from; Manhattan is the only one declared.
 */
namespace WandWars
{
    public enum HeuristicType
    {
        Manhattan
    }
}
