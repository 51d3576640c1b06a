using System.Collections.Generic;
using System.Linq;
using InControl;
using Staple;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace WandWars.Tests
{
    public class DeathmatchJobTests
    {
        [Fact]
        public void RoundsAreFoughtToTheLimitThenTheScoreScreenOffersANewArenaARematchAndTheMenu()
        {
            TestScene.Boot();
            InputDevice one = TestScene.AttachPad("Pad 1"), two = TestScene.AttachPad("Pad 2");
            TestScene.ToLobby();
            FrameRunner.FrameTime = 1f / 20f;
            try
            {
                GameLobby.Players = new List<Player>
                {
                    new Player(Game.GlobalResources.FindCharacter("wizard"), PlayerNumber.One, one),
                    new Player(Game.GlobalResources.FindCharacter("vampire"), PlayerNumber.Two, two)
                };
                GameLobby.SelectedStage = "EggArena_A";
                GameLobby.MatchConfig.MatchType = MatchType.Deathmatch;
                GameLobby.MatchConfig.ScoreLimit = 2;
                GameLobby.Instance.CreateNextState();
                Assert.True(FrameRunner.RunUntil(() => Game.State is Deathmatch, 300));
                var match = (Deathmatch)Game.State;

                // mid-round, Start pauses the game in the pause dialog; Start again resumes it
                Assert.True(FrameRunner.RunUntil(() => match.RoundNumber == 1 && PlayerInput.Enabled, 600));
                TestScene.Press(one, InputControlType.Start);
                Assert.True(match.PauseDialogActive);
                Assert.True(GameTime.Instance.Paused);
                Assert.Equal(new[] { "RESUME", "REMATCH", "QUIT" }, match.PauseDialog.Buttons.Select(b => b.ButtonText.text));
                TestScene.Press(one, InputControlType.Start);
                Assert.False(match.PauseDialogActive);
                Assert.False(GameTime.Instance.Paused);

                // a kill by the other's ball scores a round for the thrower, until one has 2
                List<Player> throwers = FightToTheEnd(match);
                Player winner = throwers.Last(), loser = match.Players.Single(p => p != winner);
                Assert.Equal(2, winner.Score.Value);
                Assert.Equal(throwers.Count(p => p == loser), loser.Score.Value);
                Assert.Same(winner, match.Winner);

                // the score screen names the winner and offers New Arena, Rematch and Menu
                WaitForMenu();
                Assert.Equal(winner.Name + " Wins!", match.ScoreScreen.WinnerText.text);
                Assert.Equal(new[] { "New Arena", "Rematch", "Menu" }, match.ScoreScreen.MenuDialog.Buttons.Select(b => b.ButtonText.text));

                // Rematch: a new match of the same players on the same arena, from 0
                Choose(one, 1);
                Assert.True(FrameRunner.RunUntil(() => Game.State is Deathmatch rematch && rematch != match && rematch.RoundNumber == 1, 600));
                var again = (Deathmatch)Game.State;
                Assert.Equal(match.Players, again.Players);
                Assert.Equal("EggArena_A", again.LevelName);
                Assert.All(again.Players, p => Assert.Equal(0, p.Score.Value));

                // Menu, at the end of the rematch, goes back to the lobby
                FightToTheEnd(again);
                WaitForMenu();
                Choose(one, 2);
                Assert.True(FrameRunner.RunUntil(() => Game.State is GameLobby, 300));
                Assert.Empty(FrameRunner.Errors);
            }
            finally
            {
                FrameRunner.FrameTime = 1f / 60f;
            }
        }

        /// <summary>Each round the wizard whose ball it is catches it, aims at the other with the stick and lets go;
        /// the throwers of the rounds, to the end of the match.</summary>
        private static List<Player> FightToTheEnd(MatchBase match)
        {
            var throwers = new List<Player>();
            while (match.MatchState == MatchState.InProgress && throwers.Count < 4)
            {
                if (!FrameRunner.RunUntil(() => PlayerInput.Enabled && Ball.Balls.Count == 1 && Ball.Balls[0].Owner != null || match.MatchState != MatchState.InProgress, 600)
                    || match.MatchState != MatchState.InProgress)
                    break;
                Ball ball = Ball.Balls[0];
                Player thrower = ball.Owner.Player, target = match.Players.Single(p => p != thrower);
                var controller = (PlayerController)thrower.PrimaryEntity;
                InputDevice device = thrower.InputDevice;
                FrameRunner.FrameTime = 1f / 60f;
                device.SetControlValue(InputControlType.Action1, 1f);
                Assert.True(FrameRunner.RunUntil(() => controller.CatchSpell.Holding, 30));
                Vector2 aim = (target.PrimaryEntity.transform.position - ball.transform.position).normalized;
                Hold(device, aim);
                FrameRunner.RunUntil(() => Vector2.Angle(controller.CatchSpell.Direction, aim) < 1.5f, 25);
                device.SetControlValue(InputControlType.Action1, 0f);
                Hold(device, Vector2.zero);
                Assert.True(FrameRunner.RunUntil(() => !target.HasEntities, 90));
                FrameRunner.FrameTime = 1f / 20f;
                throwers.Add(thrower);
                FrameRunner.RunUntil(() => !PlayerInput.Enabled, 300);
            }
            return throwers;
        }

        private static void WaitForMenu()
        {
            Assert.True(FrameRunner.RunUntil(() => EventSystem.current.sendNavigationEvents && EventSystem.current.currentSelectedGameObject != null, 600));
        }

        /// <summary>Moves down the menu to the option of that index and takes it.</summary>
        private static void Choose(InputDevice device, int index)
        {
            for (int i = 0; i < index; i++)
                TestScene.Press(device, InputControlType.DPadDown);
            TestScene.Press(device, InputControlType.Action1);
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
