/*
 * Three lobby walks driven by simulated pad presses, with the keyboard holding the first selection
 * box. The first picks a character and skin, adds a level 2 bot, chooses Team Arena with custom
 * rules plus a fireball, sorts the teams and catches the match the stage panel starts, then checks
 * each choice reached that TeamDeathmatch. The second checks that the team panel keeps refusing a
 * single team after leaving to the mode panel and coming back. The third plants a saved character
 * index past the unlocked ones and checks that the box clamps it.
 */
using InControl;
using Staple;
using UnityEngine;
using Xunit;

namespace WandWars.Tests
{
    public class SelectionJobTests
    {
        [Fact]
        public void APadPicksItsWizardAndSkinABotAndTeamsAndAddsALoadoutItemAndTheLobbyMakesThatMatch()
        {
            TestScene.Boot();
            InputDevice pad = TestScene.AttachPad();
            TestScene.ToLobby();
            TestScene.Press(pad, InputControlType.DPadRight); // from the tutorial to versus
            // Accept on versus opens character selection.
            TestScene.Press(pad, InputControlType.Action1);

            // the keyboard has the first box, the pad the second: left from the apprentice wraps round to the black
            // mage, past the locked pumpkin and scarecrow; then right again to the wizard
            var boxes = TestScene.WaitForPanel<CharacterSelection>().GetComponentsInChildren<CharacterSelectionBox>();
            TestScene.Press(pad, InputControlType.DPadLeft);
            TestScene.Press(pad, InputControlType.DPadLeft);
            Assert.Equal("black mage", boxes[1].SelectedCharacter.ShortName);
            // The first right wraps back round to the apprentice, the second reaches the wizard.
            TestScene.Press(pad, InputControlType.DPadRight);
            TestScene.Press(pad, InputControlType.DPadRight);
            Assert.Equal("wizard", boxes[1].SelectedCharacter.ShortName);

            // the bot setup starts at the first free box; up twice makes it a level 2 bot
            TestScene.Press(pad, InputControlType.Action3);
            TestScene.Press(pad, InputControlType.DPadUp);
            TestScene.Press(pad, InputControlType.DPadUp);
            // Level 2 here becomes a BotDifficulty of 20 in the match checked at the end.
            Assert.Equal("CPU LVL 2", boxes[2].BotSelectionModule.PlayerTypeCarousel.TextValue.text);
            // In the bot setup Action2 confirms the bot rather than backing out, as the wait for
            // Confirmed shows.
            TestScene.Press(pad, InputControlType.Action2);
            Assert.True(FrameRunner.RunUntil(() => boxes[2].State == CharacterSelectionBox.SelectionState.Confirmed, 10));

            // the wizard confirmed, then his frost skin, then ready
            TestScene.Press(pad, InputControlType.Action1);
            TestScene.Press(pad, InputControlType.DPadRight);
            Assert.Equal("Frost Wizard", boxes[1].SelectedSkin.Name);
            TestScene.Press(pad, InputControlType.Action1);

            // Team Arena, the first custom rules, and a fireball added to them in the loadout panel
            var modes = TestScene.WaitForPanel<ModeSelectPanel>();
            // Two rights reach Team Arena, two downs and a right move to the first custom rules,
            // and Action3 opens their loadout panel, which then shows Fireball as the item to add.
            TestScene.Press(pad, InputControlType.DPadRight);
            TestScene.Press(pad, InputControlType.DPadRight);
            TestScene.Press(pad, InputControlType.DPadDown);
            TestScene.Press(pad, InputControlType.DPadDown);
            TestScene.Press(pad, InputControlType.DPadRight);
            TestScene.Press(pad, InputControlType.Action3);
            Assert.True(FrameRunner.RunUntil(() => modes.LoadoutPanel.ItemNameTextField.text == "Fireball", 120));
            // Accept adds the shown item; waiting for the panel to close and the mode panel's
            // CanvasGroup to be interactable again keeps the next Accept from landing on the
            // loadout panel.
            TestScene.Press(pad, InputControlType.Action1);
            Assert.True(FrameRunner.RunUntil(() => !modes.LoadoutPanel.gameObject.activeSelf && modes.GetComponent<CanvasGroup>().interactable, 120));
            TestScene.Press(pad, InputControlType.Action1);

            // the wizard goes over to the bot's blue team: one team alone is refused; the bot, set up, goes to red
            var teams = TestScene.WaitForPanel<TeamPanel>();
            // Right moves the wizard onto the blue team the bot is already on, and Accept with
            // every player on one team is refused.
            TestScene.Press(pad, InputControlType.DPadRight);
            TestScene.Press(pad, InputControlType.Action1);
            FrameRunner.Run(10);
            Assert.Same(teams, GameLobby.CurrentPanel);
            // A scale of zero is how the panel hides its ready button while the teams are not
            // valid.
            Assert.Equal(Vector3.zero, teams.ReadyButton.transform.localScale);
            // Once the bot is on red the teams differ, so the final Accept leads on to the stage
            // panel.
            TestScene.Press(pad, InputControlType.Action3);
            TestScene.Press(pad, InputControlType.DPadDown);
            TestScene.Press(pad, InputControlType.Action2);
            TestScene.Press(pad, InputControlType.Action1);

            TestScene.WaitForPanel<StageSelectPanel>();
            GameState next = null;
            // The next state is taken from the transition event as soon as the stage choice starts
            // it, so the match can be checked at that point.
            Game.GameStateMachine.NextStateTransitionStarted += state => next = state;
            TestScene.Press(pad, InputControlType.Action1);
            Assert.True(FrameRunner.RunUntil(() => next != null, 120));

            var match = Assert.IsType<TeamDeathmatch>(next);
            // Players[0] is the pad's wizard and Players[1] the bot; the keyboard joined no match,
            // which makes two players.
            Player wizard = match.Players[0], bot = match.Players[1];
            Assert.Equal(2, match.Players.Count);
            Assert.Same(pad, wizard.InputDevice);
            Assert.Equal("wizard", wizard.Character.ShortName);
            Assert.Equal("Frost Wizard", wizard.CharacterSkin.Name);
            Assert.Equal("Blue Team", wizard.Team.Name);
            Assert.True(bot.IsBot);
            Assert.Equal(20, bot.BotDifficulty);
            Assert.NotSame(wizard.Character, bot.Character);
            Assert.Equal("Red Team", bot.Team.Name);
            Assert.Equal(MatchType.TeamDeathmatch, match.Config.MatchType);
            Assert.Equal(5, match.Config.ScoreLimit);
            Assert.Equal("Custom Rules 1", match.Config.Loadout.Name);
            // The fireball is appended after the rules' own haste and shield.
            Assert.Equal(new[] { "haste", "shield", "fireball" }, match.Config.Loadout.Items);
            Assert.Empty(FrameRunner.Errors);
        }

        [Fact]
        public void TheTeamPanelRefusesOneTeamAlsoWhenItIsEnteredAgainWithThatTeam()
        {
            TestScene.Boot();
            InputDevice one = TestScene.AttachPad("Pad 1"), two = TestScene.AttachPad("Pad 2");
            TestScene.ToLobby();
            TestScene.Press(one, InputControlType.DPadRight);
            TestScene.Press(one, InputControlType.Action1);
            TestScene.WaitForPanel<CharacterSelection>();
            // One confirms its character, two confirms, and one's second Accept readies them for
            // the mode panel.
            TestScene.Press(one, InputControlType.Action1);
            TestScene.Press(two, InputControlType.Action1);
            TestScene.Press(one, InputControlType.Action1);

            // Team Arena; the first player goes over to the second's team, then back to the modes and on again
            TestScene.WaitForPanel<ModeSelectPanel>();
            TestScene.Press(one, InputControlType.DPadRight);
            TestScene.Press(one, InputControlType.DPadRight);
            // Team Arena is two rights along, and Accept opens its team panel.
            TestScene.Press(one, InputControlType.Action1);
            TestScene.WaitForPanel<TeamPanel>();
            // One moves right onto two's team, then Action2 backs out to the mode panel with both
            // still sharing a team.
            TestScene.Press(one, InputControlType.DPadRight);
            TestScene.Press(one, InputControlType.Action2);
            TestScene.WaitForPanel<ModeSelectPanel>();
            // Accept enters the team panel again, which must refuse the one-team setup it kept.
            TestScene.Press(one, InputControlType.Action1);

            var teams = TestScene.WaitForPanel<TeamPanel>();
            TestScene.Press(one, InputControlType.Action1);
            FrameRunner.Run(10);
            Assert.Same(teams, GameLobby.CurrentPanel);
            Assert.Equal(Vector3.zero, teams.ReadyButton.transform.localScale);
            Assert.Empty(FrameRunner.Errors);
        }

        [Fact]
        public void AWizardSavedBeyondTheUnlockedOnesIsShownAsTheLastOne()
        {
            TestScene.Boot();
            InputDevice pad = TestScene.AttachPad();
            TestScene.ToLobby();
            Game.UISettings.CharacterSelectionConfig[1].CharacterIndex = 6; // the scarecrow, saved while seven were unlocked
            TestScene.Press(pad, InputControlType.DPadRight);
            TestScene.Press(pad, InputControlType.Action1);

            var boxes = TestScene.WaitForPanel<CharacterSelection>().GetComponentsInChildren<CharacterSelectionBox>();
            // Five characters are unlocked now, so the saved index 6 lies past the last valid
            // index, 4, and is clamped to it.
            Assert.Equal(5, boxes[1].Characters.Length);
            // The last unlocked character is the black mage, the same one the first test reaches
            // by wrapping left.
            Assert.Equal("black mage", boxes[1].SelectedCharacter.ShortName);
            Assert.Empty(FrameRunner.Errors);
        }
    }
}
