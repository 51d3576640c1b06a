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
            string save = Path.Combine(Application.dataPath, "save.dat");
            Deathmatch match = TestScene.StartDeathmatch(one, two, 1);
            Player winner = KillTheOther(match), loser = match.Players.Single(p => p != winner);
            Assert.Equal(MatchState.ScoreScreen, match.MatchState);

            // the points of the result: a win (500), carried without a point lost (500), a round won (200), a kill
            // (150) and the share of 400 for holding the ball
            Assert.Equal(1f, winner.PosessionNormalized + loser.PosessionNormalized, 3);
            Assert.Equal(1350 + Mathf.RoundToInt(400 * winner.PosessionNormalized), winner.Points);
            Assert.Equal(Mathf.RoundToInt(400 * loser.PosessionNormalized), loser.Points);
            // the winner never died: the achievement is complete, and saved at once
            Assert.True(Game.Progress.IsAchievementComplete(AchievementID.ULTIMATE_MAGICAL_TRIUMPH));
            Assert.True(DataSerializer.DeserializeFromBytes<GameProgress>(File.ReadAllBytes(save)).AchievementCompletion[AchievementID.ULTIMATE_MAGICAL_TRIUMPH]);
            Assert.False(Game.Progress.IsAchievementComplete(AchievementID.PRIME_DIRECTIVE)); // the winner caught the ball

            int points = winner.Points + loser.Points;

            // a rematch won the same way completes it again: nothing is written
            WaitForMenu();
            DateTime written = File.GetLastWriteTimeUtc(save);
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
            Game.Progress.CampaignCompletion["wizard"] = new[] { CampaignDifficulty.Normal };
            Game.Progress.Save();
            Assert.False(Game.Progress.IsAchievementComplete(AchievementID.THE_WIZARD));

            TestScene.Boot(Application.dataPath);
            Assert.True(Game.Progress.IsAchievementComplete(AchievementID.THE_WIZARD));
            Assert.False(Game.Progress.IsAchievementComplete(AchievementID.THE_VAMPIRE)); // not finished
            Assert.Empty(FrameRunner.Errors);
        }

        /// <summary>The wizard whose ball it is catches it, aims at the other with the stick and lets go; runs until the
        /// match's score screen. Returns the thrower. The waits run in coarse frames.</summary>
        private static Player KillTheOther(MatchBase match)
        {
            try
            {
                FrameRunner.FrameTime = 1f / 20f;
                Assert.True(FrameRunner.RunUntil(() => PlayerInput.Enabled && Ball.Balls.Count == 1 && Ball.Balls[0].Owner != null, 300));
                FrameRunner.FrameTime = 1f / 60f;
                Ball ball = Ball.Balls[0];
                Player thrower = ball.Owner.Player, target = match.Players.Single(p => p != thrower);
                var controller = (PlayerController)thrower.PrimaryEntity;
                InputDevice device = thrower.InputDevice;
                device.SetControlValue(InputControlType.Action1, 1f);
                Assert.True(FrameRunner.RunUntil(() => controller.CatchSpell.Holding, 30));
                Vector2 aim = (target.PrimaryEntity.transform.position - ball.transform.position).normalized;
                Hold(device, aim);
                FrameRunner.RunUntil(() => Vector2.Angle(controller.CatchSpell.Direction, aim) < 1.5f, 25);
                device.SetControlValue(InputControlType.Action1, 0f);
                Hold(device, Vector2.zero);
                Assert.True(FrameRunner.RunUntil(() => !target.HasEntities, 90));
                FrameRunner.FrameTime = 1f / 20f;
                Assert.True(FrameRunner.RunUntil(() => match.MatchState == MatchState.ScoreScreen, 400));
                return thrower;
            }
            finally
            {
                FrameRunner.FrameTime = 1f / 60f;
            }
        }

        /// <summary>Runs (in coarse frames) until the score screen's menu takes a choice.</summary>
        private static void WaitForMenu()
        {
            FrameRunner.FrameTime = 1f / 20f;
            bool shown = FrameRunner.RunUntil(() => EventSystem.current.sendNavigationEvents && EventSystem.current.currentSelectedGameObject != null, 300);
            FrameRunner.FrameTime = 1f / 60f;
            Assert.True(shown);
        }

        private static void Hold(InputDevice device, Vector2 stick)
        {
            device.SetControlValue(InputControlType.LeftStickRight, Mathf.Max(0f, stick.x));
            device.SetControlValue(InputControlType.LeftStickLeft, Mathf.Max(0f, -stick.x));
            device.SetControlValue(InputControlType.LeftStickUp, Mathf.Max(0f, stick.y));
            device.SetControlValue(InputControlType.LeftStickDown, Mathf.Max(0f, -stick.y));
        }
    }
}
