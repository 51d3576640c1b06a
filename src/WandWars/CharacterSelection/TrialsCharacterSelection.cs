/*
 * Runs character selection for the trials mode. A coroutine loop lets the player open a
 * leaderboard browser, and the box's Next call moves into a Ready state that freezes input and,
 * after a delay, loads a challenge for the lobby's players. Ready is one-way here: once set,
 * StartGame returns early, the Run loop exits, and PressedBack is ignored because navigation
 * events are turned off.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Staple;

namespace WandWars
{
    public class TrialsCharacterSelection : CharacterSelection
    {
        public enum SelectionState
        {
            SelectingCharacter,
            Ready
        }

        public float StageLoadDelay = 0.5f;
        public UnityEvent OnBackWasPressed;
        public GameObject HighestScoreObject;
        public Text HighestScorePoints;
        public Text HighestScoreTrialNumber;
        public LeaderboardBrowser LeaderboardBrowser;
        public MenuButton LeaderboardButton;

        public SelectionState State { get; private set; }

        bool started;
        CampaignDifficulty selectedDifficulty;
        CampaignSession campaignSession;

        /// <summary>
        /// The leaderboard button is shown only when the game reports leaderboards as available,
        /// which is the same check that gates Action3 in Run.
        /// </summary>
        public override void Enter()
        {
            base.Enter();

            LeaderboardButton.gameObject.SetActive(Game.LeaderboardAvailable);
            SetState(SelectionState.SelectingCharacter);
        }
        /// <summary>
        /// Polls once per frame until Ready. While the leaderboard browser is open, every box is
        /// frozen, so character input doesn't reach the boxes underneath.
        /// </summary>
        protected override IEnumerator Run()
        {
            while (this.State != SelectionState.Ready)
            {
                if (Game.LeaderboardAvailable && menuActions.Action3.WasPressed)
                {
                    for (int i = 0; i < boxes.Length; i++)
                    {
                        boxes[i].SetState(CharacterSelectionBox.SelectionState.Frozen);
                    }
                    LeaderboardBrowser.Show();
                    while (LeaderboardBrowser.Enabled)
                    {
                        yield return null;
                    }
                    // Focus goes back to the leaderboard button, and a frame passes before the
                    // boxes are unfrozen, so the press that closed the browser isn't also read by
                    // a box.
                    LeaderboardButton.Select();
                    yield return null;
                    for (int i = 0; i < boxes.Length; i++)
                    {
                        boxes[i].SetState(CharacterSelectionBox.SelectionState.Active);
                    }
                    ReadyButton.gameObject.SetActive(false);
                }
                yield return null;
            }
        }
        /// <summary>
        /// The config comes from a per-slot array indexed by box position, so the array needs an
        /// entry for every box.
        /// </summary>
        protected override void SetSelectionConfig(CharacterSelectionBox box, int boxIndex)
        {
            box.SelectionConfig = Game.UISettings.TrialsSelectionConfig[boxIndex];
        }
        
        /// <summary>
        /// Entering Ready freezes every box, clears the focused object and stops navigation events.
        /// PressedBack checks that last flag to ignore back presses after the game has started.
        /// </summary>
        public void SetState(SelectionState state)
        {
            this.State = state;
            if (this.State == SelectionState.Ready)
            {
                for (int i = 0; i < boxes.Length; i++)
                {
                    boxes[i].SetState(CharacterSelectionBox.SelectionState.Frozen);
                }
                EventSystem.current.SetSelectedGameObject(null);
                EventSystem.current.sendNavigationEvents = false;
            }
        }

        /// <summary>
        /// Back is ignored for a frozen box or after Ready, so a back press during the load delay
        /// can't return to the previous screen.
        /// </summary>
        protected override void PressedBack(CharacterSelectionBox box)
        {
            if ((box.State == CharacterSelectionBox.SelectionState.Frozen) || !EventSystem.current.sendNavigationEvents)
            {
                return;
            }

            this.Previous();
        }

        public override void Next()
        {
            base.Next();
            StartGame();
        }

        /// <summary>
        /// The early return makes the challenge load get scheduled only once, even if Next or
        /// StartGame is called again during StageLoadDelay.
        /// </summary>
        public void StartGame()
        {
            if (this.State == SelectionState.Ready)
            {
                return;
            }
            SetState(SelectionState.Ready);
            this.ExecuteAfter(StageLoadDelay, () =>
            {
                GameLobby.Instance.SetNextState(ArcadeDirector.LoadChallenge(GameLobby.Players, true));
            });
        }

        /// <summary>
        /// Does nothing here, so calls from the shared selection code leave the event system's
        /// selection as it is.
        /// </summary>
        public override void TrySetSelectedGameObject()
        {
        }
    }
}
