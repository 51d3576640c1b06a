using System.Collections.Generic;
using System.Linq;
using InControl;
using Staple;
using UnityEngine;
using Xunit;

namespace WandWars.Tests
{
    /// <summary>
    /// Plays duels through real input on a pad and the keyboard, and checks spells cast directly on
    /// entities.
    /// </summary>
    public class CharacterJobTests
    {
        [Fact]
        public void APadAndTheKeyboardMoveHexFreezeAndThrowTheBallOnceTheFightIsOn()
        {
            TestScene.Boot();
            InputDevice pad = TestScene.AttachPad("Pad 1");
            TestScene.ToLobby();
            // Exactly one keyboard device must be registered.
            InputDevice keyboard = InputManager.Devices.OfType<KeyboardDevice>().Single();
            FrameRunner.FrameTime = 1f / 20f;
            var match = TestScene.StartMatch<Deathmatch>(MatchType.Deathmatch, 1, TestScene.Duel(pad, keyboard));
            Player padPlayer = match.Players[0], keysPlayer = match.Players[1];

            // on their spawn points, before "fight", directions and buttons do nothing (the arena's powerup spawner is
            // switched off, as the campaign's levels do, so that no item lies about but the one put down)
            Assert.True(FrameRunner.RunUntil(() => match.Players.All(p => p.HasEntities), 600));
            Level.PowerupSpawners.ToList().ForEach(spawner => spawner.gameObject.SetActive(false));
            FrameRunner.FrameTime = 1f / 60f;
            FrameRunner.Run(30);
            var wizard = (PlayerController)padPlayer.PrimaryEntity;
            var vampire = (PlayerController)keysPlayer.PrimaryEntity;
            Vector3 wizardAt = wizard.transform.position, vampireAt = vampire.transform.position;
            foreach (Player player in match.Players)
            {
                TestScene.Hold(player.InputDevice, Vector2.up);
                TestScene.Button(player, InputControlType.Action3, true);
            }
            FrameRunner.Run(20);
            // Twenty frames of input before "fight": no movement, no charged shot and no hex cast.
            Assert.False(PlayerInput.Enabled);
            Assert.Equal(new[] { wizardAt, vampireAt }, new[] { wizard.transform.position, vampire.transform.position });
            Assert.Null(wizard.CurrentArcaneShot);
            Assert.Equal(0, padPlayer.HexesCast + keysPlayer.HexesCast);
            // Released, so that nothing held carries into the fight.
            foreach (Player player in match.Players)
            {
                TestScene.Hold(player.InputDevice, Vector2.zero);
                TestScene.Button(player, InputControlType.Action3, false);
            }

            // at "fight" the pad's wizard charges a hex while the keyboard's steps towards it; aimed, let go, it hexes
            FrameRunner.FrameTime = 1f / 20f;
            Assert.True(FrameRunner.RunUntil(() => PlayerInput.Enabled, 600));
            FrameRunner.FrameTime = 1f / 60f;
            TestScene.Button(padPlayer, InputControlType.Action3, true);
            // From the vampire to the wizard.
            Vector2 towards = (wizard.transform.position - vampire.transform.position).normalized;
            TestScene.Hold(keysPlayer.InputDevice, towards);
            FrameRunner.Run(8);
            TestScene.Hold(keysPlayer.InputDevice, Vector2.zero);
            FrameRunner.Run(10);
            Assert.True(Vector2.Dot(vampire.transform.position - vampireAt, towards) > 1f);
            // The opposite direction, from the wizard to the vampire, aims the hex at it.
            TestScene.Hold(padPlayer.InputDevice, -towards);
            // Let go only above 65% charge and within 3 degrees of that aim.
            Assert.True(FrameRunner.RunUntil(() => wizard.CurrentArcaneShot.PercentCharge > 0.65f && Vector2.Angle(wizard.CurrentArcaneShot.Direction, -towards) < 3f, 90));
            TestScene.Button(padPlayer, InputControlType.Action3, false);
            TestScene.Hold(padPlayer.InputDevice, Vector2.zero);
            Assert.True(FrameRunner.RunUntil(() => vampire.AnyRoutinesRunning("hex"), 60));
            Assert.Equal(new[] { 1, 1, 1 }, new[] { padPlayer.HexesCast, padPlayer.HexesHit, keysPlayer.Hexed });

            // the pad's wizard steps back
            Assert.True(TestScene.Steer(60, (padPlayer, (Vector2)wizard.transform.position + towards)));
            // More than 0.7 units back along towards, away from the vampire.
            Assert.True(Vector2.Dot(wizard.transform.position - wizardAt, towards) > 0.7f);

            // a freeze ultimate on the ground, walked over, is picked up; cast, it freezes the other for a while
            Assert.True(FrameRunner.RunUntil(() => Ball.Balls.Count == 1 && Ball.Balls[0].Owner != null, 180));
            // Three units from the vampire towards the wizard.
            Vector2 spot = (Vector2)vampire.transform.position + (Vector2)(wizard.transform.position - vampire.transform.position).normalized * 3f;
            Scene.InstantiateInScene<PowerupItem>(Game.GlobalResources.Items["freeze"].Prefab, spot - (Vector2)PowerupItem.OffsetY, Quaternion.identity);
            Assert.True(TestScene.Steer(120, (padPlayer, spot)));
            Assert.IsType<UltimatePowerup>(wizard.Inventory.GetPowerup(PowerupType.Ultimate));
            TestScene.Button(padPlayer, InputControlType.Action2, true);
            // Held for one frame: a single press of Action2.
            FrameRunner.Run(1);
            TestScene.Button(padPlayer, InputControlType.Action2, false);
            Assert.True(FrameRunner.RunUntil(() => vampire.Frozen, 240));
            Assert.Null(wizard.Inventory.GetPowerup(PowerupType.Ultimate));
            // Frozen means a speed of exactly 0; once thawed, the speed is positive again.
            Assert.Equal(0f, vampire.Speed);
            FrameRunner.FrameTime = 1f / 20f;
            Assert.True(FrameRunner.RunUntil(() => !vampire.Frozen, 200));
            Assert.True(vampire.Speed > 0f);

            // the one with the ball catches it, aims at the other and throws: a kill and the round, the match's
            FrameRunner.FrameTime = 1f / 60f;
            Ball ball = Ball.Balls[0];
            Player thrower = ball.Owner.Player, target = match.Players.Single(p => p != thrower);
            // (the other goes to stand in front of the ball, on the keyboard's eighth, and the pad's wizard an arm away)
            Vector2 at = ball.transform.position, away = (at - (Vector2)thrower.PrimaryEntity.transform.position).normalized;
            // Only the pad's thrower is moved into place; for the keyboard's thrower only the
            // target is placed, along TestScene.Eighth(away).
            Assert.True(thrower == padPlayer
                ? TestScene.Steer(180, (target, at + away * 3f), (thrower, at - away * 1.2f))
                : TestScene.Steer(180, (target, at + TestScene.Eighth(away) * 3f)));
            // The throw waits for the target to be nearly still (under 0.5), so the aim holds.
            Assert.True(FrameRunner.RunUntil(() => target.PrimaryEntity.Velocity.magnitude < 0.5f, 120));
            Assert.True(TestScene.Throw(thrower, target));
            Assert.True(FrameRunner.RunUntil(() => !target.HasEntities, 120));
            Assert.Equal(target, thrower.Kills.Single().Victim);
            FrameRunner.FrameTime = 1f / 20f;
            Assert.True(FrameRunner.RunUntil(() => match.Winner != null, 300));
            Assert.Same(thrower, match.Winner);
            // One kill, one point: 1 to 0.
            Assert.Equal(new[] { 1, 0 }, new[] { thrower.Score.Value, target.Score.Value });
            Assert.Empty(FrameRunner.Errors);
        }

        [Fact]
        public void ASpellInTheSpellsContainerGoesWithTheBeastAndComesBackWhenTheTransformationEnds()
        {
            var match = TestScene.StartDuel(1);
            // the wizard holds a spell in his container; the hen hunt's beast spell turns him into a beast for a second
            var wizard = (PlayerController)match.Players[0].PrimaryEntity;
            Spell held = wizard.InstantiateSpell(((UltimateItem)Game.GlobalResources.Items["freeze"].Prefab).SpellPrefab);
            // Parented to the spells container, the spell must go with the beast and come back.
            held.transform.SetParent(wizard.SpellsContainer);

            var spell = (TransformationSpell)wizard.InstantiateSpell(Game.GlobalResources.HenHuntBeastSpellPrefab);
            spell.Duration = 1f;
            spell.Cast();
            FrameRunner.Run(2);
            // Two frames in, the held spell's parent entity is the beast.
            GameEntity beast = held.GetComponentInParent<GameEntity>();
            Assert.IsType<Pacman>(beast);

            // back as the wizard, he holds the spell again
            Assert.True(FrameRunner.RunUntil(() => beast == null && wizard.gameObject.activeInHierarchy, 180));
            // Compared with != null rather than NotNull, as Unity's == reports destroyed objects
            // as null.
            Assert.True(held != null);
            Assert.Same(wizard.SpellsContainer, held.transform.parent);
            Assert.Same(wizard.SpellOwner, held.Owner);
            Assert.Empty(FrameRunner.Errors);
        }

        [Fact]
        public void AHexWardShortensTheBoksHexOnce()
        {
            var match = TestScene.StartDuel(1);
            GameEntity wizard = match.Players[0].PrimaryEntity, vampire = match.Players[1].PrimaryEntity;
            // the vampire's hex ward (the trials' perk, 0.5) halves the chicken time that follows the bok's egg
            vampire.HexResistance = 0.5f;
            var bok = (HexSpell)wizard.InstantiateSpell(((UltimateItem)Game.GlobalResources.Items["bok"].Prefab).SpellPrefab);
            bok.DontCastOnSelf = true;
            bok.Cast();
            FrameRunner.Run(1);
            Assert.NotSame(vampire.OriginalAvatar, vampire.Avatar);

            // an egg for 0.7 s, then a chicken for half of the rest: free again at 2.85 s
            FrameRunner.Run(150);
            Assert.NotSame(vampire.OriginalAvatar, vampire.Avatar);
            Assert.True(FrameRunner.RunUntil(() => vampire.Avatar == vampire.OriginalAvatar, 30));
            Assert.Empty(FrameRunner.Errors);
        }
    }
}
