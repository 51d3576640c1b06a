/*
 * A leaderboard whose queries and score updates each return an AsyncRequest; entry ranges are
 * given by start and end, or by a page size around the user.
 */
namespace WandWars
{
    public interface ILeaderboard
    {
        bool IsReady { get; }

        void Init();

        AsyncRequest<int> GetEntryCount();

        AsyncRequest<bool> UpdateScore(WWRank wwRank);

        AsyncRequest<WWRank[]> GetUserRank();

        AsyncRequest<WWRank[]> GetFriendEntries(int start, int end);

        AsyncRequest<WWRank[]> GetGlobalEntries(int start, int end);

        AsyncRequest<WWRank[]> GetGlobalEntriesAroundUser(int pageSize);
    }
}
