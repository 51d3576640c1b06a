using System;
using System.Collections.Generic;
using System.Linq;
using InControl;
using Staple;
using UnityEngine;
using Xunit;

namespace WandWars.Tests
{
    public class MerlinballJobTests
    {
        [Fact]
        public void BallsIntoTheTargetsScoreForTheOtherTeamButNotOwnGoalsOrLateOnesToTheLimit()
        {
            var match = StartMatch();
            List<Team> teams = Game.GlobalResources.Teams;
            Assert.Equal("MerlinBall", match.LevelName);
            Player wizard = match.Players[0];
            Assert.True(FrameRunner.RunUntil(() => match.RoundNumber == 1 && PlayerInput.Enabled && Ball.Balls.Count == 1, 600));
            // Red is the target of team index 0, the wizard's own. Blue is the target of team
            // index 1.
            MerlinBallTarget red = Level.MerlinBallTargets.Single(t => t.TeamIndex == 0), blue = Level.MerlinBallTargets.Single(t => t.TeamIndex == 1);

            // the wizard runs round the level's ball, catches it and throws it into the red team's own target: no goal
            FrameRunner.FrameTime = 1f / 60f;
            Ball ball = Ball.Balls[0];
            Throw(match, wizard, red);
            // The ball must go more than a unit past the red target to the left, then come back
            // over 2 units to its right, without a goal being counted.
            Assert.True(FrameRunner.RunUntil(() => ball.transform.position.x < red.transform.position.x - 1f, 90));
            Assert.True(FrameRunner.RunUntil(() => ball.transform.position.x > red.transform.position.x + 2f, 60));
            Assert.Equal(0, teams[0].Score.Value);
            Assert.Equal(0, wizard.Goals);
            Assert.Equal(MatchState.InProgress, match.MatchState);
            Assert.Equal(1, match.RoundNumber);

            // the ball put back on its spot, thrown into the blue target: the red team scores and the round is
            // decided; a second ball into the red target then counts for nobody
            ball.transform.position = Level.BallSpawners[0].transform.position;
            ball.Rigidbody2D.velocity = Vector2.zero;
            Throw(match, wizard, blue);
            Assert.True(FrameRunner.RunUntil(() => teams[0].Score.Value == 1, 120));
            Assert.Equal(1, wizard.Goals);
            Level.BallSpawners[0].Spawn();
            // The ball just spawned is the last in the list.
            Ball late = Ball.Balls.Last();
            late.transform.position = red.transform.position;
            // A destroyed Unity object compares equal to null, so this holds once the late ball is
            // gone.
            Assert.True(FrameRunner.RunUntil(() => late == null, 60));
            Assert.Equal(0, teams[1].Score.Value);

            // from the second round a ball comes to one of them: each round its owner scores in the other's target
            FrameRunner.FrameTime = 1f / 20f;
            // Rounds 2 to 5 at most. The loop stops as soon as the match leaves InProgress.
            for (int round = 2; round < 6 && match.MatchState == MatchState.InProgress; round++)
            {
                if (!FrameRunner.RunUntil(() => match.RoundNumber == round && PlayerInput.Enabled && Ball.Balls.Count == 1 && Ball.Balls[0].Owner != null, 600))
                    break;
                FrameRunner.FrameTime = 1f / 60f;
                Player owner = Ball.Balls[0].Owner.Player;
                int before = owner.Team.Score.Value;
                // A team 0 owner scores in the blue target, a team 1 owner in the red.
                Throw(match, owner, owner.Team == teams[0] ? blue : red);
                Assert.True(FrameRunner.RunUntil(() => owner.Team.Score.Value == before + 1, 120));
                FrameRunner.FrameTime = 1f / 20f;
                FrameRunner.RunUntil(() => match.RoundNumber > round || match.MatchState != MatchState.InProgress, 600);
            }
            // The match is played to two goals, so exactly one team has 2 and the other fewer.
            Team winner = teams.Single(t => t.Score.Value == 2);
            Assert.Same(winner, match.Winner);
            Assert.True(teams.Single(t => t != winner).Score.Value < 2);
            Assert.Equal(MatchState.ScoreScreen, match.MatchState);
            Assert.Empty(FrameRunner.Errors);
        }

        [Fact]
        public void TwoBallsOfOneOwnerDrawTogetherAgainOnceTheirOwnersMatchAgainAndMergeIntoOneBallOneStepBigger()
        {
            var match = StartMatch();
            Assert.True(FrameRunner.RunUntil(() => match.RoundNumber == 1 && PlayerInput.Enabled && Ball.Balls.Count == 1, 600));
            FrameRunner.FrameTime = 1f / 60f;

            // two ownerless balls of one size going side by side below the players: each turns towards the other
            Ball upper = SpawnBall(new Vector2(-9f, -4.5f)), lower = SpawnBall(new Vector2(-9f, -5.7f));
            // The upper ball turning downward means it is drawn towards the lower one.
            Assert.True(FrameRunner.RunUntil(() => upper.Rigidbody2D.velocity.y < 0f, 5));

            // the lower one the wizard's for a while: no longer alike, they go straight on
            lower.Owner = match.Players[0].PrimaryEntity.SpellOwner;
            upper.SetDirection(Vector2.right);
            lower.SetDirection(Vector2.right);
            FrameRunner.Run(3);
            // With one ball owned, the pull stops and the y velocity stays exactly 0 after
            // SetDirection.
            Assert.Equal(0f, upper.Rigidbody2D.velocity.y);

            // ownerless again, they draw together once more and merge into one ball a step bigger
            lower.Owner = null;
            Assert.True(FrameRunner.RunUntil(() => upper.Rigidbody2D.velocity.y < 0f, 5));
            Assert.True(FrameRunner.RunUntil(() => upper == null || lower == null, 60));
            // Whichever ball was destroyed in the merge, the other is the merged one.
            Ball merged = upper != null ? upper : lower;
            Assert.Equal(Ball.sizeIncrement, merged.Size);
            Assert.Empty(FrameRunner.Errors);
        }

        /// <summary>A booted game's Merlinball match to two goals: the wizard of the red team against the vampire of the blue.</summary>
        private static MerlinBall StartMatch()
        {
            TestScene.Boot();
            List<Team> teams = Game.GlobalResources.Teams;
            InputDevice one = TestScene.AttachPad("Pad 1"), two = TestScene.AttachPad("Pad 2");
            TestScene.ToLobby();
            FrameRunner.FrameTime = 1f / 20f;
            return TestScene.StartMatch<MerlinBall>(MatchType.Merlinball, 2, new[]
            {
                new Player(Game.GlobalResources.FindCharacter("wizard"), PlayerNumber.One, one, teams[0]),
                new Player(Game.GlobalResources.FindCharacter("vampire"), PlayerNumber.Two, two, teams[1])
            });
        }

        /// <summary>A ball of the game's prefab at the point, going right.</summary>
        private static Ball SpawnBall(Vector2 at)
        {
            var ball = Scene.InstantiateInScene<Ball>(Game.GlobalResources.BallPrefab, at, Quaternion.identity);
            ball.Setup(Vector2.right, 1);
            return ball;
        }

        /// <summary>The player runs round the ball (the only one) to its far side from the target, runs at it and catches
        /// it, aims at the target (at its side clear of the other player) and lets go.</summary>
        private static void Throw(MatchBase match, Player thrower, MerlinBallTarget target)
        {
            var controller = (PlayerController)thrower.PrimaryEntity;
            InputDevice device = thrower.InputDevice;
            Transform body = controller.transform, ball = Ball.Balls[0].transform;
            Vector3 at = target.transform.position;
            foreach (Player other in match.Players.Where(p => p != thrower && p.HasEntities))
                at.y = other.PrimaryEntity.transform.position.y > 0f ? -1f : 1f;
            // First waypoint: 1.8 above or below the ball, on the thrower's side, so he goes round
            // the ball without touching it.
            Vector3 side = ball.position + new Vector3(0f, body.position.y > ball.position.y ? 1.8f : -1.8f);
            // Second waypoint: 1.6 beyond the ball on the line from the aim. With the ball at
            // (0,0) and the aim at (5,0), it is (-1.6,0).
            Vector3 behind = ball.position + (ball.position - at).normalized * 1.6f;
            // Pushes the stick along the vector and returns the distance left. Inside RunUntil,
            // the stick is set anew each frame.
            Func<Vector2, float> towards = to => { TestScene.Stick(device, to); return to.magnitude; };
            Assert.True(FrameRunner.RunUntil(() => towards(side - body.position) < 0.4f, 240));
            Assert.True(FrameRunner.RunUntil(() => towards(behind - body.position) < 0.4f, 240));
            // He must be within 1.4 of the ball and moving within 20 degrees of it, so the catch
            // starts facing the ball.
            Assert.True(FrameRunner.RunUntil(() => towards(ball.position - body.position) < 1.4f
                && Vector2.Angle(controller.LastMoveDirection, ball.position - body.position) < 20f, 60));
            device.SetControlValue(InputControlType.Action1, 1f);
            // The stick is released first so the aim set after the catch is the only direction
            // given.
            TestScene.Stick(device, Vector2.zero);
            Assert.True(FrameRunner.RunUntil(() => controller.CatchSpell.Holding, 30));
            Vector2 aim = (at - ball.position).normalized;
            TestScene.Stick(device, aim);
            FrameRunner.RunUntil(() => Vector2.Angle(controller.CatchSpell.Direction, aim) < 1.5f, 25);
            device.SetControlValue(InputControlType.Action1, 0f);
            TestScene.Stick(device, Vector2.zero);
        }
    }
}
