using System;
using System.Collections.Generic;
using System.Linq;
using InControl;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using Object = UnityEngine.Object;

namespace WandWars.Tests
{
    public class EggnarokJobTests
    {
        [Fact]
        public void KingOfTheCoopLastHenStandingAndHenHuntEachByItsOwnRuleInTurnUntilAPlayerHasTheWins()
        {
            TestScene.Boot();
            InputDevice one = TestScene.AttachPad("Pad 1"), two = TestScene.AttachPad("Pad 2");
            TestScene.ToLobby();
            FrameRunner.FrameTime = 1f / 20f;
            // With 3 wins needed and three sub-matches, one player must win all three.
            TestScene.StartMatch<Eggnarok>(MatchType.Eggnarok, 3, TestScene.Duel(one, two));

            // the three in a shuffled turn, each decided in a round by its own rule; the wins carry on to the next
            var played = new List<MatchBase>();
            for (int i = 0; i < 3; i++)
            {
                // The wizard wins every sub-match, so before sub-match i his score is i.
                MatchBase match = NextSubMatch<Eggnarok>(played);
                Player wizard = match.Players[0], vampire = match.Players[1];
                Assert.Equal(i, Eggnarok.CurrentMatchNumber);
                Assert.Equal(i, wizard.Score.Value);
                // The maximum is the series limit passed to StartMatch, not a per-sub-match one.
                Assert.Equal(3, wizard.Score.Max);
                if (match is KingOfTheCoop)
                {
                    // an egg left in a coop that nobody keeps counts for nobody
                    EggHoldZone unkept = EggHoldZone.All.First(zone => !zone.Enabled);
                    Egg.All[0].transform.position = unkept.transform.position;
                    FrameRunner.Run(30);
                    Assert.Equal(0f, unkept.TimeInsideZone.Value);
                    Assert.Null(match.Winner);

                    // the egg smacked into the wizard's own coop, kept there for the zone's time, wins
                    EggHoldZone coop = CarryEggHome(wizard);
                    // Within 100 frames (5 seconds at a twentieth of a second), the zone's hold
                    // time must fill.
                    Assert.True(FrameRunner.RunUntil(() => match.Winner != null, 100));
                    Assert.True(coop.TimeInsideZone.IsAtMax);
                }
                else if (match is LastHenStanding)
                {
                    // one is the beast and the other a hen, in turn: the wizard's beast eats the hen, the last one left
                    EatTheOther(wizard, vampire);
                    Assert.True(FrameRunner.RunUntil(() => match.Winner != null, 100));
                    Assert.True(wizard.HasEntities);
                }
                else
                {
                    // both are beasts: the wizard eats a chicken, the vampire none, and the timer runs out
                    var timer = Object.FindObjectOfType<LevelTimer>();
                    EatAChicken(wizard);
                    Assert.Equal(0, vampire.ChickensEaten.Value);
                    Assert.Null(match.Winner);
                    // Within 1200 frames (60 seconds), the level timer must run out and decide the
                    // sub-match.
                    Assert.True(FrameRunner.RunUntil(() => match.Winner != null, 1200));
                    Assert.True(timer.RemainingTime < 0f);
                }
                Assert.Same(wizard, match.Winner);
                Assert.Equal(i + 1, wizard.Score.Value);
                Assert.Equal(0, vampire.Score.Value);
            }
            // The turn order is shuffled, so the played types are compared sorted by name.
            Assert.Equal(new[] { typeof(HenHunt), typeof(KingOfTheCoop), typeof(LastHenStanding) }, played.Select(m => m.GetType()).OrderBy(t => t.Name));

            // the third win is the match: the score screen names the wizard, with no New Arena for Eggnarok
            MatchBase last = played[2];
            // Waits until the score screen takes navigation and has a selection, so that menu
            // presses would land.
            Assert.True(FrameRunner.RunUntil(() => last.MatchState == MatchState.ScoreScreen && EventSystem.current.sendNavigationEvents
                && EventSystem.current.currentSelectedGameObject != null, 900));
            Assert.Same(last, Game.State);
            Assert.Equal(last.Players[0].Name + " Wins!", last.ScoreScreen.WinnerText.text);
            Assert.Equal(new[] { "Rematch", "Menu" }, last.ScoreScreen.MenuDialog.Buttons.Select(b => b.ButtonText.text));
            Assert.Empty(FrameRunner.Errors);
        }

        /// <summary>Runs until the series (a T) has gone on to a sub-match not yet played and its fight has started.</summary>
        internal static MatchBase NextSubMatch<T>(List<MatchBase> played) where T : MatchBase
        {
            FrameRunner.FrameTime = 1f / 20f;
            // The series state is itself a MatchBase, so !(m is T) excludes it; the played list
            // skips a finished sub-match that is still the state.
            Assert.True(FrameRunner.RunUntil(() => Game.State is MatchBase m && !(m is T) && !played.Contains(m) && m.RoundNumber == 1 && PlayerInput.Enabled, 900));
            played.Add((MatchBase)Game.State);
            return played.Last();
        }

        /// <summary>The egg put at the player's side towards its coop; the player aims at the coop and smacks it in.</summary>
        internal static EggHoldZone CarryEggHome(Player player)
        {
            EggHoldZone coop = EggHoldZone.All.Single(zone => zone.Enabled && zone.PlayerNumber == player.PlayerNumber);
            Transform body = player.PrimaryEntity.transform;
            Vector2 toCoop = (coop.transform.position - body.position).normalized;
            // The egg is put 0.7 units from the body, along the line to the coop.
            Egg.All[0].transform.position = body.position + (Vector3)(toCoop * 0.7f);
            TestScene.Hold(player.InputDevice, toCoop);
            // One frame of stick turns the player towards the coop; the stick is released so the
            // player does not walk before the smack.
            FrameRunner.Run(1);
            TestScene.Hold(player.InputDevice, Vector2.zero);
            TestScene.Press(player.InputDevice, InputControlType.Action1);
            return coop;
        }

        /// <summary>Once the player is the beast, it runs at the other's hen and bites until the hen is gone.</summary>
        internal static void EatTheOther(Player player, Player other)
        {
            Assert.True(FrameRunner.RunUntil(() => Beast(player) != null, 400));
            Assert.True(Chase(player, () => other.Entities.FirstOrDefault(), () => !other.HasEntities));
        }

        /// <summary>The player's beast runs at a chicken and bites until it has eaten one.</summary>
        internal static void EatAChicken(Player player)
        {
            Assert.True(FrameRunner.RunUntil(() => Beast(player) != null && Object.FindObjectOfType<Chicken>() != null, 400));
            // Passing the method group means the chicken is looked up again every frame.
            Assert.True(Chase(player, Object.FindObjectOfType<Chicken>, () => player.ChickensEaten.Value == 1));
            Assert.Equal(1, player.TotalChickensEaten);
        }

        private static Pacman Beast(Player player)
        {
            return player.Entities.FirstOrDefault() is Pacman beast && beast.Avatar == beast.OriginalAvatar ? beast : null;
        }

        /// <summary>The stick towards the prey, the bite button when it is near; true once done.</summary>
        private static bool Chase(Player player, Func<GameEntity> prey, Func<bool> done)
        {
            InputDevice device = player.InputDevice;
            bool caught = FrameRunner.RunUntil(() =>
            {
                GameEntity beast = Beast(player), target = prey();
                // A zero vector, when the beast or the prey is gone, also keeps the bite button
                // up.
                Vector2 toPrey = target != null && beast != null ? target.transform.position - beast.transform.position : Vector2.zero;
                TestScene.Hold(device, toPrey.normalized);
                // Pressing only while the button is up makes it alternate between 1 and 0, so each
                // bite is a fresh press; bites happen only within 0.8 units.
                device.SetControlValue(InputControlType.Action1, toPrey != Vector2.zero && toPrey.magnitude < 0.8f && !device.Action1.IsPressed ? 1f : 0f);
                return done();
            }, 300);
            // Stick and button are released even on a timeout, so later steps start from neutral
            // input.
            TestScene.Hold(device, Vector2.zero);
            device.SetControlValue(InputControlType.Action1, 0f);
            return caught;
        }
    }
}
