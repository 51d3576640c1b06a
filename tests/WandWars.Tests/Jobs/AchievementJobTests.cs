using System;
using System.IO;
using System.Linq;
using InControl;
using Staple;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace WandWars.Tests
{
    public class AchievementJobTests
    {
        [Fact]
        public void AMatchWonWithoutDyingScoresItsResultAndSavesItsAchievementOnceToBeReadBackAfterARestart()
        {
            TestScene.Boot();
            InputDevice one = TestScene.AttachPad("Pad 1"), two = TestScene.AttachPad("Pad 2");
            TestScene.ToLobby();
            // The progress file. The test reads it directly to see what was written.
            string save = Path.Combine(Application.dataPath, "save.dat");
            Deathmatch match = TestScene.StartMatch<Deathmatch>(MatchType.Deathmatch, 1, TestScene.Duel(one, two));
            Player winner = KillTheOther(match), loser = match.Players.Single(p => p != winner);
            Assert.Equal(MatchState.ScoreScreen, match.MatchState);

            // the points of the result: a win (500), carried without a point lost (500), a round won (200), a kill
            // (150) and the share of 400 for holding the ball
            Assert.Equal(1f, winner.PosessionNormalized + loser.PosessionNormalized, 3);
            // For example, a share of 0.6 gives 1350 + 240 = 1590. The loser scores only his
            // share.
            Assert.Equal(1350 + Mathf.RoundToInt(400 * winner.PosessionNormalized), winner.Points);
            Assert.Equal(Mathf.RoundToInt(400 * loser.PosessionNormalized), loser.Points);
            // the winner never died: the achievement is complete, and saved at once
            Assert.True(Game.Progress.IsAchievementComplete(AchievementID.ULTIMATE_MAGICAL_TRIUMPH));
            Assert.True(DataSerializer.DeserializeFromBytes<GameProgress>(File.ReadAllBytes(save)).AchievementCompletion[AchievementID.ULTIMATE_MAGICAL_TRIUMPH]);
            Assert.False(Game.Progress.IsAchievementComplete(AchievementID.PRIME_DIRECTIVE)); // the winner caught the ball

            // Taken before the rematch. After the restart, the progress is expected to hold only
            // these points, capped at UnlockPointsMax.
            int points = winner.Points + loser.Points;

            // a rematch won the same way completes it again: nothing is written
            TestScene.WaitForMenu();
            // Timestamp taken before the rematch. An unchanged write time shows that the rematch
            // did not save the file again.
            DateTime written = File.GetLastWriteTimeUtc(save);
            // One step down in the score-screen menu, then confirm. The wait below requires a new
            // Deathmatch, not the old one.
            TestScene.Press(one, InputControlType.DPadDown);
            TestScene.Press(one, InputControlType.Action1);
            Assert.True(FrameRunner.RunUntil(() => Game.State is Deathmatch rematch && rematch != match, 300));
            var again = (Deathmatch)Game.State;
            KillTheOther(again);
            Assert.Equal(MatchState.ScoreScreen, again.MatchState);
            Assert.Equal(written, File.GetLastWriteTimeUtc(save));
            Assert.Empty(FrameRunner.Errors);

            // after a restart: the achievement, and the first match's points added to the progress by its score screen
            TestScene.Boot(Application.dataPath);
            Assert.True(Game.Progress.IsAchievementComplete(AchievementID.ULTIMATE_MAGICAL_TRIUMPH));
            Assert.Equal(Mathf.Min(points, Game.GlobalResources.UnlockPointsMax), Game.Progress.UnlockPoints);
            Assert.Empty(FrameRunner.Errors);
        }

        [Fact]
        public void AFinishedCampaignInTheSaveRestoresItsAchievementAtStart()
        {
            TestScene.Boot();
            // Saved as finished on Normal. The achievement is not set until the next boot reads
            // the save.
            Game.Progress.CampaignCompletion["black mage"] = new[] { CampaignDifficulty.Normal };
            Game.Progress.Save();
            Assert.False(Game.Progress.IsAchievementComplete(AchievementID.THE_BLACK_MAGE));

            TestScene.Boot(Application.dataPath);
            Assert.True(Game.Progress.IsAchievementComplete(AchievementID.THE_BLACK_MAGE));
            Assert.False(Game.Progress.IsAchievementComplete(AchievementID.THE_VAMPIRE)); // not finished
            Assert.Empty(FrameRunner.Errors);
        }

        /// <summary>The wizard whose ball it is catches it, aims at the other with the stick and lets go; runs until the
        /// match's score screen. Returns the thrower. The waits run in coarse frames.</summary>
        private static Player KillTheOther(MatchBase match)
        {
            Player thrower = TestScene.WinARound(match);
            // A coarse wait of up to 400 frames at 1/20 s, which is 20 s. Frames go back to 1/60 s
            // for the caller.
            FrameRunner.FrameTime = 1f / 20f;
            Assert.True(FrameRunner.RunUntil(() => match.MatchState == MatchState.ScoreScreen, 400));
            FrameRunner.FrameTime = 1f / 60f;
            return thrower;
        }
    }
}
