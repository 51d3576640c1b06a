/*
 * A match's state: in progress, on the score screen, or failed.
 */
namespace WandWars
{
    public enum MatchState
    {
        InProgress,
        ScoreScreen,
        Failure
    }
}
