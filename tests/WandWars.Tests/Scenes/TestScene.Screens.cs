using System;
using System.Linq;
using InControl;
using Staple;
using UnityEngine;
using Xunit;

namespace WandWars.Tests
{
    // For the leaderboard, achievement, audio and camera job tests: the loser screen's own parts, a start with saved
    // settings, and a match started from the lobby as its stage selection starts it.
    public static partial class TestScene
    {
        /// <summary>The loser screen's parts that are the game's own components (when not built yet): the Retry/Menu
        /// dialog, the leaderboards button and the device button shown with them.</summary>
        static partial void BuildScreenPrefabs(ArcadeResources arcade)
        {
            // Only parts still unset are built, so a part already assigned is kept as it is.
            LoserScreen loser = arcade.LoserScreen;
            if (loser.MenuDialog == null)
                loser.MenuDialog = MenuDialog("MenuDialog", loser);
            if (loser.LeaderboardsButton == null)
                loser.LeaderboardsButton = MenuButton("LeaderboardsButton", loser);
            // An empty array counts as unbuilt, the same as null.
            if (loser.Buttons == null || loser.Buttons.Length == 0)
                loser.Buttons = new[] { DeviceButton("Button", loser) };
        }

        /// <summary>A first start in which the player changes the settings and the game saves them, then a restart
        /// that reads them (the save folder kept).</summary>
        public static Game BootWithSettings(Action<GameSettings> change)
        {
            // The first boot makes a new temporary save folder, and the settings are saved into
            // it.
            Boot();
            change(Game.Settings);
            Game.Settings.Save();
            // Passing the current dataPath makes the second boot's End keep that folder instead of
            // deleting it, so the restart reads the saved settings.
            return Boot(Application.dataPath);
        }

        /// <summary>The wizard on the first device against the vampire on the second.</summary>
        public static Player[] Duel(InputDevice one, InputDevice two)
        {
            return new[]
            {
                new Player(Game.GlobalResources.FindCharacter("wizard"), PlayerNumber.One, one),
                new Player(Game.GlobalResources.FindCharacter("vampire"), PlayerNumber.Two, two)
            };
        }

        /// <summary>From the lobby's main menu: a match of the type and length between the players, on EggArena_A (a
        /// Spellstorm on one of its own arenas), made by the lobby; runs until it is the game's state (its arena still loading
        /// behind the transition).</summary>
        public static T StartMatch<T>(MatchType type, int scoreLimit, params Player[] players) where T : MatchBase
        {
            GameLobby.Players = players.ToList();
            // Spellstorm gets no stage, because it picks its own arenas.
            GameLobby.SelectedStage = type == MatchType.Spellstorm ? null : "EggArena_A";
            GameLobby.MatchConfig.MatchType = type;
            GameLobby.MatchConfig.ScoreLimit = scoreLimit;
            GameLobby.Instance.CreateNextState();
            // Fails the test if the lobby has not made a state of type T within 300 frames.
            Assert.True(FrameRunner.RunUntil(() => Game.State is T, 300));
            return (T)Game.State;
        }

        /// <summary>A booted game's arena match of the length between two pads' wizard and vampire, run until the fight is on.</summary>
        public static Deathmatch StartDuel(int scoreLimit)
        {
            Boot();
            InputDevice one = AttachPad("Pad 1"), two = AttachPad("Pad 2");
            ToLobby();
            // Coarse frames let the 600-frame limit cover 30 seconds of game time for the
            // transition and arena load. The fine rate is restored once the fight is on.
            FrameRunner.FrameTime = 1f / 20f;
            var match = StartMatch<Deathmatch>(MatchType.Deathmatch, scoreLimit, Duel(one, two));
            Assert.True(FrameRunner.RunUntil(() => PlayerInput.Enabled, 600));
            FrameRunner.FrameTime = 1f / 60f;
            return match;
        }
    }
}
