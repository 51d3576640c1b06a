using System.Collections.Generic;
using System.Linq;
using InControl;
using Staple;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace WandWars.Tests
{
    public class TrialsJobTests
    {
        [Fact]
        public void TwoPlayersHearTheTutorialClearTheFirstTrialChooseTheirPerksAndGoOnToTheNextTrial()
        {
            TestScene.Boot();
            InputDevice pad = TestScene.AttachPad();
            TestScene.ToLobby();
            for (int i = 0; i < 3; i++)
                TestScene.PressKey(KeyCode.RightArrow); // from the tutorial to the campaign
            TestScene.PressKey(KeyCode.Return);
            // Any panel will do here; only the next key presses depend on it.
            TestScene.WaitForPanel<Panel>();
            TestScene.PressKey(KeyCode.RightArrow);
            TestScene.PressKey(KeyCode.RightArrow); // to the trials
            TestScene.PressKey(KeyCode.Return);
            TestScene.WaitForPanel<TrialsCharacterSelection>();
            TestScene.PressKey(Game.KeyboardSettings.A); // player one, on the keyboard
            TestScene.Press(pad, InputControlType.Action1); // player two, on the pad
            TestScene.PressKey(Game.KeyboardSettings.A); // ready
            Assert.True(FrameRunner.RunUntil(() => Game.State is Arcade, 300));
            FrameRunner.FrameTime = 1f / 20f;
            // Players are numbered in join order: the keyboard joined first.
            Player one = ArcadeDirector.Players[0], two = ArcadeDirector.Players[1];
            Assert.IsType<KeyboardDevice>(one.InputDevice);
            Assert.Same(pad, two.InputDevice);
            Assert.IsType<TrialTutorial>(ArcadeDirector.CurrentTrial);

            // the referee's words wait for player one's Y: player two's is not his to give
            SpeechBubble speech = null;
            // Only the bubble whose button shows is waiting for input. The lambda's assignment
            // keeps it for the checks below.
            Assert.True(FrameRunner.RunUntil(() => (speech = Object.FindObjectsOfType<SpeechBubble>().FirstOrDefault(bubble => bubble.Button.gameObject.activeSelf)) != null, 300));
            Text words = speech.GetComponentInChildren<Text>();
            Assert.Equal("Welcome to the Endless Trials!", words.text);
            // Player two's Y on the pad, then ten frames. The words must not move on.
            TestScene.Press(pad, InputControlType.Action4);
            FrameRunner.Run(10);
            Assert.Equal("Welcome to the Endless Trials!", words.text);
            TestScene.PressKey(Game.KeyboardSettings.Y);
            Assert.True(FrameRunner.RunUntil(() => words.text == "If you're familiar with the basics, go ahead and enter the portal...", 200));

            // both go through the portal to the first trial, whose wave comes out of the trial spawner's points
            Assert.True(FrameRunner.RunUntil(() => Object.FindObjectOfType<TrialPortal>()?.State == TrialPortal.PortalState.Open, 300));
            Assert.True(TestScene.Walk(one, Vector2.zero));
            Assert.True(TestScene.Walk(two, Vector2.zero));
            // Each foe must be active, input must be on and there must be a single ball before
            // play is tested.
            Assert.True(FrameRunner.RunUntil(() => ArcadeDirector.CurrentTrial.TrialIndex == 0 && ArcadeDirector.ComputerPlayer.Entities.Count > 0
                && ArcadeDirector.ComputerPlayer.Entities.All(foe => foe.gameObject.activeSelf) && PlayerInput.Enabled && Ball.Balls.Count == 1, 600));
            Assert.Equal("Trialground_A", Game.Match.LevelName);
            List<GameEntity> wave = ArcadeDirector.ComputerPlayer.Entities.ToList();
            // Every foe stands within half a unit of some trial spawn point.
            Assert.All(wave, foe => Assert.Contains(TrialSpawner.TrialSpawnPoints, point => Vector2.Distance(point.transform.position, foe.transform.position) < 0.5f));

            // player two's charged arcane shot turns the first foe into a chicken, until the hex ends
            Assert.True(TestScene.Hex(two, wave[0]));
            Assert.True(FrameRunner.RunUntil(() => wave[0].Avatar == wave[0].OriginalAvatar, 100));

            // player two beats the wave, foe by foe, for their points; the last one ends the trial and opens the portal
            int points = 0;
            foreach (GameEntity foe in wave)
            {
                // The foe's pool entry is found by its name starting with the entry's Name. Single
                // throws unless exactly one entry matches.
                points += ArcadeDirector.ArcadeResources.EntityPool.Single(entity => foe.name.StartsWith(entity.Name)).Points;
                Assert.True(TestScene.Defeat(two, foe));
                // The session's points are a running total, checked after each defeat.
                Assert.Equal(points, ArcadeDirector.Session.Points);
            }
            Assert.Equal(points, two.TrialsPoints);
            Assert.Equal(0, one.TrialsPoints);
            Assert.True(TestScene.RunTrialUntil(() => Object.FindObjectOfType<TrialPortal>()?.State == TrialPortal.PortalState.Open, 300));
            Assert.True(Level.TrialSpawner.Enabled);
            Assert.True(TestScene.Walk(one, Vector2.zero));
            Assert.True(TestScene.Walk(two, Vector2.zero));

            // each player's perk screen: three cards of his pool; player one takes the second, player two the first
            PerkMetaData[] cards = ShownPerks(one);
            Assert.Equal(3, cards.Length);
            Assert.All(cards, card => Assert.Contains(card, one.PerkPool));
            TestScene.PressKey(Game.KeyboardSettings.Right);
            TestScene.PressKey(Game.KeyboardSettings.A);
            PerkMetaData[] others = ShownPerks(two);
            GameState next = null;
            // Subscribed before the pad's choice, the last one, so the transition that choice may
            // start is not missed.
            Game.GameStateMachine.NextStateTransitionStarted += state => next = state;
            TestScene.Press(pad, InputControlType.Action1);
            // The keyboard's Right moved the choice from the first card to the second.
            Assert.Same(cards[1], one.SelectedPerks.Single().MetaData);
            // A perk taken leaves the player's pool.
            Assert.DoesNotContain(cards[1], one.PerkPool);
            Assert.Same(others[0], two.SelectedPerks.Single().MetaData);

            // then the second trial, on the next ground, with the same players and their perks
            Assert.True(FrameRunner.RunUntil(() => next != null, 300));
            var trial = Assert.IsType<Arcade>(next);
            Assert.Equal(1, ArcadeDirector.CurrentTrial.TrialIndex);
            Assert.Equal("Trialground_B", trial.LevelName);
            Assert.Equal(new[] { one, two }, trial.Players);
            Assert.Empty(FrameRunner.Errors);
        }

        [Fact]
        public void TheFourthTrialsWaveHoldsNoMoreFoesThanItsCapAndAGroundOfOneTrialSpawnPointSpawnsEachFoeThere()
        {
            TestScene.Boot();
            InputDevice pad = TestScene.AttachPad();
            TestScene.ToLobby();
            // a run that goes on at the fourth trial, as the third one's end starts it
            var players = new List<Player> { new Player(Game.GlobalResources.FindCharacter("wizard"), PlayerNumber.One, pad) };
            GameLobby lobby = GameLobby.Instance;
            ArcadeDirector.LoadChallenge(players);
            // Trial indexes count from zero, so 3 is the fourth trial.
            ArcadeDirector.Session.TrialIndex = 3;
            lobby.SetNextState(ArcadeDirector.CreateChallengeMatch());
            Assert.True(FrameRunner.RunUntil(() => Game.State is Arcade && ArcadeDirector.ComputerPlayer.Entities.Count > 0, 600));
            Assert.Equal("Trialground_C", Game.Match.LevelName);
            // its one wave: foes while the points last, up to its cap of four
            Assert.Equal(4, ArcadeDirector.ComputerPlayer.Entities.Count);
            GameEntity first = ArcadeDirector.ComputerPlayer.Entities[0];

            // with one trial spawn point left, the spawner's next foes come out of it, one after another
            foreach (TrialSpawnPoint point in TrialSpawner.TrialSpawnPoints.Skip(1).ToList())
                point.gameObject.SetActive(false);
            PlayerSpawnPoint only = Assert.Single(TrialSpawner.TrialSpawnPoints);
            // The prefab of the first foe's pool entry, matched by name as in the first test.
            GameObject prefab = ArcadeDirector.ArcadeResources.EntityPool.Single(entity => first.name.StartsWith(entity.Name)).Prefabs[0];
            for (int i = 0; i < 2; i++)
            {
                GameEntity foe = Level.TrialSpawner.SpawnUsingCrystal(prefab, ArcadeDirector.ComputerPlayer);
                Assert.Equal(only.transform.position, foe.transform.position);
            }
            // The wave's four foes plus the two spawned here.
            Assert.Equal(6, ArcadeDirector.ComputerPlayer.Entities.Count);
            Assert.Empty(FrameRunner.Errors);
        }

        [Fact]
        public void ABossTrialWonLastsTheBossVictoryDelayBeforeItEnds()
        {
            TestScene.Boot();
            var trial = new Trial { TrialIndex = 2 }; // every third trial is a boss's
            trial.Tick(); // no wave and no foe left: won
            float won = Time.time;
            // Won but still in progress: the boss victory delay has to run out first.
            Assert.True(trial.IsTrialInProgress());
            Assert.True(FrameRunner.RunUntil(() => !trial.IsTrialInProgress(), 600));
            // At least the delay, and at most a tenth of a second over it, to allow for frame
            // steps.
            Assert.InRange(Time.time - won, ArcadeDirector.ArcadeResources.BossVictoryDelay, ArcadeDirector.ArcadeResources.BossVictoryDelay + 0.1f);
        }

        [Fact]
        public void TheFoesSkillGrowsWithEachTrial()
        {
            // The sixth index gives exactly 0.125; the next one must be strictly higher.
            Assert.Equal(0.125f, new Trial { TrialIndex = 6 }.EnemySkillProgression);
            Assert.True(new Trial { TrialIndex = 7 }.EnemySkillProgression > new Trial { TrialIndex = 6 }.EnemySkillProgression);
        }

        /// <summary>Runs until the player's perk screen has shown its cards and takes his choice; the cards' perks.</summary>
        private static PerkMetaData[] ShownPerks(Player player)
        {
            PerkScreen screen = null;
            // The player's own screen is the one showing his character's trials portrait. It must
            // be fully faded in, at alpha 1.
            Assert.True(FrameRunner.RunUntil(() => (screen = Object.FindObjectsOfType<PerkScreen>().FirstOrDefault(perks => perks.Enabled && perks.CharacterPortrait.sprite == player.Character.TrialsPortrait)) != null
                && screen.GetComponent<CanvasGroup>().alpha >= 1f, 600));
            FrameRunner.Run(2);
            return screen.PerkCardContainer.GetComponentsInChildren<PerkCard>().Select(card => card.PerkMetaData).ToArray();
        }
    }
}
