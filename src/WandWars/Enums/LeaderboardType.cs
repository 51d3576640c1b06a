/*
 * Names two leaderboard kinds: Solo (0, the default) and Duo.
 */
namespace WandWars
{
    public enum LeaderboardType
    {
        Solo,
        Duo
    }
}
