/*
 * Shows a paged, animated leaderboard menu on top of `Game.Leaderboard`. `Show` enables the panel
 * and starts a refresh, and `Update` fades the canvas, reads back input and reads up/down paging.
 * Each refresh runs as a coroutine that waits for the board, then fetches the entry count, the
 * player's rank and one page of entries, with a timeout on each request. On success a second
 * coroutine fills the fixed pool of entry widgets one at a time. The `State` field gates input:
 * while it is `Loading` the carousel and paging are disabled, and `LeaderboardTypeToggle` also
 * reads it.
 */
using InControl;
using Staple;
using System;
using System.Collections;
using System.Globalization;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace WandWars
{
    public class LeaderboardBrowser : MonoBehaviour
    {
        public enum LeaderboardViewType { 
            Global,
            Friends,
            Top
        }

        public LeaderboardViewType ViewType;

        public enum LeaderboardState { 
            Normal,
            Loading
        }

        public LeaderboardState State;

        public bool Enabled;
        public MenuButton BackButton;

        public UIDeviceButton[] Buttons;
        public SimpleCarousel Carousel;

        public Transform EntryContainer;
        public LeaderboardBrowserEntry EntryPrefab;

        public GameObject LoadingGraphic;

        public MenuButton UpArrow;
        public MenuButton DownArrow;

        public GameObject NewHighScoreMessage;

        /// <summary>
        /// Read once in `Awake` to size the entry widget pool. Changing it afterwards alters
        /// request ranges and paging but not how many widgets exist.
        /// </summary>
        public int PageSize = 8;

        /// <summary>
        /// Alpha units per second. At 7, a full fade from 0 to 1 takes about 0.14 seconds.
        /// </summary>
        public float ShowSpeed = 7f;
        
        public float EntryShowDelay = 0.05f;

        public int MaxUsernameChars = 17;

        /// <summary>
        /// Seconds of unscaled time to wait for each leaderboard request before giving up and
        /// moving on.
        /// </summary>
        public float AsyncResultTimeout = 10f;

        private CanvasGroup canvasGroup;
        private MenuActions menuActions;

        private SimpleCarousel carousel;

        /// <summary>
        /// A pool of `PageSize` widgets created in `Awake` and reused for every page. `ranks` holds
        /// the data last handed to them, and its first element drives paging and arrow visibility.
        /// </summary>
        private LeaderboardBrowserEntry[] entries;
        private WWRank[] ranks;
        private int leaderboardSize;
        /// <summary>
        /// Stays at its default, with `Rank` 0, until a user-rank request succeeds. A rank of 0
        /// turns off highlight updates in `SetEntry`. A failed later request keeps the previous
        /// value.
        /// </summary>
        private WWRank playerRank;

        private void Awake()
        {
            canvasGroup = GetComponent<CanvasGroup>();
            canvasGroup.alpha = 0f;

            menuActions = new MenuActions();
            menuActions.CreateDefaultBindings();

            var viewTypes = Enum.GetValues(typeof(LeaderboardViewType));

            foreach (LeaderboardViewType viewType in viewTypes)
            {
                // Adds one carousel item per enum value, in declaration order. The getter and
                // setter bind the carousel directly to `ViewType`.
                Carousel.Items.Add(new SimpleCarousel.ListItem { Label = viewType.ToString(), Value = viewType });
            }

            Carousel.ValueBindingGetter = delegate ()
            {
                return ViewType;
            };

            Carousel.ValueBindingSetter = delegate(object val)
            {
                ViewType = (LeaderboardViewType)val;
            };

            // Any carousel change triggers a fresh first-page fetch for the newly chosen view.
            Carousel.OnValueChanged.AddListener(OnCarouselChange);
            
            entries = new LeaderboardBrowserEntry[PageSize];

            for (int i = 0; i < entries.Length; i++)
            {
                var entry = EntryContainer.InstantiateAndParent<LeaderboardBrowserEntry>(EntryPrefab);
                entry.Enable(false);
                entries[i] = entry;
            }

        }

        private void OnCarouselChange()
        {
            RefreshLeaderboard();
        }

        private void SetState(LeaderboardState state)
        {
            State = state;
            LoadingGraphic.SetActive(State == LeaderboardState.Loading);
        }

        private void Start()
        {
        }

        private void OnDestroy()
        {
            menuActions.Destroy();
        }

        private void Update()
        {
            // Fades toward 1 while enabled and toward 0 after `Hide`. The game object itself stays
            // active.
            canvasGroup.alpha = Mathf.MoveTowards(canvasGroup.alpha, Enabled ? 1f : 0f, Time.deltaTime * ShowSpeed);

            Carousel.Enabled = Enabled && State != LeaderboardState.Loading;

            if (Enabled)
            {
                if (menuActions.Back.WasPressed)
                {
                    Hide();
                }

                // Paging only works while no refresh is in flight, so a second page request can't
                // start before `ranks` reflects the current page.
                if (State == LeaderboardState.Normal)
                {
                    if (menuActions.Up.WasPressed)
                    {
                        GoToNextPage(-1);
                    }
                    else if (menuActions.Down.WasPressed)
                    {
                        GoToNextPage(1);
                    }
                }
            }
        }

        /// <summary>
        /// Pages relative to the first rank currently shown. With `PageSize` 8 and 20 entries: from
        /// rank 9, down targets 17; from 17, down stops because 25 ≥ 20; from 3, up clamps to 1;
        /// from 1, up stops.
        /// </summary>
        private void GoToNextPage(int direction)
        {
            if (ranks != null && ranks.Length > 0)
            {
                var currentStart = ranks[0].Rank;

                int startRank = Mathf.Clamp(currentStart + (direction * PageSize), 1, leaderboardSize);

                if ((direction < 0 && currentStart <= 1) || (direction > 0 && currentStart + direction * PageSize >= leaderboardSize))
                {
                    return;
                }

                if (direction > 0)
                {
                    DownArrow.Select();
                }
                else
                {
                    UpArrow.Select();
                }

                // Passing a `startRank` switches the Global view from around-user mode to explicit
                // ranges.
                RefreshLeaderboard(startRank, direction);
            }
        }

        /// <summary>
        /// Entries are hidden first, so stale rows from an earlier view don't flash during the
        /// fade-in. Each device button is given the currently active input device.
        /// </summary>
        public void Show()
        {
            gameObject.SetActive(true);

            HideAllEntries();

            foreach (var button in Buttons)
            {
                button.SetInputDevice(InputManager.ActiveDevice);
            }

            Enabled = true;

            BackButton.Select();

            // The back button is selected first, then the event system selection moves to the
            // carousel, so the carousel ends up focused.
            EventSystem.current.SetSelectedGameObject(Carousel.gameObject);

            RefreshLeaderboard();
        }

        /// <summary>
        /// Stopping all coroutines cancels any pending refresh and entry reveal. Only the most
        /// recent request ends up on screen.
        /// </summary>
        public Coroutine RefreshLeaderboard(int? startRank = null, int direction = 0)
        {
            StopAllCoroutines();
            return StartCoroutine(RefreshLeaderboardAsync(startRank, direction));
        }

        private IEnumerator RefreshLeaderboardAsync(int? startRank, int direction)
        {
            SetState(LeaderboardState.Loading);

            // No timeout here: if the board never becomes ready, the browser stays in `Loading`.
            while (!Game.Leaderboard.IsReady)
            {
                yield return null;
            }

            leaderboardSize = 0;

            var sizeRequest = Game.Leaderboard.GetEntryCount();

            float t = AsyncResultTimeout;

            // Unscaled time keeps the timeout running even when the game's time scale is zero.
            // After a timeout the request is read as-is and counts only if its result is
            // `Success`.
            while (!sizeRequest.Resolved && t > 0f)
            {
                t -= Time.unscaledDeltaTime;
                yield return null;
            }

            if (sizeRequest.Result == AsyncRequest.ResultType.Success)
            {
                // If the count request fails, `leaderboardSize` stays 0, which later hides both
                // arrows.
                leaderboardSize = sizeRequest.Data;
            }

            var playerRankRequest = Game.Leaderboard.GetUserRank();

            t = AsyncResultTimeout;

            while (!playerRankRequest.Resolved && t > 0f)
            {
                t -= Time.unscaledDeltaTime;
                yield return null;
            }

            if (playerRankRequest.Result == AsyncRequest.ResultType.Success && 
                playerRankRequest.Data != null && 
                playerRankRequest.Data.Length > 0)
            {
                playerRank = playerRankRequest.Data[0];
            }

            // By default the range is 1 to 1 + `PageSize` (1–9 for a page of 8). With a start rank
            // the end is capped at the board size: start 17 on a 20-entry board gives 17–20.
            int start = 1;
            int end = start + PageSize;

            if (startRank.HasValue)
            {
                start = startRank.Value;
                end = Mathf.Min(startRank.Value + PageSize, leaderboardSize);
            }

            AsyncRequest<WWRank[]> asyncRequest = null;

            if (ViewType == LeaderboardViewType.Global)
            {
                // The first Global page is centred on the player rather than starting at rank 1.
                // Friends and Top always use the numeric range.
                if (!startRank.HasValue)
                {
                    asyncRequest = Game.Leaderboard.GetGlobalEntriesAroundUser(PageSize);
                }
                else
                {
                    asyncRequest = Game.Leaderboard.GetGlobalEntries(start, end);
                }
            }
            else if (ViewType == LeaderboardViewType.Friends)
            {
                asyncRequest = Game.Leaderboard.GetFriendEntries(start, end);
            }
            else if (ViewType == LeaderboardViewType.Top)
            {
                asyncRequest = Game.Leaderboard.GetGlobalEntries(start, end);
            }

            t = AsyncResultTimeout;

            while (!asyncRequest.Resolved && t > 0f)
            {
                t-= Time.unscaledDeltaTime;
                yield return null;
            }

            if (asyncRequest.Result == AsyncRequest.ResultType.Success)
            {
                // `StartCoroutine` runs `ShowEntriesAsync` up to its first yield immediately. That
                // means `ranks` is already replaced when `RefreshArrows` reads it on the next
                // line.
                StartCoroutine(ShowEntriesAsync(asyncRequest.Data, direction));
            }

            RefreshArrows();
            // The state returns to `Normal` even after a failure or timeout, so input is
            // re-enabled and the previous page's `ranks` remains the paging reference.
            SetState(LeaderboardState.Normal);
        }

        /// <summary>
        /// Replaces `ranks`, hides every row, then reveals rows one by one, waiting
        /// `EntryShowDelay` between each. Rows with no matching rank stay hidden.
        /// </summary>
        private IEnumerator ShowEntriesAsync(WWRank[] rankData, int direction)
        {
            ranks = rankData;
            HideAllEntries();

            // Unity's `Mathf.Sign` returns 1 for 0, so a plain refresh (direction 0) reveals rows
            // top to bottom, the same as paging down. Paging up reveals from the bottom row
            // upward.
            direction = (int)Mathf.Sign(direction);

            if (direction > 0)
            {
                for (int i = 0; i < entries.Length; i++)
                {
                    var entry = entries[i];

                    if (i < ranks.Length)
                    {
                        // `SetEntry` must run before `Enable(true)`, because `Enable` reads
                        // `IsHighlighted` to choose the background sprite.
                        SetEntry(entry, ranks[i]);
                        entry.Enable(true);
                        yield return new WaitForSeconds(EntryShowDelay);
                    }
                }
            }
            else
            {
                for (int i = entries.Length - 1; i >= 0; i--)
                {
                    var entry = entries[i];

                    if (i < ranks.Length)
                    {
                        SetEntry(entry, ranks[i]);
                        entry.Enable(true);
                        yield return new WaitForSeconds(EntryShowDelay);
                    }
                }
            }
        }

        private void HideAllEntries()
        {
            if (entries != null)
            {
                for (int i = 0; i < entries.Length; i++)
                {
                    entries[i].Enable(false);
                }
            }
        }

        private void RefreshArrows()
        {
            // Arrows appear only when the board is larger than one page. Example with 20 entries
            // and page 8: showing from rank 9, up is visible (9 ≠ 1) and down is visible (17 <
            // 20); showing from 17, down hides (25 ≥ 20).
            if (ranks != null && ranks.Length > 0 && leaderboardSize > PageSize)
            {   
                UpArrow.gameObject.SetActive(ranks[0].Rank != 1);
                DownArrow.gameObject.SetActive(ranks[0].Rank + PageSize < leaderboardSize);
            }
            else
            {
                UpArrow.gameObject.SetActive(false);
                DownArrow.gameObject.SetActive(false);
            }
        }

        private void SetEntry(LeaderboardBrowserEntry entry, WWRank rank)
        {
            entry.Rank.text = rank.Rank + ".";

            var username = rank.Username;

            // Keeps the first `MaxUsernameChars` characters and appends "...", so a truncated name
            // is three characters longer than the limit.
            if (username.Length > MaxUsernameChars)
            {
                username = username.Substring(0, MaxUsernameChars) + "...";
            }

            entry.Name.text = username;
            
            // Uses invariant culture with no decimals, so 95000 renders as "95,000" regardless of
            // the system locale.
            entry.Score.text = string.Format(CultureInfo.InvariantCulture, "{0:N0}", rank.Score);
                
            entry.Portrait.sprite = Game.GlobalResources.Characters[rank.CharacterID].LeaderboardPortrait;

            entry.TrialNumber.text = "#" + rank.TrialNumber;
                
            // When the player's rank is unknown (0), the widget's previous highlight flag is left
            // as it was.
            if (playerRank.Rank != 0)
            {
                entry.IsHighlighted = rank.Rank == playerRank.Rank;
            }

            // The second portrait only shows for two-character entries; an empty ID hides it.
            if (!string.IsNullOrEmpty(rank.SecondCharacterID))
            {
                entry.SecondPortrait.enabled = true;
                entry.SecondPortrait.sprite = Game.GlobalResources.Characters[rank.SecondCharacterID].LeaderboardPortrait;
            }
            else
            {
                entry.SecondPortrait.enabled = false;
            }
        }

        /// <summary>
        /// Stops any in-flight refresh or reveal, then lets `Update` fade the panel out.
        /// </summary>
        public void Hide()
        {
            StopAllCoroutines();
            Enabled = false;
        }
    }
}
