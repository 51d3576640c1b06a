using System.Linq;
using InControl;
using Staple;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using Object = UnityEngine.Object;

namespace WandWars.Tests
{
    /// <summary>
    /// Drives the trials mode on one pad from the lobby, frame by frame, and checks scoring, lives
    /// and the saved high score.
    /// </summary>
    public class ArcadeJobTests
    {
        [Fact]
        public void FoesScorePointsLivesRunOutAndTheHighScoreIsSavedOnlyWhenBeaten()
        {
            TestScene.Boot();
            TestScene.RegisterTrialHazard();
            InputDevice pad = TestScene.AttachPad();
            TestScene.ToLobby();
            for (int i = 0; i < 3; i++)
                TestScene.Press(pad, InputControlType.DPadRight); // from the tutorial to the campaign
            TestScene.Press(pad, InputControlType.Action1);
            TestScene.WaitForPanel<Panel>();
            TestScene.Press(pad, InputControlType.DPadRight);
            TestScene.Press(pad, InputControlType.DPadRight); // to the trials
            TestScene.Press(pad, InputControlType.Action1);
            TestScene.WaitForPanel<TrialsCharacterSelection>();
            TestScene.Press(pad, InputControlType.Action1);
            TestScene.Press(pad, InputControlType.Action1); // ready
            TestScene.Press(pad, InputControlType.Action2); // back, once ready: ignored
            Assert.True(FrameRunner.RunUntil(() => Game.State is Arcade, 300));
            // Coarser frames from here let each wait below cover more game time for the same frame
            // budget.
            FrameRunner.FrameTime = 1f / 20f;
            // the tutorial ground, whose portal takes the player to the first trial
            var tutorial = (Arcade)Game.State;
            Player player = Assert.Single(ArcadeDirector.Players);
            Assert.IsType<TrialTutorial>(ArcadeDirector.CurrentTrial);
            Assert.Equal("Pretrialgrounds", tutorial.LevelName);
            Assert.Same(pad, player.InputDevice);
            Assert.True(FrameRunner.RunUntil(() => Object.FindObjectOfType<TrialPortal>()?.State == TrialPortal.PortalState.Open, 600));
            Assert.True(TestScene.Walk(player, Vector2.zero));
            ArcadeScreen announcer = null;
            Assert.True(FrameRunner.RunUntil(() => (announcer = Object.FindObjectOfType<ArcadeScreen>()) != null && announcer.gameObject.activeSelf, 600));
            Assert.Equal("1", announcer.WaveNumber.text);
            Assert.Equal(0, ArcadeDirector.CurrentTrial.TrialIndex);
            Assert.Equal("Trialground_A", ((Arcade)Game.State).LevelName);

            // a foe from the trial spawner, hexed and hit by the player's ball, scores its points
            Assert.True(FrameRunner.RunUntil(() => ArcadeDirector.ComputerPlayer.Entities.Count > 0 && ArcadeDirector.ComputerPlayer.Entities.All(foe => foe.gameObject.activeSelf) && PlayerInput.Enabled && Ball.Balls.Count == 1, 600));
            GameEntity beaten = ArcadeDirector.ComputerPlayer.Entities[0];
            // The pooled entity whose Name prefixes the spawned foe's object name gives its
            // points; Single fails on no match or on two.
            int points = ArcadeDirector.ArcadeResources.EntityPool.Single(entity => beaten.name.StartsWith(entity.Name)).Points;
            Assert.True(TestScene.Defeat(player, beaten));
            // Only one foe is beaten so far, so the session total and the player's trial points
            // both equal its points.
            Assert.Equal(points, ArcadeDirector.Session.Points);
            Assert.Equal(points, player.TrialsPoints);

            // each death on the lethal tile takes a life, until none is left: the game is over and the score is the high score
            LoserScreen loser = DieUntilGameOver(player);
            Assert.Equal(0, player.Lives);
            Assert.Equal(MatchState.Failure, ((Arcade)Game.State).MatchState);
            WWRank best = Game.ScoreSave.GetHighScore(LeaderboardType.Solo);
            Assert.Equal(points, best.Score);
            // The trial number counts from 1 where TrialIndex counts from 0, so a game over in
            // index 0 records trial 1.
            Assert.Equal(1, best.TrialNumber);
            Assert.Equal("wizard", best.CharacterID);
            // Read back from the binary file as well as from memory, so the high score must
            // already be written to disk at game over.
            Assert.Equal(points, SaveFile<GameScoreSave>.Load(Application.dataPath + "/score_save.dat", SaveFileStorageType.Binary).GetHighScore(LeaderboardType.Solo).Score);
            Assert.Equal(points.ToString(), loser.Points.text);
            Assert.Equal("1", loser.TrialNumber.text);
            Assert.True(loser.NewHighScoreMessage.activeSelf);
            Assert.Equal(new[] { "Retry", "Menu" }, loser.MenuDialog.Buttons.Select(button => button.ButtonText.text));

            // Retry: the first trial again, without the tutorial, three lives; a lower score leaves the high score
            TestScene.Press(pad, InputControlType.Action1);
            // The retry builds a new Player, so the wait ends only once Players[0] is no longer
            // the old one, and the variable is replaced.
            Assert.True(FrameRunner.RunUntil(() => Game.State is Arcade retry && retry.MatchState == MatchState.InProgress && ArcadeDirector.Players[0] != player, 600));
            player = ArcadeDirector.Players[0];
            Assert.Equal(0, ArcadeDirector.CurrentTrial.TrialIndex);
            Assert.Equal(3, player.Lives);
            Assert.Equal(0, ArcadeDirector.Session.Points);
            Assert.True(FrameRunner.RunUntil(() => ArcadeDirector.ComputerPlayer.Entities.Count > 0 && ArcadeDirector.ComputerPlayer.Entities.All(foe => foe.gameObject.activeSelf), 600));
            loser = DieUntilGameOver(player);
            Assert.Equal("0", loser.Points.text);
            Assert.False(loser.NewHighScoreMessage.activeSelf);
            // A game over that scores 0, under the saved high score, leaves the high score as it
            // was.
            Assert.Equal(points, Game.ScoreSave.GetHighScore(LeaderboardType.Solo).Score);
            Assert.Empty(FrameRunner.Errors);
        }

        /// <summary>The player walks onto the lethal tile after each spawn; every death but the last costs a life and the
        /// player comes back. Returns the loser screen, once it has printed the score and takes a choice.</summary>
        private static LoserScreen DieUntilGameOver(Player player)
        {
            // Aims half a unit in on each axis; for example, a tile at (3, 2) is walked to at
            // (3.5, 2.5).
            Vector2 tile = TestScene.LethalTileAt + new Vector2(0.5f, 0.5f);
            // Capped at 8 deaths so a match that never reaches Failure ends the loop; three lives
            // need four deaths (three cost a life, the fourth ends it).
            for (int deaths = 0; Game.Match.MatchState != MatchState.Failure && deaths < 8; deaths++)
            {
                Assert.True(TestScene.RunTrialUntil(() => player.HasEntities && PlayerInput.Enabled, 600));
                Assert.True(TestScene.Walk(player, tile));
                // Read before the death, so the respawn can be checked against it.
                int lives = player.Lives;
                // With lives left the player respawns with one fewer; with none there is no
                // respawn to wait for, so two frames run before the loop re-checks the match
                // state.
                if (lives > 0)
                {
                    Assert.True(FrameRunner.RunUntil(() => player.HasEntities, 120));
                    Assert.Equal(lives - 1, player.Lives);
                }
                else
                    FrameRunner.Run(2);
            }
            LoserScreen loser = null;
            // Waits for a selected menu item and for the points text to be at least as long as the
            // session's points, as the screen prints the score over several frames.
            Assert.True(FrameRunner.RunUntil(() => (loser = Object.FindObjectOfType<LoserScreen>()) != null && EventSystem.current.currentSelectedGameObject != null && loser.Points.text.Length >= ArcadeDirector.Session.Points.ToString().Length, 600));
            return loser;
        }
    }
}
