using System.Collections.Generic;
using InControl;
using UnityEngine;
using Xunit;

namespace WandWars.Tests
{
    public class HexoutJobTests
    {
        [Fact]
        public void HexesScoreToTheLimitAFallAtNoneStaysAtNoneAndTheRoundEndsOnlyAtTheLimit()
        {
            var match = Start<HexOut>(MatchType.Hexout, "wizard", "vampire");
            Player wizard = match.Players[0], vampire = match.Players[1];

            // the wizard's charged hex outs the vampire: a point, and the vampire is back in the same round
            Assert.True(TestScene.Hex(wizard, vampire));
            Assert.Equal(1, wizard.Score.Value);
            // A point does not end the round: the outed vampire comes back in round 1.
            Assert.True(FrameRunner.RunUntil(() => vampire.HasEntities && vampire.PrimaryEntity.gameObject.activeInHierarchy, 120));
            Assert.Equal(1, match.RoundNumber);
            Assert.Equal(MatchState.InProgress, match.MatchState);

            // the vampire, at 0, is knocked off the platform: the fall is its own, and costs nothing below 0
            GameEntity fallen = vampire.PrimaryEntity;
            fallen.transform.position = new Vector3(16f, 0f);
            // The destroyed entity compares equal to null under Unity's overloaded ==.
            Assert.True(FrameRunner.RunUntil(() => fallen == null, 200));
            Assert.Equal(1, vampire.Suicides);
            // A fall is counted as a suicide, and the score stays at 0 rather than going negative.
            Assert.Equal(0, vampire.Score.Value);
            Assert.Equal(1, wizard.Score.Value);
            Assert.Equal(MatchState.InProgress, match.MatchState);

            // the second hex reaches the limit: the round, the only one, ends and the wizard has the match
            Assert.True(TestScene.Hex(wizard, vampire));
            Assert.Equal(2, wizard.Score.Value);
            Assert.True(FrameRunner.RunUntil(() => match.MatchState == MatchState.ScoreScreen, 500));
            Assert.Same(wizard, match.Winner);
            // Hexout is played in a single round, ended by the score limit.
            Assert.Equal(1, match.RoundNumber);
            Assert.Empty(FrameRunner.Errors);
        }

        [Fact]
        public void InTeamHexoutEachHexScoresForTheShootersTeamAndTheTeamWinsAtTheLimit()
        {
            var match = Start<TeamHexout>(MatchType.TeamHexout, "wizard", "vampire", "sorcerer", "wizard");
            List<Team> teams = Game.GlobalResources.Teams;

            // players One and Three are the red team: a hex each makes the team's two
            Assert.True(TestScene.Hex(match.Players[0], match.Players[1]));
            Assert.Equal(1, teams[0].Score.Value);
            Assert.Equal(0, teams[1].Score.Value);
            Assert.Equal(MatchState.InProgress, match.MatchState);
            // Players Three and Four are at indices 2 and 3: a red hex on a blue player.
            Assert.True(TestScene.Hex(match.Players[2], match.Players[3]));
            Assert.Equal(2, teams[0].Score.Value);
            Assert.True(FrameRunner.RunUntil(() => match.MatchState == MatchState.ScoreScreen, 500));
            Assert.Same(teams[0], match.Winner);
            // The team's list holds its players in index order.
            Assert.Equal(new[] { match.Players[0], match.Players[2] }, match.Winner.PlayerList);
            Assert.Empty(FrameRunner.Errors);
        }

        /// <summary>A match of the type to 2 between the characters, each on a pad (in two teams, One and Three against
        /// Two and Four, for a team match), made by the lobby; runs until the fight starts.</summary>
        private static T Start<T>(MatchType type, params string[] characters) where T : MatchBase
        {
            TestScene.Boot();
            var players = new List<Player>();
            for (int i = 0; i < characters.Length; i++)
            {
                InputDevice pad = TestScene.AttachPad("Pad " + (i + 1));
                // i % 2 puts indices 0 and 2 in Teams[0] and indices 1 and 3 in Teams[1].
                Team team = type.IsTeam() ? Game.GlobalResources.Teams[i % 2] : null;
                // The index is cast to PlayerNumber, so index 0 is its first value.
                players.Add(new Player(Game.GlobalResources.FindCharacter(characters[i]), (PlayerNumber)i, pad, team));
            }
            TestScene.ToLobby();
            FrameRunner.FrameTime = 1f / 20f;
            // The 2 is the score limit that ends the match.
            var match = TestScene.StartMatch<T>(type, 2, players.ToArray());
            Assert.True(FrameRunner.RunUntil(() => match.RoundNumber == 1 && PlayerInput.Enabled, 600));
            return match;
        }
    }
}
