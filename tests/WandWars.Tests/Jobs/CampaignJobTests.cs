/*
 * Plays campaign paths end to end with virtual pads. These are the wizard's campaign from its
 * cutscene through a won arena to the victory scene and the save file, a lost vampire level and
 * its Retry, a level edited to hold two foes of one character, and a cutscene timing run under a
 * German culture. The private helpers share one pattern: Waiting finds the speech bubble that
 * wants Accept, and Talk presses Accept on each such bubble until a condition holds. The menu
 * helpers press through panels, waiting for each to settle before the next press.
 */
using System;
using System.Globalization;
using System.Linq;
using InControl;
using Staple;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using Object = UnityEngine.Object;

namespace WandWars.Tests
{
    public class CampaignJobTests
    {
        [Fact]
        public void TheWizardsCampaignGoesFromItsCutsceneThroughItsWonLevelToTheVictorySceneAndIsSaved()
        {
            TestScene.Boot();
            TestScene.RegisterCampaignScenes();
            InputDevice one = TestScene.AttachPad("Pad 1"), two = TestScene.AttachPad("Pad 2");
            TestScene.ToLobby();
            // A fresh save offers only the wizard. The final check shows the vampire added once
            // this campaign is finished.
            Assert.Equal(new[] { "wizard" }, ToCampaignSelection(one).CharacterBox.Characters.Select(c => c.ShortName));
            StartCampaign(one);

            // the tower's cutscene: each line waits for pad one's Accept; pad two's is not the wizard's
            Assert.True(FrameRunner.RunUntil(() => Game.State is Cutscene && Waiting() != null, 900));
            Assert.Equal("Cutscene_Tower", ((Cutscene)Game.State).LevelName);
            Assert.Same(one, CampaignDirector.Player.InputDevice);
            SpeechBubble line = Waiting();
            // Pad two's Accept, followed by 30 frames, leaves the same bubble waiting, so only the
            // campaign player's device advances the dialogue.
            TestScene.Press(two, InputControlType.Action1);
            FrameRunner.Run(30);
            Assert.Same(line, Waiting());
            Talk(one, () => Game.State is Deathmatch);

            // the vampire's arena, fought to the score limit: the ball caught and thrown at the vampire (a round lost is
            // followed by the next, and a level lost by its Retry on the score screen)
            var match = (Deathmatch)Game.State;
            Assert.Equal("EggArena_A", match.LevelName);
            Assert.Equal(1, CampaignDirector.LevelIndex);
            Player wizard = CampaignDirector.Player;
            // Up to five attempts at the level. The loop stops as soon as the wizard is the
            // match's winner.
            for (int tries = 0; tries < 5 && match.Winner != wizard; tries++)
            {
                // A non-null winner that is not the wizard means the level was lost. The test
                // talks through to the score screen, takes Retry, and rereads both the match and
                // CampaignDirector.Player, because the retry builds new ones.
                if (match.Winner != null)
                {
                    Talk(one, () => match.MatchState == MatchState.ScoreScreen);
                    TestScene.WaitForMenu();
                    Assert.Equal("Retry", match.ScoreScreen.MenuDialog.Buttons[0].ButtonText.text);
                    TestScene.Press(one, InputControlType.Action1);
                    Assert.True(FrameRunner.RunUntil(() => Game.State is Deathmatch retry && retry != match, 900));
                    match = (Deathmatch)Game.State;
                    wizard = CampaignDirector.Player;
                }
                Player vampire = match.Players.Single(p => p.IsBot);
                for (int throws = 0; throws < 60 && match.Winner == null; throws++)
                {
                    // A round ends when either side's entity is gone or the match has a winner,
                    // which stops each throw's wait early.
                    Func<bool> roundOver = () => wizard.PrimaryEntity == null || vampire.PrimaryEntity == null || match.Winner != null;
                    // The wait's result is ignored because each of its exits is handled below: a
                    // waiting bubble gets Accept, a live round gets a catch and a throw, and a
                    // winner ends the loop.
                    FrameRunner.RunUntil(() => PlayerInput.Enabled && !roundOver() || match.Winner != null || Waiting() != null, 900);
                    if (Waiting() != null)
                        TestScene.Press(one, InputControlType.Action1);
                    else if (TestScene.CatchBall(wizard, false, true, roundOver))
                    {
                        TestScene.ThrowAt(wizard, vampire.PrimaryEntity);
                        FrameRunner.RunUntil(roundOver, 60);
                    }
                }
            }
            Assert.Same(wizard, match.Winner);
            // Winning the match means reaching three points.
            Assert.Equal(3, wizard.Score.Value);

            // the vampire's last words, the score screen's Continue, the victory scene until Accept, then the lobby
            Talk(one, () => match.MatchState == MatchState.ScoreScreen);
            TestScene.WaitForMenu();
            Assert.Equal("Continue", match.ScoreScreen.MenuDialog.Buttons[0].ButtonText.text);
            TestScene.Press(one, InputControlType.Action1);
            VictorySceneHelper victory = null;
            // The assignment inside the condition captures the helper once its text is filled, so
            // later assertions never see an empty label.
            Assert.True(FrameRunner.RunUntil(() => Game.State is VictoryScene && (victory = Object.FindObjectOfType<VictorySceneHelper>())?.VictoryText.text.Length > 0, 600));
            Assert.Equal("The wizard's tale is told.", victory.VictoryText.text);
            Assert.Same(wizard.Character.Portrait, victory.Portrait.sprite);
            // A campaign on normal shows the normal medal.
            Assert.Same(victory.NormalMedalSprite, victory.MedalImage.sprite);
            // 150 frames is 2.5 s at 1/60 before the Accept that leaves the scene.
            FrameRunner.Run(150);
            TestScene.Press(one, InputControlType.Action1);
            Assert.True(FrameRunner.RunUntil(() => Game.State is GameLobby, 600));

            // saved: the campaign completed on normal, its points, its achievement; back at the selection, the vampire's open
            GameProgress saved = SaveFile<GameProgress>.Load(Application.dataPath + "/save.dat", SaveFileStorageType.Binary);
            Assert.Equal(new[] { CampaignDifficulty.Normal }, saved.CampaignCompletion["wizard"]);
            CampaignSession session = saved.CampaignSave["wizard"][CampaignDifficulty.Normal];
            // A finished campaign's session is saved with level index -1, and its points equal the
            // wizard's own.
            Assert.Equal(-1, session.LevelIndex);
            Assert.True(session.Points > 0);
            Assert.Equal(wizard.Points, session.Points);
            Assert.True(saved.IsAchievementComplete(AchievementID.THE_WIZARD));
            var selection = TestScene.WaitForPanel<CampaignCharacterSelection>();
            Assert.Equal(new[] { "wizard", "vampire" }, selection.CharacterBox.Characters.Select(c => c.ShortName));
            Assert.Empty(FrameRunner.Errors);
        }

        [Fact]
        public void TheVampiresLostLevelOffersRetryWhichStartsItAgain()
        {
            TestScene.Boot();
            TestScene.RegisterCampaignScenes();
            InputDevice one = TestScene.AttachPad("Pad 1");
            // Set in memory only, before the lobby opens, so the selection already lists the
            // vampire.
            Game.Progress.CampaignCompletion["wizard"] = new[] { CampaignDifficulty.Normal }; // as a save after the wizard's campaign
            TestScene.ToLobby();
            var selection = ToCampaignSelection(one);
            TestScene.Press(one, InputControlType.DPadRight);
            Assert.Equal("vampire", selection.CharacterBox.SelectedCharacter.ShortName);
            StartCampaign(one);

            // the sorcerer's greeting waits for Accept and brings his sentinel; the vampire, knocked off the arena in each
            // round unless they hit him first, loses the rounds to them
            Assert.True(FrameRunner.RunUntil(() => Game.State is Deathmatch && Waiting() != null, 900));
            var match = (Deathmatch)Game.State;
            Assert.Equal("EggArena_B", match.LevelName);
            Talk(one, () => PlayerInput.Enabled);
            Assert.NotNull(Object.FindObjectOfType<Psychic>());
            for (int round = 0; round < 5 && match.MatchState != MatchState.ScoreScreen; round++)
            {
                GameEntity fallen = null;
                // The assignment captures the player's entity once input is enabled and the entity
                // is live. If the score screen comes first, fallen stays null.
                FrameRunner.RunUntil(() => match.MatchState == MatchState.ScoreScreen
                    || PlayerInput.Enabled && (fallen = CampaignDirector.Player.PrimaryEntity) != null && fallen.gameObject.activeInHierarchy, 900);
                if (fallen != null)
                    fallen.transform.position = new Vector3(16f, 0f);
                // Unity's overloaded equality makes a destroyed entity compare equal to null, so
                // this waits for the fall to remove it. If fallen was never set, the wait returns
                // at once.
                FrameRunner.RunUntil(() => fallen == null || match.MatchState == MatchState.ScoreScreen, 300);
            }
            Assert.True(FrameRunner.RunUntil(() => match.MatchState == MatchState.ScoreScreen, 600));
            Assert.Same(match.Players.Single(p => p.IsBot), match.Winner);
            TestScene.WaitForMenu();
            Assert.Equal(new[] { "Retry", "Quit" }, match.ScoreScreen.MenuDialog.Buttons.Select(b => b.ButtonText.text));
            // A lost level leaves the saved session at level index 0.
            Assert.Equal(0, Game.Progress.GetCampaignSession("vampire", CampaignDifficulty.Normal).LevelIndex);
            TestScene.Press(one, InputControlType.Action1);

            // Retry: the same level from 0, and the fight starts without the greeting
            Assert.True(FrameRunner.RunUntil(() => Game.State is Deathmatch retry && retry != match && PlayerInput.Enabled, 900));
            var again = (Deathmatch)Game.State;
            Assert.Equal("EggArena_B", again.LevelName);
            Assert.Equal(0, CampaignDirector.LevelIndex);
            // One Retry counts as one retry of the level, and every score starts again at zero.
            Assert.Equal(1, CampaignDirector.CampaignLevel.NumberOfRetries);
            Assert.All(again.Players, p => Assert.Equal(0, p.Score.Value));
            Assert.Empty(FrameRunner.Errors);
        }

        [Fact]
        public void OnARetryEachOfTwoFoesOfOneCharacterBringsItsOwnMinions()
        {
            TestScene.Boot();
            InputDevice one = TestScene.AttachPad("Pad 1");
            TestScene.ToLobby();
            // the vampire's first level with a second sorcerer, without minions, before the one with the sentinel; its Retry
            GameLobby lobby = GameLobby.Instance;
            // Loads the campaign directly instead of through the menus, and discards the returned
            // state. The match is then built by hand from level 0.
            CampaignDirector.LoadCampaign("vampire", CampaignDifficulty.Normal, one);
            CampaignLevel level = CampaignDirector.CampaignLevel;
            // The inserted sorcerer goes in at index 1, so the original sorcerer, with the
            // sentinel, moves to index 2 and the third player slot.
            level.Entities = new[] { level.Entities[0], new CampaignEntity { Name = "sorcerer", Difficulty = 40, TeamIndex = 1 }, level.Entities[1] };
            lobby.SetNextState(CampaignDirector.CreateCampaignMatch(0));
            Assert.True(FrameRunner.RunUntil(() => Game.State is Deathmatch && PlayerInput.Enabled, 900));
            var match = (Deathmatch)Game.State;
            // Building the match with CreateCampaignMatch counts as a retry of the level.
            Assert.Equal(1, level.NumberOfRetries);
            Assert.Equal(new[] { "vampire", "sorcerer", "sorcerer" }, match.Players.Select(p => p.Character.ShortName));
            Psychic sentinel = Assert.Single(Object.FindObjectsOfType<Psychic>());
            // The sentinel belongs to the third player, the original sorcerer, and not to the
            // sorcerer inserted before it.
            Assert.Same(match.Players[2], sentinel.SpellOwner.Player);
            Assert.Empty(FrameRunner.Errors);
        }

        [Fact]
        public void TheCutscenesWaitLastsItsHalfSecondUnderALocaleWithADecimalComma()
        {
            TestScene.Boot();
            TestScene.RegisterCampaignScenes();
            InputDevice one = TestScene.AttachPad("Pad 1");
            TestScene.ToLobby();
            // The current culture is saved first so the finally block can restore it for the tests
            // that follow. de-DE writes decimals with a comma.
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                // the tower's cutscene: the magic circle under the wizard, half a second, and the apprentice puffs out
                GameLobby.Instance.SetNextState(CampaignDirector.LoadCampaign("wizard", CampaignDifficulty.Normal, one));
                Talk(one, () => Object.FindObjectsOfType<SimpleAnimation>().Any(effect => effect.name.StartsWith("MagicCircle")));
                // The clock starts when the magic circle first appears.
                float circle = Time.time;
                Player apprentice = ((Cutscene)Game.State).Players.Single(p => p.Character.ShortName == "apprentice");
                Assert.True(FrameRunner.RunUntil(() => apprentice.PrimaryEntity == null, 600));
                // A window from 0.4 to 0.7 s brackets the half second with some slack for frame
                // steps.
                Assert.InRange(Time.time - circle, 0.4f, 0.7f);
                Assert.Empty(FrameRunner.Errors);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        /// <summary>From the main menu, on the pad: the campaign, chapter one, its character selection.</summary>
        private static CampaignCharacterSelection ToCampaignSelection(InputDevice pad)
        {
            var menu = TestScene.WaitForPanel<MainMenuPanel>();
            while (menu.MainMenuCarousel.CurrentItem.ButtonText.text != "campaign")
                TestScene.Press(pad, InputControlType.DPadRight);
            TestScene.Press(pad, InputControlType.Action1);
            // Waiting for the panel to change and for navigation events to resume keeps the next
            // Accept from being lost during the transition.
            Assert.True(FrameRunner.RunUntil(() => GameLobby.CurrentPanel != menu && EventSystem.current.sendNavigationEvents, 300));
            TestScene.Press(pad, InputControlType.Action1);
            return TestScene.WaitForPanel<CampaignCharacterSelection>();
        }

        /// <summary>The selected character confirmed, the normal difficulty, a new game.</summary>
        private static void StartCampaign(InputDevice pad)
        {
            // Three Accepts, each followed by 10 frames so the next panel can settle: the
            // character, the normal difficulty, and a new game.
            for (int i = 0; i < 3; i++)
            {
                TestScene.Press(pad, InputControlType.Action1);
                FrameRunner.Run(10);
            }
        }

        /// <summary>The speech bubble that waits for the player's Accept (null when none).</summary>
        private static SpeechBubble Waiting()
        {
            // A bubble waits for Accept when its button is active. The first such bubble found is
            // returned.
            return Object.FindObjectsOfType<SpeechBubble>().FirstOrDefault(bubble => bubble.Button.gameObject.activeSelf);
        }

        /// <summary>Accepts each line as it waits, until the condition.</summary>
        internal static void Talk(InputDevice pad, Func<bool> until)
        {
            // At most 1800 passes, each either pressing Accept on a waiting bubble or running one
            // frame. The condition is asserted afterwards, so running out of passes fails the
            // test.
            for (int i = 0; i < 1800 && !until(); i++)
                if (Waiting() != null)
                    TestScene.Press(pad, InputControlType.Action1);
                else
                    FrameRunner.Run(1);
            Assert.True(until());
        }
    }
}
