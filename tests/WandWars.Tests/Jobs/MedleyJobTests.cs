/*
 * Plays a two-player Medley series through its sub-matches and checks its scoring and stage draws.
 * In the first test, NextSubMatch from EggnarokJobTests gives each new sub-match and adds it to
 * played. Win then makes the wizard win that sub-match by its own rule, and each player's Stats
 * are added into sums so the final score screen can be checked against the series totals. Win
 * scores with Throw and measures progress with Scored, which reads goals in Merlinball and kills
 * otherwise. The second test calls Medley.GetNextState directly, with no scene played, to watch
 * Deathmatch and Hexout draw fresh stages.
 */
using System.Collections.Generic;
using System.Linq;
using InControl;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace WandWars.Tests
{
    public class MedleyJobTests
    {
        [Fact]
        public void SubMatchesOfDifferentTypesEachToItsOwnLimitUntilAPlayerHasTheMedleysLimitWithTheSeriesStatsSummed()
        {
            TestScene.Boot();
            InputDevice one = TestScene.AttachPad("Pad 1"), two = TestScene.AttachPad("Pad 2");
            TestScene.ToLobby();
            FrameRunner.FrameTime = 1f / 20f;
            // The medley limit is 2, so two sub-match wins end the series.
            TestScene.StartMatch<Medley>(MatchType.Medley, 2, TestScene.Duel(one, two));

            // the sub-matches' own limits (the egg matches are decided in a round); with two players no team match comes
            var limits = new Dictionary<MatchType, int> { { MatchType.Deathmatch, 3 }, { MatchType.Merlinball, 5 }, { MatchType.Hexout, 10 } };
            var played = new List<MatchBase>();
            // Two rows indexed by PlayerNumber cast to int, so both players' numbers must cast to
            // 0 or 1; six columns in the order Stats returns.
            var sums = new int[2, 6];
            Player wizard = null, vampire = null;
            // Three sub-matches is only a bound; the assertion after the loop expects exactly two.
            while (played.Count < 3 && (wizard == null || !wizard.MedleyScore.IsAtMax))
            {
                MatchBase match = EggnarokJobTests.NextSubMatch<Medley>(played);
                wizard = match.Players[0];
                vampire = match.Players[1];
                MatchType type = match.Config.MatchType;
                Assert.True(match.Config.IsMedleyMode);
                Assert.DoesNotContain(type, new[] { MatchType.TeamDeathmatch, MatchType.TeamHexout });
                // The wizard has won every earlier sub-match and played already counts this one,
                // so the first pass expects 0 and the second expects 1.
                Assert.Equal(played.Count - 1, wizard.MedleyScore.Value);
                foreach (Player player in match.Players)
                    Assert.Equal(new int[6], Stats(player));
                // Egg match types have no entry here, so their limit is not checked.
                if (limits.ContainsKey(type))
                    Assert.Equal(limits[type], wizard.Score.Max);

                Win(match, wizard, vampire);
                Assert.Equal(new[] { wizard }, match.Winner.PlayerList);
                // The winner's score equals the limit, for example 10 in Hexout; match types
                // without an entry expect 1.
                Assert.Equal(limits.TryGetValue(type, out int limit) ? limit : 1, match.Winner.Score.Value);

                // at its end the sub-match's stats go to the series, and the medley's score is the players' score
                Assert.True(FrameRunner.RunUntil(() => wizard.Score == wizard.MedleyScore, 900));
                Assert.Equal(played.Count, wizard.MedleyScore.Value);
                Assert.Equal(0, vampire.MedleyScore.Value);
                foreach (Player player in match.Players)
                    for (int stat = 0; stat < 6; stat++)
                        sums[(int)player.PlayerNumber, stat] += Stats(player)[stat];
            }
            // Exactly two sub-matches, because the wizard wins both.
            Assert.Equal(2, played.Count);
            Assert.NotEqual(played[0].GetType(), played[1].GetType());

            // the medley's score screen names the wizard, with the series' stats
            MatchBase last = played[1];
            Assert.True(FrameRunner.RunUntil(() => last.MatchState == MatchState.ScoreScreen && EventSystem.current.sendNavigationEvents
                && EventSystem.current.currentSelectedGameObject != null, 900));
            Assert.Same(last, Game.State);
            Assert.Equal(wizard.Name + " Wins!", last.ScoreScreen.WinnerText.text);
            Assert.Equal(new[] { "Rematch", "Menu" }, last.ScoreScreen.MenuDialog.Buttons.Select(b => b.ButtonText.text));
            foreach (Player player in last.Players)
                Assert.Equal(Enumerable.Range(0, 6).Select(stat => sums[(int)player.PlayerNumber, stat]), Stats(player));
            Assert.Empty(FrameRunner.Errors);
        }

        [Fact]
        public void AMatchOnARandomStageThatComesAgainInTheMedleyDrawsItsStageAnew()
        {
            TestScene.Boot();
            InputDevice one = TestScene.AttachPad("Pad 1"), two = TestScene.AttachPad("Pad 2");
            List<Player> players = TestScene.Duel(one, two).ToList();
            var config = new MatchConfig { MatchType = MatchType.Medley, ScoreLimit = 3 };
            // The instance is not kept; only its construction happens before the GetNextState
            // calls.
            new Medley(string.Empty, players, config);

            // twice round the medley's four matches for two players: Deathmatch and Hexout draw a stage each time they come
            for (int i = 0; i < 8; i++)
            {
                // The stage drawn before this call; a Deathmatch or Hexout must store a new one
                // here and differ from it.
                string last = Stages.LastSelectedStage;
                MatchBase match = Medley.GetNextState(players, config);
                if (match is Deathmatch || match is HexOut)
                {
                    Assert.Equal(Stages.LastSelectedStage, match.LevelName);
                    Assert.NotEqual(last, match.LevelName);
                }
            }
        }

        private static int[] Stats(Player player)
        {
            // The same fixed order the columns of sums follow.
            return new[] { player.Kills.Count, player.Deaths, player.Goals, player.HexesCast, player.HexesHit, player.TotalChickensEaten };
        }

        /// <summary>The player wins the sub-match by its rule: the egg matches' as in Eggnarok; hexes to the limit in Hexout;
        /// each round the ball, put at its feet as it turns to its aim, thrown at the other (Deathmatch) or into the other's target (Merlinball).</summary>
        private static void Win(MatchBase match, Player player, Player other)
        {
            if (match is KingOfTheCoop)
                EggnarokJobTests.CarryEggHome(player);
            else if (match is LastHenStanding)
                EggnarokJobTests.EatTheOther(player, other);
            else if (match is HenHunt)
                EggnarokJobTests.EatAChicken(player);
            else if (match is HexOut)
                for (int shot = 0; shot < 20 && player.Score.Value < match.Config.ScoreLimit; shot++)
                    TestScene.Hex(player, other);
            else
                for (int throws = 0; throws < 30 && match.Winner == null; throws++)
                {
                    FrameRunner.FrameTime = 1f / 20f;
                    if (!FrameRunner.RunUntil(() => PlayerInput.Enabled && Ball.Balls.Count == 1 && (match.RoundNumber == 1 || Ball.Balls[0].Owner != null)
                        && other.HasEntities && other.PrimaryEntity.gameObject.activeInHierarchy, 600))
                        break;
                    // Taken before the throw so a scoring throw can be detected and the next round
                    // waited for.
                    int round = match.RoundNumber, scored = Scored(match, player);
                    // Steering and throwing run at 60 frames a second for finer control; waiting
                    // runs at 20.
                    FrameRunner.FrameTime = 1f / 60f;
                    if (!(match is MerlinBall)) // (a round may spawn both on one point: he steps off for a clear throw)
                        TestScene.Steer(120, (player, other.PrimaryEntity.transform.position + new Vector3(other.PrimaryEntity.transform.position.x > 0f ? -3f : 3f, 0f)));
                    Ball ball = Ball.Balls[0];
                    // In Merlinball the aim is the other team's target, shifted 1 unit vertically
                    // away from the opponent's half.
                    Vector3 at = match is MerlinBall
                        ? Level.MerlinBallTargets.Single(t => t.TeamIndex == other.Team.Index).transform.position + new Vector3(0f, other.PrimaryEntity.transform.position.y > 0f ? -1f : 1f)
                        : other.PrimaryEntity.transform.position;
                    // One frame of stick toward the target turns the character, so LookDirection
                    // points there before the stick is released.
                    TestScene.Hold(player.InputDevice, at - player.PrimaryEntity.transform.position);
                    FrameRunner.Run(1);
                    TestScene.Hold(player.InputDevice, Vector2.zero);
                    // Puts the ball 0.8 units ahead along LookDirection and stops it, so the catch
                    // in Throw finds it.
                    ball.transform.position = player.PrimaryEntity.transform.position + (Vector3)(player.PrimaryEntity.LookDirection * 0.8f);
                    ball.Rigidbody2D.velocity = Vector2.zero;
                    Throw(player, at);
                    FrameRunner.FrameTime = 1f / 20f;
                    // A score within 60 frames leads to waiting for the next round or a winner; a
                    // miss goes round the loop again.
                    if (FrameRunner.RunUntil(() => Scored(match, player) > scored, 60))
                        FrameRunner.RunUntil(() => match.RoundNumber > round || match.Winner != null, 600);
                }
            FrameRunner.FrameTime = 1f / 20f;
            Assert.True(FrameRunner.RunUntil(() => match.Winner != null, 1200));
        }

        private static int Scored(MatchBase match, Player player)
        {
            return match is MerlinBall ? player.Goals : player.Kills.Count;
        }

        /// <summary>The player catches the ball in front of it, aims at the point and lets go (a miss is thrown again).</summary>
        private static void Throw(Player thrower, Vector3 at)
        {
            var controller = (PlayerController)thrower.PrimaryEntity;
            InputDevice device = thrower.InputDevice;
            device.SetControlValue(InputControlType.Action1, 1f);
            // If nothing is caught within 30 frames, aiming is skipped and the button is still
            // released, and the caller treats that as a miss.
            if (FrameRunner.RunUntil(() => controller.CatchSpell.Holding, 30))
            {
                // Aims from the held ball, not from the player, to the target.
                Vector2 aim = (at - controller.CatchSpell.HeldBalls[0].Ball.transform.position).normalized;
                TestScene.Hold(device, aim);
                // Waits up to 25 frames for the spell to turn within 1.5 degrees; on timeout the
                // ball is thrown anyway.
                FrameRunner.RunUntil(() => Vector2.Angle(controller.CatchSpell.Direction, aim) < 1.5f, 25);
            }
            device.SetControlValue(InputControlType.Action1, 0f);
            TestScene.Hold(device, Vector2.zero);
            FrameRunner.Run(1);
        }
    }
}
