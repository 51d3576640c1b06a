/*
 * Drives a booted test scene frame by frame to check how arcade trial scores reach the screen and
 * the Steam leaderboard wrapper. Two tests play through the lobby with attached pads. One loses a
 * solo run without Steam and reads the loser screen. The other starts runs from the tutorial
 * ground through StartTrials and reads the high score display, first for a saved solo score and
 * then for an empty duo board. The last two tests call SteamLeaderboard directly and read back
 * what SteamUserStats recorded or returned.
 */
using System.Collections.Generic;
using System.Linq;
using InControl;
using Staple;
using Steamworks;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using Object = UnityEngine.Object;

namespace WandWars.Tests
{
    public class LeaderboardJobTests
    {
        [Fact]
        public void WithoutSteamTheLoserScreenShowsTheRunsScoreAndTrialAndNoLeaderboards()
        {
            TestScene.Boot();
            // Everything below assumes no leaderboard after boot, which is why the leaderboards
            // button must stay hidden.
            Assert.False(Game.LeaderboardAvailable);
            TestScene.RegisterTrialHazard();
            InputDevice pad = TestScene.AttachPad();
            TestScene.ToLobby();
            // The saved solo best is 120 points at trial 3, and the run below ends in trial 1, so
            // no new high score is expected.
            Game.ScoreSave.InsertScore(new WWRank { Score = 120, TrialNumber = 3, CharacterID = "wizard" }, LeaderboardType.Solo);

            // a run that starts at the first trial, as the loser screen's Retry starts one; once the trial's foes are
            // out, the player walks onto the lethal tile after each spawn until no life is left
            var players = new List<Player> { new Player(Game.GlobalResources.FindCharacter("wizard"), PlayerNumber.One, pad) };
            // Unlike StartTrials, no second argument is passed, so the run starts at the first
            // trial rather than on the tutorial ground.
            GameLobby.Instance.SetNextState(ArcadeDirector.LoadChallenge(players));
            // Waits for the computer player's foes to exist so the run is really under way before
            // the player is moved.
            Assert.True(FrameRunner.RunUntil(() => Game.State is Arcade && ArcadeDirector.ComputerPlayer.Entities.Count > 0, 600));
            Player player = players[0];
            // Adds half a tile in each axis to LethalTileAt, so the walk targets a point inside
            // the tile rather than its corner.
            Vector2 tile = TestScene.LethalTileAt + new Vector2(0.5f, 0.5f);
            // Each pass costs one life: wait for a respawned body with input on, walk onto the
            // tile, wait for the body to go, then run two frames so the match can update its state
            // before the condition is read again.
            while (Game.Match.MatchState != MatchState.Failure)
            {
                Assert.True(FrameRunner.RunUntil(() => player.HasEntities && PlayerInput.Enabled, 600));
                Assert.True(TestScene.Walk(player, tile));
                Assert.True(FrameRunner.RunUntil(() => !player.HasEntities, 300));
                FrameRunner.Run(2);
            }
            LoserScreen loser = null;
            // The assignment inside the lambda keeps the found screen, and waiting for a selected
            // UI object means its menu is live before any button is pressed.
            Assert.True(FrameRunner.RunUntil(() => (loser = Object.FindObjectOfType<LoserScreen>()) != null && EventSystem.current.currentSelectedGameObject != null, 600));
            FrameRunner.Run(10);
            // Compared against the session's own total rather than a fixed number, since the
            // points depend on how the run went.
            Assert.Equal(ArcadeDirector.Session.Points.ToString(), loser.Points.text);
            Assert.Equal("1", loser.TrialNumber.text);
            Assert.False(loser.NewHighScoreMessage.activeSelf); // the saved 120 stands
            Assert.False(loser.LeaderboardsButton.gameObject.activeSelf);

            // the leaderboards' button (X) does nothing
            TestScene.Press(pad, InputControlType.Action3);
            // With no leaderboards, pressing X leaves the screen Active and creates no
            // LeaderboardBrowser.
            Assert.Equal(LoserScreen.LoserScreenState.Active, loser.State);
            Assert.False(loser.LeaderboardsButton.gameObject.activeSelf);
            Assert.Null(Object.FindObjectOfType<LeaderboardBrowser>());
            Assert.Empty(FrameRunner.Errors);
        }

        [Fact]
        public void TheTrialGroundShowsTheSoloHighScoreAndHidesItForAnEmptyDuoBoard()
        {
            TestScene.Boot();
            InputDevice one = TestScene.AttachPad("Pad 1"), two = TestScene.AttachPad("Pad 2");
            TestScene.ToLobby();
            Game.ScoreSave.InsertScore(new WWRank { Score = 120, TrialNumber = 3, CharacterID = "wizard" }, LeaderboardType.Solo);

            // alone, from the tutorial ground as the trials' selection starts a run
            HighScoreDisplay display = StartTrials(new Player(Game.GlobalResources.FindCharacter("wizard"), PlayerNumber.One, one));
            // A solo entry was saved, so the display is shown with that entry's 120 points and
            // trial 3.
            Assert.True(display.gameObject.activeSelf);
            Assert.Equal("120", display.HighestScorePoints.text);
            Assert.Equal("3", display.HighestScoreTrialNumber.text);

            // back to the menu (Start, down to QUIT), and two together: their board is empty
            Assert.True(FrameRunner.RunUntil(() => PlayerInput.Enabled, 600));
            TestScene.Press(one, InputControlType.Start);
            // Ten frames let the pause menu open before it is navigated.
            FrameRunner.Run(10);
            TestScene.Press(one, InputControlType.DPadDown);
            TestScene.Press(one, InputControlType.DPadDown);
            TestScene.Press(one, InputControlType.Action1);
            Assert.NotNull(TestScene.WaitForPanel<MainMenuPanel>());
            // Only the Solo board was written to ScoreSave, so two players' board has nothing to
            // show and the display is hidden.
            display = StartTrials(new Player(Game.GlobalResources.FindCharacter("wizard"), PlayerNumber.One, one),
                new Player(Game.GlobalResources.FindCharacter("vampire"), PlayerNumber.Two, two));
            Assert.False(display.gameObject.activeSelf);
            Assert.Empty(FrameRunner.Errors);
        }

        [Fact]
        public void AScoreSentToSteamAsksTheBoardToKeepTheBestOne()
        {
            TestScene.Boot();
            new SteamLeaderboard("solo").UpdateScore(new WWRank { Score = 120, TrialNumber = 3, CharacterID = "wizard" });
            // Only the upload method is checked, not the score sent.
            Assert.Equal(ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodKeepBest, SteamUserStats.LastUploadScoreMethod);
        }

        [Fact]
        public void SteamEntriesWithAnUnknownCharacterAreReadWithTheFirstCharacterAndNoSecond()
        {
            TestScene.Boot();
            var board = new SteamLeaderboard("duo");
            // Each entry has three detail ints. By the assertions below, the first picks the first
            // character, with -1 falling back to the first of GetCharacters(true); the second is
            // the trial number (4 and 2); and the third never yields a second character, whether
            // -1 or 99.
            SteamUserStats.DownloadedEntries = new[]
            {
                (new LeaderboardEntry_t { m_nGlobalRank = 1, m_nScore = 300, m_cDetails = 3 }, new[] { -1, 4, -1 }),
                (new LeaderboardEntry_t { m_nGlobalRank = 2, m_nScore = 200, m_cDetails = 3 }, new[] { 1, 2, 99 }),
            };
            // The request stays pending until the download callback is dispatched by hand on the
            // next line.
            AsyncRequest<WWRank[]> request = board.GetGlobalEntries(1, 2);
            CallResult<LeaderboardScoresDownloaded_t>.Dispatch(new LeaderboardScoresDownloaded_t { m_cEntryCount = 2 });
            // Cleared after the dispatch so no later read of this static sees these entries.
            SteamUserStats.DownloadedEntries = new (LeaderboardEntry_t, int[])[0];

            Assert.Equal(AsyncRequest.ResultType.Success, request.Result);
            Character[] characters = Game.GlobalResources.GetCharacters(true);
            Assert.Equal(new[] { characters[0].ShortName, characters[1].ShortName }, request.Data.Select(rank => rank.CharacterID));
            Assert.Equal(new[] { string.Empty, string.Empty }, request.Data.Select(rank => rank.SecondCharacterID));
            Assert.Equal(new[] { 4, 2 }, request.Data.Select(rank => rank.TrialNumber));
        }

        /// <summary>A run from the tutorial ground, as TrialsCharacterSelection starts it; its high score display.</summary>
        private static HighScoreDisplay StartTrials(params Player[] players)
        {
            // Passing true starts the run on the tutorial ground, which the wait checks through
            // TrialTutorial and the Pretrialgrounds scene.
            GameLobby.Instance.SetNextState(ArcadeDirector.LoadChallenge(new List<Player>(players), true));
            Assert.True(FrameRunner.RunUntil(() => Game.State is Arcade && ArcadeDirector.CurrentTrial is TrialTutorial && Scene.CurrentScene?.name == "Pretrialgrounds", 300));
            FrameRunner.Run(1);
            // Fails on zero or several displays; true includes inactive ones, which the duo case
            // needs because its display is hidden.
            return Assert.Single(Scene.CurrentScene.GetComponentsInChildren<HighScoreDisplay>(true));
        }
    }
}
