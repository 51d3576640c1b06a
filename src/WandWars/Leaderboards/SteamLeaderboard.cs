/*
 * Adapts a Steamworks leaderboard to `ILeaderboard`, turning Steam call results into
 * `AsyncRequest` objects. `Init` starts an asynchronous lookup by name, and the board is reported
 * ready once the handle arrives. Every entry download shares one `CallResult` and one
 * `currentEntriesRequest` field, so the download callback resolves whichever request was returned
 * last. Characters and trial numbers travel as Steam's integer "details" array, encoded on upload
 * as indexes into `characters` and decoded back to short names on download.
 */
using Steamworks;
using System;
using UnityEngine;

namespace WandWars
{
    public class SteamLeaderboard : ILeaderboard
    {
        private bool ready;
        private string name;
        /// <summary>
        /// Overwritten by each `GetUserRank`, `GetFriendEntries`, `GetGlobalEntries` and
        /// `GetGlobalEntriesAroundUser` call, and resolved by `OnLeaderboardScoresDownloaded`.
        /// </summary>
        private AsyncRequest<WWRank[]> currentEntriesRequest;
        private AsyncRequest<bool> updateUserScoreRequest;
        private SteamLeaderboard_t leaderboard;
        private SteamLeaderboardEntries_t leaderboardEntries;
        private CallResult<LeaderboardFindResult_t> leaderboardFindResult;
        private CallResult<LeaderboardScoresDownloaded_t> leaderboardScoresDownloaded;
        private CallResult<LeaderboardScoreUploaded_t> leaderboardScoreUploaded;
        /// <summary>
        /// Its order defines the integer codes stored in Steam details. Both encoding and decoding
        /// index into this same array.
        /// </summary>
        private Character[] characters;

        public SteamLeaderboard(string name)
        {
            this.name = name;
            this.leaderboardFindResult = CallResult<LeaderboardFindResult_t>.Create(OnLeaderboardFindResult);
            this.leaderboardScoresDownloaded = CallResult<LeaderboardScoresDownloaded_t>.Create(OnLeaderboardScoresDownloaded);
            this.leaderboardScoreUploaded = CallResult<LeaderboardScoreUploaded_t>.Create(OnLeaderboardScoreUploaded);
            this.characters = Game.GlobalResources.GetCharacters(true);
        }

        #region ILeaderboard

        public string Name { get { return name; } }

        public bool IsReady { get { return ready; } }

        /// <summary>
        /// Readiness drops until `OnLeaderboardFindResult` reports the board as found. If it isn't
        /// found, `IsReady` stays false.
        /// </summary>
        public void Init()
        {
            ready = false;
            SteamAPICall_t findLeaderboard = SteamUserStats.FindLeaderboard(name);
            leaderboardFindResult.Set(findLeaderboard);
        }
        
        /// <summary>
        /// Reads the count for the cached handle synchronously, so the request is already resolved
        /// when returned.
        /// </summary>
        public AsyncRequest<int> GetEntryCount()
        {
            var request = new AsyncRequest<int>();

            int count = SteamUserStats.GetLeaderboardEntryCount(leaderboard);

            request.Resolve(AsyncRequest.ResultType.Success, count);

            return request;
        }

        public AsyncRequest<bool> UpdateScore(WWRank wwRank)
        {
            updateUserScoreRequest = new AsyncRequest<bool>();

            // Details layout: index 0 is the first character's position in `characters`, index 1
            // is the trial number, and index 2 (only with a second character) is that character's
            // position.
            int dataSize = string.IsNullOrEmpty(wwRank.SecondCharacterID) ? 2 : 3;
            int[] data = new int[dataSize];
            data[0] = Array.IndexOf(characters, Game.GlobalResources.Characters[wwRank.CharacterID]);
            data[1] = wwRank.TrialNumber;

            if (dataSize == 3)
            {
                data[2] = Array.IndexOf(characters, Game.GlobalResources.Characters[wwRank.SecondCharacterID]);
            }
            
            // With KeepBest, Steam stores the score only if it beats the user's existing one. The
            // callback reports whether it changed.
            SteamAPICall_t handle = SteamUserStats.UploadLeaderboardScore(leaderboard, ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodKeepBest, (int)wwRank.Score, data, dataSize);
            leaderboardScoreUploaded.Set(handle);
            return updateUserScoreRequest;
        }

        public AsyncRequest<WWRank[]> GetUserRank()
        {
            // Downloads the entry for just the local Steam user, so a successful result holds at
            // most one rank.
            SteamAPICall_t handle = SteamUserStats.DownloadLeaderboardEntriesForUsers(leaderboard, new CSteamID[] { SteamUser.GetSteamID() }, 1);
            leaderboardScoresDownloaded.Set(handle);

            currentEntriesRequest = new AsyncRequest<WWRank[]>();

            return currentEntriesRequest;
        }

        public AsyncRequest<WWRank[]> GetFriendEntries(int start, int end)
        {
            SteamAPICall_t handle = SteamUserStats.DownloadLeaderboardEntries(leaderboard, ELeaderboardDataRequest.k_ELeaderboardDataRequestFriends, start, end);
            leaderboardScoresDownloaded.Set(handle);

            currentEntriesRequest = new AsyncRequest<WWRank[]>();

            return currentEntriesRequest;
        }

        public AsyncRequest<WWRank[]> GetGlobalEntries(int start, int end)
        {
            SteamAPICall_t handle = SteamUserStats.DownloadLeaderboardEntries(leaderboard, ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal, start, end);
            leaderboardScoresDownloaded.Set(handle);

            currentEntriesRequest = new AsyncRequest<WWRank[]>();

            return currentEntriesRequest;
        }

        public AsyncRequest<WWRank[]> GetGlobalEntriesAroundUser(int pageSize)
        {
            // Offsets are relative to the user's position. A page of 8 requests −4 to 4 around the
            // user.
            SteamAPICall_t handle = SteamUserStats.DownloadLeaderboardEntries(leaderboard, ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser, -(pageSize / 2), pageSize / 2);
            leaderboardScoresDownloaded.Set(handle);

            currentEntriesRequest = new AsyncRequest<WWRank[]>();

            return currentEntriesRequest;
        }
        #endregion

        private void OnLeaderboardScoreUploaded(LeaderboardScoreUploaded_t pCallback, bool bIOFailure)
        {
            if (pCallback.m_bSuccess != 0)
            {
                // The success value is whether Steam actually replaced the stored score, not
                // whether the upload happened.
                updateUserScoreRequest.Resolve(AsyncRequest.ResultType.Success, pCallback.m_bScoreChanged != 0);
            }
            else
            {
                updateUserScoreRequest.Resolve(AsyncRequest.ResultType.Failure, false);
            }
        }

        private void OnLeaderboardFindResult(LeaderboardFindResult_t pCallback, bool bIOFailure)
        {
            if (pCallback.m_bLeaderboardFound != 0)
            {
                this.leaderboard = pCallback.m_hSteamLeaderboard;

                ready = true;
            }
        }

        /// <summary>
        /// Converts each downloaded entry into a `WWRank`. Fewer than two details leaves the first
        /// character as `characters[0]` and the trial number as 0. An out-of-range character code
        /// also falls back to `characters[0]` for the first slot, or an empty ID for the second.
        /// Display names come from the local Steam friends cache.
        /// </summary>
        private void OnLeaderboardScoresDownloaded(LeaderboardScoresDownloaded_t pCallback, bool bIOFailure)
        {
            this.leaderboardEntries = pCallback.m_hSteamLeaderboardEntries;
            var rankData = new WWRank[pCallback.m_cEntryCount];

            for (int i = 0; i < pCallback.m_cEntryCount; i++)
            {
                var entry = new LeaderboardEntry_t();

                int[] data = new int[3];
                // Asks for up to three details, which matches the largest layout written by
                // `UpdateScore`.
                SteamUserStats.GetDownloadedLeaderboardEntry(leaderboardEntries, i, out entry, data, 3);

                string firstCharacter = characters[0].ShortName;
                string secondCharacter = string.Empty;
                int trialNumber = 0;

                if (entry.m_cDetails >= 2)
                {
                    if (data[0] >= 0 && data[0] < characters.Length)
                    {
                        firstCharacter = characters[data[0]].ShortName;
                    }

                    trialNumber = data[1];

                    if (entry.m_cDetails > 2 && data[2] >= 0 && data[2] < characters.Length)
                    {
                        secondCharacter = characters[data[2]].ShortName;
                    }
                }

                rankData[i] = new WWRank
                {
                    Rank = entry.m_nGlobalRank,
                    Score = entry.m_nScore,
                    CharacterID = firstCharacter,
                    SecondCharacterID = secondCharacter,
                    TrialNumber = trialNumber,
                    Username = SteamFriends.GetFriendPersonaName(entry.m_steamIDUser)
                };
            }

            currentEntriesRequest.Resolve(AsyncRequest.ResultType.Success, rankData);
        }
    }
}
