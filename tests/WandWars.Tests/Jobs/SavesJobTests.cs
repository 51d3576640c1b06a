/*
 * Two save round trips, each writing files during one boot and checking them after a second boot
 * from the same data folder. The first walks the lobby, wins a duel that crosses the cheapest
 * unlock's threshold and stores a solo high score, then reboots and reads back the unlock points,
 * the unlocked characters, the scores and the saved character choice. The second truncates,
 * overwrites or deletes each save file and edits the keyboard bindings before rebooting, then
 * checks that defaults come back, that the files are written anew and that only the edited key
 * accepts.
 */
using System;
using System.IO;
using System.Linq;
using InControl;
using Staple;
using UnityEngine;
using Xunit;

namespace WandWars.Tests
{
    public class SavesJobTests
    {
        [Fact]
        public void UnlocksAHighScoreAndTheLobbysChoicesWrittenInOneRunAreReadInTheNext()
        {
            TestScene.Boot();
            InputDevice one = TestScene.AttachPad("Pad 1"), two = TestScene.AttachPad("Pad 2");
            // The unlock with the lowest cost is the one a single won match can reach; OrderBy
            // then First throws if the unlock list is empty.
            UnlockItem first = Game.GlobalResources.Unlocks.OrderBy(unlock => unlock.PointsToUnlock).First();
            Game.Progress.UnlockPoints = first.PointsToUnlock - 1; // one point short of the pumpkin
            TestScene.ToLobby();

            // the first pad looks at the vampire in versus and goes back; leaving the lobby saves the UI settings
            TestScene.Press(one, InputControlType.DPadRight);
            TestScene.Press(one, InputControlType.Action1);
            TestScene.WaitForPanel<CharacterSelection>();
            TestScene.Press(one, InputControlType.DPadRight);
            TestScene.Press(one, InputControlType.Action2);
            TestScene.WaitForPanel<MainMenuPanel>();

            // a match won: its points fill the bar past the pumpkin, which pops up until a player goes on
            Deathmatch match = TestScene.StartMatch<Deathmatch>(MatchType.Deathmatch, 1, TestScene.Duel(one, two));
            ScoreScreenProgress progress = match.ScoreScreen.Progress;
            TestScene.WinARound(match);
            // Two hundred frames of a tenth of a second give twenty seconds of game time for the
            // round's end and the score screen, where sixtieth-of-a-second frames would need 1200.
            Assert.True(RunInLongerFrames(() => progress.UnlockPopup.activeSelf, 200)); // the round's end, the score screen
            Assert.Equal("New character unlocked!", progress.UnlockMessage.text);
            Assert.Equal("The Pumpkin", progress.UnlockName.text);
            int points = match.Players.Sum(player => player.Points);
            // The points label shows the sum of both players' points after a plus sign, so points
            // of 3 and 1 give "+4".
            Assert.Equal("+" + points, progress.PointsText.text);
            TestScene.Press(one, InputControlType.Action1);
            Assert.True(FrameRunner.RunUntil(() => !progress.UnlockPopup.activeSelf, 60));

            // a trials run's best, as the arcade saves it
            var best = new WWRank { Score = 4200, TrialNumber = 3, CharacterID = "wizard" };
            Game.ScoreSave.InsertScore(best, LeaderboardType.Solo);
            // Saved explicitly, so the score is in the file the reboot reads.
            Game.ScoreSave.Save();
            Assert.Empty(FrameRunner.Errors);

            // Rebooting from the data folder loads state from the files the run above wrote, so
            // each assert below checks what was saved.
            TestScene.Boot(Application.dataPath);
            // Worked example: with the cheapest unlock at 100 points the run starts at 99, and
            // winning 4 points must leave 103 saved.
            Assert.Equal(first.PointsToUnlock - 1 + points, Game.Progress.UnlockPoints);
            Assert.False(Game.GlobalResources.FindCharacter("pumpkin").Locked);
            Assert.False(Game.GlobalResources.FindCharacter("scarecrow").Locked); // comes with the pumpkin
            Assert.Equal(best, Game.ScoreSave.GetHighScore(LeaderboardType.Solo));
            // A leaderboard with nothing inserted still returns a rank, with a score of 0.
            Assert.Equal(0, Game.ScoreSave.GetHighScore(LeaderboardType.Duo).Score);
            // Box 1 is the first pad's box; its saved index points into the full character list
            // and must name the vampire reached by the one right press in character selection.
            Assert.Equal("vampire", Game.GlobalResources.GetCharacters()[Game.UISettings.CharacterSelectionConfig[1].CharacterIndex].ShortName);
            Assert.Empty(FrameRunner.Errors);
        }

        [Fact]
        public void BrokenHalfAndMissingSavesFallBackToDefaultsAndAnEditedKeyBindingMovesTheKeyboardsAccept()
        {
            TestScene.Boot();
            string folder = Application.dataPath;
            Game.Settings.MaxFPS = 90;
            Game.Settings.Save();
            string settings = File.ReadAllText(folder + "/settings.json");
            // Only the first half of the JSON is kept, so the settings file no longer parses and
            // the MaxFPS of 90 saved above must not survive.
            File.WriteAllText(folder + "/settings.json", settings.Substring(0, settings.Length / 2));
            // The progress file is replaced by five bytes that do not form a saved progress.
            File.WriteAllBytes(folder + "/save.dat", new byte[] { 0x57, 0x57, 0x00, 0xff, 0x13 });
            File.Delete(folder + "/score_save.dat");
            string bindings = File.ReadAllText(folder + "/keyboard_bindings.txt");
            // The binding stored for "A" moves from C to A; the replace only matches if the saved
            // JSON has exactly the spacing in "\"A\": ".
            File.WriteAllText(folder + "/keyboard_bindings.txt", bindings.Replace("\"A\": " + (int)KeyCode.C, "\"A\": " + (int)KeyCode.A));

            TestScene.Boot(folder);
            // 150 is the default MaxFPS the broken settings fall back to, and 1 the default game
            // volume.
            Assert.Equal(150, Game.Settings.MaxFPS);
            Assert.Equal(1f, Game.Settings.GameVolume);
            Assert.Equal(0, Game.Progress.UnlockPoints);
            Assert.Equal(Game.GlobalResources.DefaultUnlockedContent, Game.Progress.UnlockedContent);
            Assert.Empty(Game.ScoreSave.ScoreBoard);
            Assert.Equal(0, Game.ScoreSave.GetHighScore(LeaderboardType.Solo).Score);
            // The boot writes fresh files: the score file exists again, and the progress and
            // settings files now hold the defaults.
            Assert.True(File.Exists(folder + "/score_save.dat"));
            Assert.Equal(0, DataSerializer.DeserializeFromBytes<GameProgress>(File.ReadAllBytes(folder + "/save.dat")).UnlockPoints);
            Assert.Equal(150, DataSerializer.Deserialize<GameSettings>(File.ReadAllText(folder + "/settings.json")).MaxFPS);

            // the keyboard alone: its old accept key does nothing in the main menu, the new one opens versus
            TestScene.ToLobby();
            TestScene.PressKey(KeyCode.RightArrow); // from the tutorial to versus
            TestScene.PressKey(KeyCode.C);
            FrameRunner.Run(30);
            // C, the accept key before the edit, leaves the main menu where it was after thirty
            // frames.
            Assert.IsType<MainMenuPanel>(GameLobby.CurrentPanel);
            TestScene.PressKey(KeyCode.A);
            var box = TestScene.WaitForPanel<CharacterSelection>().GetComponentInChildren<CharacterSelectionBox>();
            // The second A confirms the keyboard's box, so the new binding works beyond the main
            // menu too.
            TestScene.PressKey(KeyCode.A);
            Assert.True(FrameRunner.RunUntil(() => box.State == CharacterSelectionBox.SelectionState.Confirmed, 10));
            Assert.Empty(FrameRunner.Errors);
        }

        /// <summary>Runs frames of a tenth of a second (fewer frames for the same time) until the condition holds.</summary>
        private static bool RunInLongerFrames(Func<bool> condition, int maxFrames)
        {
            FrameRunner.FrameTime = 0.1f;
            bool held = FrameRunner.RunUntil(condition, maxFrames);
            // The frame time is reset to a sixtieth of a second, not to the value it had before
            // the call.
            FrameRunner.FrameTime = 1f / 60f;
            return held;
        }
    }
}
