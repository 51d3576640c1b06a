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
            try
            {
                var match = Start<HexOut>(MatchType.Hexout, "wizard", "vampire");
                Player wizard = match.Players[0], vampire = match.Players[1];

                // the wizard's charged hex outs the vampire: a point, and the vampire is back in the same round
                Hex(wizard, vampire);
                Assert.Equal(1, wizard.Score.Value);
                Assert.True(FrameRunner.RunUntil(() => vampire.HasEntities && vampire.PrimaryEntity.gameObject.activeInHierarchy, 120));
                Assert.Equal(1, match.RoundNumber);
                Assert.Equal(MatchState.InProgress, match.MatchState);

                // the vampire, at 0, is knocked off the platform: the fall is its own, and costs nothing below 0
                GameEntity fallen = vampire.PrimaryEntity;
                fallen.transform.position = new Vector3(16f, 0f);
                Assert.True(FrameRunner.RunUntil(() => fallen == null, 200));
                Assert.Equal(1, vampire.Suicides);
                Assert.Equal(0, vampire.Score.Value);
                Assert.Equal(1, wizard.Score.Value);
                Assert.Equal(MatchState.InProgress, match.MatchState);

                // the second hex reaches the limit: the round, the only one, ends and the wizard has the match
                Hex(wizard, vampire);
                Assert.Equal(2, wizard.Score.Value);
                Assert.True(FrameRunner.RunUntil(() => match.MatchState == MatchState.ScoreScreen, 400));
                Assert.Same(wizard, match.Winner);
                Assert.Equal(1, match.RoundNumber);
                Assert.Empty(FrameRunner.Errors);
            }
            finally
            {
                FrameRunner.FrameTime = 1f / 60f;
            }
        }

        [Fact]
        public void InTeamHexoutEachHexScoresForTheShootersTeamAndTheTeamWinsAtTheLimit()
        {
            try
            {
                var match = Start<TeamHexout>(MatchType.TeamHexout, "wizard", "vampire", "sorcerer", "wizard");
                List<Team> teams = Game.GlobalResources.Teams;

                // players One and Three are the red team: a hex each makes the team's two
                Hex(match.Players[0], match.Players[1]);
                Assert.Equal(1, teams[0].Score.Value);
                Assert.Equal(0, teams[1].Score.Value);
                Assert.Equal(MatchState.InProgress, match.MatchState);
                Hex(match.Players[2], match.Players[3]);
                Assert.Equal(2, teams[0].Score.Value);
                Assert.True(FrameRunner.RunUntil(() => match.MatchState == MatchState.ScoreScreen, 400));
                Assert.Same(teams[0], match.Winner);
                Assert.Equal(new[] { match.Players[0], match.Players[2] }, match.Winner.PlayerList);
                Assert.Empty(FrameRunner.Errors);
            }
            finally
            {
                FrameRunner.FrameTime = 1f / 60f;
            }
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
                Team team = type.IsTeam() ? Game.GlobalResources.Teams[i % 2] : null;
                players.Add(new Player(Game.GlobalResources.FindCharacter(characters[i]), (PlayerNumber)i, pad, team));
            }
            TestScene.ToLobby();
            FrameRunner.FrameTime = 1f / 20f;
            GameLobby.Players = players;
            GameLobby.SelectedStage = "EggArena_A";
            GameLobby.MatchConfig.MatchType = type;
            GameLobby.MatchConfig.ScoreLimit = 2;
            GameLobby.Instance.CreateNextState();
            Assert.True(FrameRunner.RunUntil(() => Game.State is T, 300));
            var match = (T)Game.State;
            Assert.True(FrameRunner.RunUntil(() => match.RoundNumber == 1 && PlayerInput.Enabled, 600));
            return match;
        }

        /// <summary>When both can play, the shooter holds the hex button with the stick on the target until the charged
        /// hex flies and outs the target.</summary>
        private static void Hex(Player shooter, Player target)
        {
            FrameRunner.FrameTime = 1f / 20f;
            Assert.True(FrameRunner.RunUntil(() => target.HasEntities && target.PrimaryEntity.gameObject.activeInHierarchy
                && !target.PrimaryEntity.ImmuneToDamage && ((PlayerController)shooter.PrimaryEntity).CanCast, 100));
            FrameRunner.FrameTime = 1f / 60f;
            InputDevice device = shooter.InputDevice;
            Transform from = shooter.PrimaryEntity.transform, victim = target.PrimaryEntity.transform;
            device.SetControlValue(InputControlType.Action3, 1f);
            bool outed = FrameRunner.RunUntil(() =>
            {
                if (victim != null)
                    Aim(device, victim.position - from.position);
                return victim == null;
            }, 150);
            device.SetControlValue(InputControlType.Action3, 0f);
            Aim(device, Vector2.zero);
            FrameRunner.Run(1);
            Assert.True(outed);
        }

        private static void Aim(InputDevice device, Vector2 stick)
        {
            stick = stick.normalized;
            device.SetControlValue(InputControlType.LeftStickRight, Mathf.Max(0f, stick.x));
            device.SetControlValue(InputControlType.LeftStickLeft, Mathf.Max(0f, -stick.x));
            device.SetControlValue(InputControlType.LeftStickUp, Mathf.Max(0f, stick.y));
            device.SetControlValue(InputControlType.LeftStickDown, Mathf.Max(0f, -stick.y));
        }
    }
}
