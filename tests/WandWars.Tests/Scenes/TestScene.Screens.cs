using System;
using System.Collections.Generic;
using InControl;
using Staple;
using UnityEngine;

namespace WandWars.Tests
{
    // For the leaderboard, achievement, audio and camera job tests: the loser screen's own parts, a start with saved
    // settings, and a versus match started from the lobby as its stage selection starts it.
    public static partial class TestScene
    {
        /// <summary>The loser screen's parts that are the game's own components (when not built yet): the Retry/Menu
        /// dialog, the leaderboards button and the device button shown with them.</summary>
        static partial void BuildScreenPrefabs(ArcadeResources arcade)
        {
            LoserScreen loser = arcade.LoserScreen;
            if (loser.MenuDialog == null)
                loser.MenuDialog = MenuDialog("MenuDialog", loser);
            if (loser.LeaderboardsButton == null)
                loser.LeaderboardsButton = MenuButton("LeaderboardsButton", loser);
            if (loser.Buttons == null || loser.Buttons.Length == 0)
                loser.Buttons = new[] { DeviceButton("Button", loser) };
        }

        /// <summary>A first start in which the player changes the settings and the game saves them, then a restart
        /// that reads them (the save folder kept).</summary>
        public static Game BootWithSettings(Action<GameSettings> change)
        {
            Boot();
            change(Game.Settings);
            Game.Settings.Save();
            return Boot(Application.dataPath);
        }

        /// <summary>From the lobby's main menu: the wizard on the first pad against the vampire on the second, a
        /// Deathmatch of that length on EggArena_A made by the lobby; runs until it is the game's state (its arena still
        /// loading behind the transition).</summary>
        public static Deathmatch StartDeathmatch(InputDevice one, InputDevice two, int scoreLimit = 2)
        {
            GameLobby.Players = new List<Player>
            {
                new Player(Game.GlobalResources.FindCharacter("wizard"), PlayerNumber.One, one),
                new Player(Game.GlobalResources.FindCharacter("vampire"), PlayerNumber.Two, two)
            };
            GameLobby.SelectedStage = "EggArena_A";
            GameLobby.MatchConfig.MatchType = MatchType.Deathmatch;
            GameLobby.MatchConfig.ScoreLimit = scoreLimit;
            GameLobby.Instance.CreateNextState();
            FrameRunner.RunUntil(() => Game.State is Deathmatch, 300);
            return Game.State as Deathmatch;
        }
    }
}
