/*
 * Plays the lobby's menus with attached pads and checks what they hand to the game state machine.
 * The first test goes through the versus screens one at a time, waiting for each panel before
 * pressing on it. When the match is chosen, it captures the next state from
 * NextStateTransitionStarted and reads that state's players, mode, limit and loadout. The second
 * adds the Gabe bot component with no campaigns, then checks that the bot moves the main menu
 * carousel and reaches character selection by itself.
 */
using System.Linq;
using InControl;
using Staple;
using UnityEngine;
using Xunit;

namespace WandWars.Tests
{
    public class MainMenuJobTests
    {
        [Fact]
        public void TwoPadsChooseVersusCharactersModeLengthAndStageAndTheLobbyMakesThatMatch()
        {
            TestScene.Boot();
            InputDevice one = TestScene.AttachPad("Pad 1"), two = TestScene.AttachPad("Pad 2");
            TestScene.ToLobby();
            TestScene.Press(one, InputControlType.DPadRight); // from the tutorial to versus
            TestScene.Press(one, InputControlType.Action1);

            // Boxes are read by index; boxes 1 and 2 give the two players' choices recorded below.
            var boxes = TestScene.WaitForPanel<CharacterSelection>().GetComponentsInChildren<CharacterSelectionBox>();
            // Each pad's first press takes what its box shows, so the chosen characters are read
            // back from the boxes instead of being fixed in the test.
            TestScene.Press(one, InputControlType.Action1);
            TestScene.Press(two, InputControlType.Action1);
            Character[] chosen = { boxes[1].SelectedCharacter, boxes[2].SelectedCharacter };
            TestScene.Press(one, InputControlType.Action1); // ready to fight

            var modes = TestScene.WaitForPanel<ModeSelectPanel>();
            TestScene.Press(one, InputControlType.Action3); // the loadout of Merlin's Rules, which has none: refused
            // A refused loadout leaves the mode panel current and its loadout panel hidden.
            Assert.False(modes.LoadoutPanel.gameObject.activeSelf);
            Assert.Same(modes, GameLobby.CurrentPanel);
            TestScene.Press(one, InputControlType.DPadRight); // from Medley to Arcane Arena
            TestScene.Press(one, InputControlType.DPadDown); // to the match length
            TestScene.Press(one, InputControlType.DPadRight); // from 5 to 7
            TestScene.Press(one, InputControlType.Action1);

            TestScene.WaitForPanel<StageSelectPanel>();
            GameState next = null;
            // Records the state the machine is about to enter, so the match's settings can be read
            // as soon as the transition starts.
            Game.GameStateMachine.NextStateTransitionStarted += state => next = state;
            TestScene.Press(one, InputControlType.Action1);
            Assert.True(FrameRunner.RunUntil(() => next != null, 120));

            var match = Assert.IsType<Deathmatch>(next);
            // With no stage navigation, the choice is the first unlocked stage in
            // GlobalResources.Stages.
            Assert.Equal(Game.GlobalResources.Stages.First(stage => !stage.Locked).SceneName, match.LevelName);
            Assert.Equal(new[] { one, two }, match.Players.Select(player => player.InputDevice));
            Assert.Equal(chosen, match.Players.Select(player => player.Character));
            Assert.Equal(MatchType.Deathmatch, match.Config.MatchType);
            Assert.Equal(7, match.Config.ScoreLimit);
            // The loadout is still the one shown on Medley, since moving to Arcane Arena did not
            // change it.
            Assert.Equal("Merlin's Rules", match.Config.Loadout.Name);
            Assert.Empty(FrameRunner.Errors);
        }

        [Fact]
        public void GabeOnItsTrialsRunGoesFromTheFirstMenuItemToTheSecondAndTakesIt()
        {
            TestScene.Boot();
            TestScene.ToLobby();
            var menu = (MainMenuPanel)GameLobby.CurrentPanel;
            Assert.Equal(0, menu.MainMenuCarousel.CurrentItemIndex); // the tutorial, not played yet
            menu.name = "main_menu"; // as the game's lobby scene names it

            // the bot started as the settings' "Start Gabe" (in a debug build) adds it, set to go straight to its trials run
            var gabe = Game.Instance.GetOrAddComponent<Gabe>();
            // With no campaigns to play, the bot's objective becomes the trials run, as checked
            // below.
            gabe.NumCampaigns = 0;
            Assert.True(FrameRunner.RunUntil(() => GameLobby.CurrentPanel is CharacterSelection, 600));
            Assert.Equal(GabeObjective.TestTrials, gabe.CurrentObjective);
            // The bot moved from the tutorial at index 0 to the second item before taking it.
            Assert.Equal(1, menu.MainMenuCarousel.CurrentItemIndex);
            Assert.Empty(FrameRunner.Errors);
        }
    }
}
