namespace WandWars
{
    public enum LeaderboardType
    {
        Solo,
        Duo,
        OnePlayer = Solo,
        Single = Solo,
        Multi = Duo
    }
}
