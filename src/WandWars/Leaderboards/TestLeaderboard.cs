/*
 * Simulates `ILeaderboard` with an in-memory 20-entry board for use without Steam. Entry range
 * requests resolve after a one-second coroutine run on the `Game` singleton. The count and
 * user-rank requests resolve immediately. Friend and global queries return the same data.
 */
using Staple;
using System.Collections;
using UnityEngine;

namespace WandWars
{
    public class TestLeaderboard : ILeaderboard
    {
        private bool ready;
        private string name;
        private AsyncRequest<WWRank[]> currentEntriesRequest;
        private AsyncRequest<bool> updateUserScoreRequest;
        private WWRank[] leaderboard;
        private Character[] characters;

        public TestLeaderboard(string name)
        {
            this.name = name;
            this.characters = Game.GlobalResources.GetCharacters(true);
        }

        public string Name { get { return name; } }

        public bool IsReady { get { return ready; } }

        /// <summary>
        /// Builds ranks 1–20 with scores falling linearly: index 0 gets (1 − 1/20) × 100000 =
        /// 95000, and index 19 gets 0. Each entry has random characters and a trial number from 1
        /// to 29, since the integer `Random.Range` excludes its maximum. The username is longer
        /// than the browser's default 17-character display limit.
        /// </summary>
        public void Init()
        {
            ready = true;

            leaderboard = new WWRank[20];

            for (int i = 0; i < leaderboard.Length; i++)
            {
                leaderboard[i] = new WWRank {
                    Rank = i + 1,
                    Score = (int)((1f - ((float)(i + 1) / (float)leaderboard.Length)) * 100000f),
                    CharacterID = RandomUtility.PickRandom(characters).ShortName,
                    SecondCharacterID = RandomUtility.PickRandom(characters).ShortName,
                    TrialNumber = Random.Range(1, 30),
                    Username = "Username that could be quite long lets truncate it"
                };
            }
        }
        
        public AsyncRequest<int> GetEntryCount()
        {
            var request = new AsyncRequest<int>();

            request.Resolve(AsyncRequest.ResultType.Success, leaderboard.Length);

            return request;
        }

        public AsyncRequest<bool> UpdateScore(WWRank wwRank)
        {
            updateUserScoreRequest = new AsyncRequest<bool>();

            // The coroutine has to run on a MonoBehaviour, because this class isn't one.
            SingletonBehaviour<Game>.Instance.StartCoroutine(UpdateScore());

            return updateUserScoreRequest;
        }

        private IEnumerator UpdateScore()
        {
            yield return new WaitForSeconds(1f);

            updateUserScoreRequest.Resolve(AsyncRequest.ResultType.Success, true);
        }

        /// <summary>
        /// Always reports the entry at array index 12, which has rank 13, as the player's.
        /// </summary>
        public AsyncRequest<WWRank[]> GetUserRank()
        {
            currentEntriesRequest = new AsyncRequest<WWRank[]>();

            var data = new WWRank[] { leaderboard[12] };
            currentEntriesRequest.Resolve(AsyncRequest.ResultType.Success, data);

            return currentEntriesRequest;
        }

        public AsyncRequest<WWRank[]> GetFriendEntries(int start, int end)
        {
            currentEntriesRequest = new AsyncRequest<WWRank[]>();

            SingletonBehaviour<Game>.Instance.StartCoroutine(GetEntries(start, end));

            return currentEntriesRequest;
        }

        /// <summary>
        /// Converts the 1-based start to a 0-based index and caps the end at the board length.
        /// Start 17, end 25 gives indices 16–19 (ranks 17–20). Start 1, end 9 gives nine entries
        /// (ranks 1–9).
        /// </summary>
        private IEnumerator GetEntries(int start, int end)
        {
            yield return new WaitForSeconds(1f);

            int realEnd = Mathf.Min(end, leaderboard.Length);
            int realStart = Mathf.Clamp(start - 1, 0, realEnd);

            WWRank[] data = new WWRank[realEnd - realStart];

            for (int i = 0; i < data.Length; i++)
            {
                data[i] = leaderboard[realStart + i];
            }

            currentEntriesRequest.Resolve(AsyncRequest.ResultType.Success, data);
        }

        public AsyncRequest<WWRank[]> GetGlobalEntries(int start, int end)
        {
            currentEntriesRequest = new AsyncRequest<WWRank[]>();

            SingletonBehaviour<Game>.Instance.StartCoroutine(GetEntries(start, end));

            return currentEntriesRequest;
        }

        public AsyncRequest<WWRank[]> GetGlobalEntriesAroundUser(int pageSize)
        {
            currentEntriesRequest = new AsyncRequest<WWRank[]>();

            // Ignores the player and always asks for ranks 7 to 7 + `pageSize`. For a page of 8
            // that yields nine entries, ranks 7–15.
            SingletonBehaviour<Game>.Instance.StartCoroutine(GetEntries(7, 7 + pageSize));

            return currentEntriesRequest;
        }
    }
}
