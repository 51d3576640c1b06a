using System.Collections.Generic;
using System.Linq;
using InControl;
using Staple;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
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
            // At a twentieth of a second per frame, a limit of 600 frames allows 30 seconds of
            // game time.
            FrameRunner.FrameTime = 1f / 20f;
            // The 2 is the number of round wins that ends the match.
            var match = TestScene.StartMatch<Deathmatch>(MatchType.Deathmatch, 2, TestScene.Duel(one, two));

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
            // The round that brings a player to 2 ends the match, so the last thrower is the
            // winner; Single assumes exactly two players.
            Player winner = throwers.Last(), loser = match.Players.Single(p => p != winner);
            Assert.Equal(2, winner.Score.Value);
            // The loser's score counts only the rounds in which he was the thrower.
            Assert.Equal(throwers.Count(p => p == loser), loser.Score.Value);
            Assert.Same(winner, match.Winner);

            // the score screen names the winner and offers New Arena, Rematch and Menu
            TestScene.WaitForMenu();
            Assert.Equal(winner.Name + " Wins!", match.ScoreScreen.WinnerText.text);
            Assert.Equal(new[] { "New Arena", "Rematch", "Menu" }, match.ScoreScreen.MenuDialog.Buttons.Select(b => b.ButtonText.text));

            // Rematch: a new match of the same players on the same arena, from 0
            Choose(one, 1);
            // Checking rematch != match waits for a new state object, so the old match at round 1
            // cannot pass the check.
            Assert.True(FrameRunner.RunUntil(() => Game.State is Deathmatch rematch && rematch != match && rematch.RoundNumber == 1, 600));
            var again = (Deathmatch)Game.State;
            // The rematch holds the same Player objects in the same order.
            Assert.Equal(match.Players, again.Players);
            Assert.Equal("EggArena_A", again.LevelName);
            Assert.All(again.Players, p => Assert.Equal(0, p.Score.Value));

            // Menu, at the end of the rematch, goes back to the lobby
            FightToTheEnd(again);
            TestScene.WaitForMenu();
            // Index 2 is Menu: two presses down from New Arena.
            Choose(one, 2);
            Assert.True(FrameRunner.RunUntil(() => Game.State is GameLobby, 300));
            Assert.Empty(FrameRunner.Errors);
        }

        [Fact]
        public void TheSwipeBetweenRoundsGoesAwayWhileTheGameIsPaused()
        {
            TestScene.Boot();
            InputDevice one = TestScene.AttachPad("Pad 1"), two = TestScene.AttachPad("Pad 2");
            TestScene.ToLobby();
            var match = TestScene.StartMatch<Deathmatch>(MatchType.Deathmatch, 3, TestScene.Duel(one, two));
            GameObject swipe = Transitions.GetTransitionOfType(TransitionType.Swipe).gameObject;

            // the second round begins as the swipe goes back out, and Start pauses the game at once
            Assert.NotNull(TestScene.WinARound(match));
            Assert.True(FrameRunner.RunUntil(() => match.RoundNumber == 2, 600));
            // The swipe is still on screen when round 2 begins, so this pause lands during the
            // transition.
            Assert.True(swipe.activeSelf);
            TestScene.Press(one, InputControlType.Start);
            Assert.True(GameTime.Instance.Paused);
            // The swipe finishes while the game is paused, and the game stays paused afterwards.
            Assert.True(FrameRunner.RunUntil(() => !swipe.activeSelf, 600));
            Assert.True(GameTime.Instance.Paused);
            Assert.Empty(FrameRunner.Errors);
        }

        [Fact]
        public void TheWinnerTauntsAndCastsNothingUntilHisTauntIsSaid()
        {
            TestScene.Boot();
            InputDevice one = TestScene.AttachPad("Pad 1"), two = TestScene.AttachPad("Pad 2");
            TestScene.ToLobby();
            FrameRunner.FrameTime = 1f / 20f;
            var match = TestScene.StartMatch<Deathmatch>(MatchType.Deathmatch, 1, TestScene.Duel(one, two));

            // the one kill wins the match: its winner taunts, and he casts nothing until his taunt is said
            Assert.True(FrameRunner.RunUntil(() => PlayerInput.Enabled && Ball.Balls.Count == 1 && Ball.Balls[0].Owner != null, 600));
            // Finer frames from here on: 90 frames is 1.5 seconds and 300 frames is 5 seconds.
            FrameRunner.FrameTime = 1f / 60f;
            Player winner = Ball.Balls[0].Owner.Player, loser = match.Players.Single(p => p != winner);
            // The check against Taunts[0] below holds whichever of the two lists is in use.
            winner.Character.ChristmasTaunts = winner.Character.Taunts; // (his one taunt, in the Christmas weeks too)
            Assert.True(TestScene.Throw(winner, loser));
            Assert.True(FrameRunner.RunUntil(() => !loser.HasEntities, 90));
            var controller = (PlayerController)winner.PrimaryEntity;
            Assert.True(FrameRunner.RunUntil(() => controller.Taunting, 600));
            Assert.False(controller.CanCast);
            Text said = controller.SpeechBubble.Speech.GetComponentInChildren<Text>();
            // While the taunt runs, the bubble does not yet show its full text.
            Assert.NotEqual(winner.Character.Taunts[0], said.text);
            Assert.True(FrameRunner.RunUntil(() => !controller.Taunting, 300));
            Assert.Equal(winner.Character.Taunts[0], said.text);
            Assert.Empty(FrameRunner.Errors);
        }

        /// <summary>Each round the wizard whose ball it is catches it, aims at the other with the stick and lets go;
        /// the throwers of the rounds, to the end of the match.</summary>
        private static List<Player> FightToTheEnd(MatchBase match)
        {
            var throwers = new List<Player>();
            Player thrower;
            // A match to 2 between two players takes at most 3 rounds, for example 2 to 1; the cap
            // of 4 ends the loop even if the match never does.
            while (throwers.Count < 4 && (thrower = TestScene.WinARound(match)) != null)
                throwers.Add(thrower);
            return throwers;
        }

        /// <summary>Moves down the menu to the option of that index and takes it.</summary>
        private static void Choose(InputDevice device, int index)
        {
            // This assumes the first option is selected; index 0 only presses Action1.
            for (int i = 0; i < index; i++)
                TestScene.Press(device, InputControlType.DPadDown);
            TestScene.Press(device, InputControlType.Action1);
        }
    }
}
