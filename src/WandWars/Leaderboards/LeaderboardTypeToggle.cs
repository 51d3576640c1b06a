/*
 * Switches `Game` between its two leaderboard types and labels the current one. The toggle reacts
 * to a configurable controller button only while the linked browser is enabled and not loading.
 * Each switch changes the type, updates the label and refetches the board.
 */
using UnityEngine;
using UnityEngine.UI;

namespace WandWars
{
    public class LeaderboardTypeToggle : MonoBehaviour
    {
        public Text BoardName;
        public string SoloBoardName = "1 player";
        public string DuoBoardName = "2 players";
        public MenuButton Button;
        public InControl.InputControlType ToggleControlType;

        public LeaderboardBrowser Browser;

        /// <summary>
        /// The label is set from the current type before the object deactivates itself, so it reads
        /// correctly when something later activates it.
        /// </summary>
        private void Awake()
        {
            UpdateUI();
            gameObject.SetActive(false);
        }

        private void Update()
        {
            if (Browser.Enabled && Browser.State != LeaderboardBrowser.LeaderboardState.Loading && InControl.InputManager.ActiveDevice.GetControl(ToggleControlType).WasPressed)
            {
                ToggleToNextLeaderboard();
                // The browser has to refetch after `Game.SetLeaderboardType`, because its existing
                // rows belong to the previous board.
                Browser.RefreshLeaderboard();
                Button.Select();
            }
        }

        public void ToggleToNextLeaderboard()
        {
            // Cycles between the enum values 0 and 1: adding one and taking modulo 2 maps 0 to 1
            // and 1 to 0.
            LeaderboardType type = (LeaderboardType)(((int)Game.LeaderboardType + 1) % 2);
            
            Game.SetLeaderboardType(type);
            UpdateUI();
        }

        private void UpdateUI()
        {
            if (Game.LeaderboardType == LeaderboardType.Solo)
            {
                BoardName.text = SoloBoardName;
            }
            else
            {
                BoardName.text = DuoBoardName;
            }
        }
    }
}
