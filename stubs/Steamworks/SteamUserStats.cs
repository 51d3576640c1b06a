// Stand-in for Steam's user, friends and leaderboard interfaces: Steam is not running, so every call is answered
// with the invalid handle or nothing found, and no result is ever dispatched unless a test does it.
using System;

namespace Steamworks
{
    public static class SteamUserStats
    {
        /// <summary>The entries, each with its details, that a download hands back: none without Steam; a test gives them.</summary>
        public static (LeaderboardEntry_t Entry, int[] Details)[] DownloadedEntries = new (LeaderboardEntry_t, int[])[0];

        /// <summary>How the last upload asked the board to keep the score.</summary>
        public static ELeaderboardUploadScoreMethod LastUploadScoreMethod;

        public static SteamAPICall_t FindLeaderboard(string pchLeaderboardName)
        {
            return default(SteamAPICall_t);
        }

        public static int GetLeaderboardEntryCount(SteamLeaderboard_t hSteamLeaderboard)
        {
            return 0;
        }

        public static SteamAPICall_t UploadLeaderboardScore(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardUploadScoreMethod eLeaderboardUploadScoreMethod, int nScore, int[] pScoreDetails, int cScoreDetailsCount)
        {
            // Score and details are dropped and no board changes, unlike Steam; only the method is
            // kept.
            LastUploadScoreMethod = eLeaderboardUploadScoreMethod;
            return default(SteamAPICall_t);
        }

        public static SteamAPICall_t DownloadLeaderboardEntries(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardDataRequest eLeaderboardDataRequest, int nRangeStart, int nRangeEnd)
        {
            return default(SteamAPICall_t);
        }

        public static SteamAPICall_t DownloadLeaderboardEntriesForUsers(SteamLeaderboard_t hSteamLeaderboard, CSteamID[] prgUsers, int cUsers)
        {
            return default(SteamAPICall_t);
        }

        public static bool GetDownloadedLeaderboardEntry(SteamLeaderboardEntries_t hSteamLeaderboardEntries, int index, out LeaderboardEntry_t pLeaderboardEntry, int[] pDetails, int cDetailsMax)
        {
            // The entries handle is ignored: any download reads DownloadedEntries.
            if (index < 0 || index >= DownloadedEntries.Length)
            {
                pLeaderboardEntry = default(LeaderboardEntry_t);
                return false;
            }
            pLeaderboardEntry = DownloadedEntries[index].Entry;
            int[] details = DownloadedEntries[index].Details;
            Array.Copy(details, pDetails, Math.Min(details.Length, cDetailsMax));
            return true;
        }
    }

    public static class SteamUser
    {
        /// <summary>No one is signed in: the nil id.</summary>
        public static CSteamID GetSteamID()
        {
            return default(CSteamID);
        }
    }

    public static class SteamFriends
    {
        /// <summary>No friends list without Steam: no name is known.</summary>
        public static string GetFriendPersonaName(CSteamID steamIDFriend)
        {
            return string.Empty;
        }
    }
}
