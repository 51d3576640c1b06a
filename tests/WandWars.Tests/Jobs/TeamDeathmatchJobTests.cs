using System.Collections.Generic;
using System.Linq;
using InControl;
using UnityEngine;
using Xunit;

namespace WandWars.Tests
{
    public class TeamDeathmatchJobTests
    {
        [Fact]
        public void ARoundGoesOnUntilBothOfATeamAreDownAndTheOtherTeamScoresToTheLimitAndWins()
        {
            var match = StartMatch();
            List<Team> teams = Game.GlobalResources.Teams;
            Assert.Equal(new[] { 2, 2 }, teams.Select(t => t.Players.Count));

            // the player with the ball throws it at one of the other team, who falls
            Assert.True(FrameRunner.RunUntil(() => PlayerInput.Enabled && Ball.Balls.Count == 1 && Ball.Balls[0].Owner != null, 600));
            // Finer frames while steering, throwing and catching; the match was started at twenty
            // frames a second.
            FrameRunner.FrameTime = 1f / 60f;
            Ball ball = Ball.Balls[0];
            Player thrower = ball.Owner.Player;
            Team winner = thrower.Team, other = teams.Single(t => t != winner);
            // The point three units from the ball towards x 0: a ball at x 5 gives 2, at -5 gives
            // -2. Mathf.Sign counts 0 as positive, so a ball at 0 gives -3.
            Vector2 target = ball.transform.position + Vector3.right * -Mathf.Sign(ball.transform.position.x) * 3f;
            // The foe nearest that point is steered onto it and hit first; the other one is kept
            // for the second hit.
            Player first = other.Players.OrderBy(p => Vector2.Distance(p.PrimaryEntity.transform.position, target)).First();
            Player second = other.Players.Single(p => p != first);
            Assert.True(TestScene.Steer(300, (first, target)));
            Assert.True(TestScene.Throw(thrower, first));
            Assert.True(FrameRunner.RunUntil(() => !first.HasEntities, 120));

            // the round goes on while his team mate stands, until the thrower catches the ball again and hits him too
            Assert.Equal(1, other.AlivePlayers);
            Assert.Equal(MatchState.InProgress, match.MatchState);
            // (after a miss, the ball may lie beyond the wall: the two are set apart on open ground, the ball at the thrower's side)
            for (int throws = 0; throws < 5 && second.HasEntities; throws++)
            {
                if (throws > 0)
                {
                    // The thrower at x -3 and the foe at 3 on the same open ground. The ball lies
                    // at rest at -2.2, on the thrower's side, so each retry starts the same way.
                    thrower.PrimaryEntity.transform.position = new Vector3(-3f, -3.5f);
                    second.PrimaryEntity.transform.position = new Vector3(3f, -3.5f);
                    ball.Rigidbody2D.velocity = Vector2.zero;
                    ball.transform.position = new Vector3(-2.2f, -3.5f);
                }
                // At most five tries; the assertion after the loop judges the result, not each
                // catch.
                if (TestScene.CatchBall(thrower, false, true, () => !second.HasEntities))
                {
                    TestScene.ThrowAt(thrower, second.PrimaryEntity);
                    FrameRunner.RunUntil(() => !second.HasEntities, 60);
                }
            }
            Assert.False(second.HasEntities);
            // The kills are listed in the order they happened, so the first foe must come first.
            Assert.Equal(new[] { first, second }, thrower.Kills.Select(k => k.Victim));

            // the round is the thrower's team's, whose score reaches the limit of one: it wins, named on the score screen
            FrameRunner.FrameTime = 1f / 20f;
            // The winner text is awaited as well as the state, because the assertions below read
            // it.
            Assert.True(FrameRunner.RunUntil(() => match.MatchState == MatchState.ScoreScreen && match.ScoreScreen.WinnerText.text != "", 600));
            // StartMatch sets a limit of one point, so a single round won ends the match.
            Assert.Equal(new[] { 1, 0 }, new[] { winner.Score.Value, other.Score.Value });
            Assert.Same(winner, match.Winner);
            Assert.Equal(winner.Name + " Wins!", match.ScoreScreen.WinnerText.text);
            Assert.Empty(FrameRunner.Errors);
        }

        [Fact]
        public void TheScoreScreenShowsTheWinningTeamFirstThoughTheFirstPlayerLost()
        {
            var match = StartMatch();
            List<Team> teams = Game.GlobalResources.Teams;
            // player one in the red team, which loses: the blue team's player two hits both of it, on open ground
            Assert.True(FrameRunner.RunUntil(() => PlayerInput.Enabled && Ball.Balls.Count == 1 && Ball.Balls[0].Owner != null, 600));
            FrameRunner.FrameTime = 1f / 60f;
            Ball ball = Ball.Balls[0];
            // Index 1 is player two. With teams[i % 2], that puts him in the blue team.
            Player thrower = match.Players[1];
            // Loops over a copy of the red team's players. Each is put back on open ground before
            // every try, as in the first test.
            foreach (Player red in teams[0].Players.ToArray())
                for (int throws = 0; throws < 5 && red.HasEntities; throws++)
                {
                    thrower.PrimaryEntity.transform.position = new Vector3(-3f, -3.5f);
                    red.PrimaryEntity.transform.position = new Vector3(3f, -3.5f);
                    ball.Rigidbody2D.velocity = Vector2.zero;
                    ball.transform.position = new Vector3(-2.2f, -3.5f);
                    if (TestScene.CatchBall(thrower, false, true, () => !red.HasEntities))
                    {
                        TestScene.ThrowAt(thrower, red.PrimaryEntity);
                        FrameRunner.RunUntil(() => !red.HasEntities, 60);
                    }
                }
            Assert.All(teams[0].Players, p => Assert.False(p.HasEntities));

            // the blue team wins; its two panels come first, then the red team's
            TestScene.WaitForMenu();
            Assert.Same(teams[1], match.Winner);
            // Winners' panels come first, and both players of a team share its place.
            Assert.Equal(new[] { "1st", "1st", "2nd", "2nd" }, match.ScoreScreen.ScorePanels.Select(p => p.Place.text));
            Assert.Empty(FrameRunner.Errors);
        }

        /// <summary>A booted game's team match to one point of four pads' players: one and three in the red team, two and
        /// four in the blue, as the team panel sets them.</summary>
        private static TeamDeathmatch StartMatch()
        {
            TestScene.Boot();
            InputDevice[] pads = Enumerable.Range(1, 4).Select(i => TestScene.AttachPad("Pad " + i)).ToArray();
            TestScene.ToLobby();
            List<Team> teams = Game.GlobalResources.Teams;
            string[] characters = { "wizard", "vampire", "sorcerer", "black mage" };
            // Coarse frames while the lobby and match load; the tests switch to sixty a second
            // once play begins.
            FrameRunner.FrameTime = 1f / 20f;
            return TestScene.StartMatch<TeamDeathmatch>(MatchType.TeamDeathmatch, 1, Enumerable.Range(0, 4)
                .Select(i => new Player(Game.GlobalResources.FindCharacter(characters[i]), (PlayerNumber)i, pads[i], teams[i % 2])).ToArray());
        }
    }
}
