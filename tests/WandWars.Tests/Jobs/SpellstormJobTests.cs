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
    public class SpellstormJobTests
    {
        [Fact]
        public void TheBossWaitsForPlayerOneFallsToBallHitsTheFightGoesOnThroughThePortalAndLostLivesOfferARetry()
        {
            TestScene.Boot();
            InputDevice one = TestScene.AttachPad("Pad 1"), two = TestScene.AttachPad("Pad 2");
            TestScene.ToLobby();
            TestScene.StartMatch<Spellstorm>(MatchType.Spellstorm, 4, TestScene.Duel(one, two));
            Spellstorm match = NextSpellstorm(null);
            BossFight fight = match.BossFight;
            Assert.Contains(match.LevelName, Game.SpellstormResources.Levels);
            Assert.Equal(new[] { 0, 2 }, new[] { fight.BossIndex, fight.NumberOfBosses });
            Assert.All(match.Players, p => Assert.Equal(2, p.Lives));

            // the rant waits for player one's Accept: player two's is ignored
            var knight = (Knight)fight.CurrentBoss.Entity;
            AwaitRant(knight);
            TestScene.Press(two, InputControlType.Action1);
            FrameRunner.Run(10);
            // player two's press left the bubble's button up and input off
            Assert.True(knight.SpeechBubble.Speech.Button.gameObject.activeSelf);
            Assert.False(PlayerInput.Enabled);
            TestScene.Press(one, InputControlType.Action1);
            Assert.True(FrameRunner.RunUntil(() => PlayerInput.Enabled && Ball.Balls.Count > 0, 300));

            // hit by the players' balls until its health is gone, the boss drops hearts, items and a mega spell each
            int gems = 0, megaSpells = 0, items = 0;
            // counted when Died fires, before later frames can change PowerupItem.Items
            knight.Died += (entity, killSource) =>
            {
                gems = PowerupItem.Items.Count(i => i.PowerupName == ArcadeDirector.ArcadeResources.RespawnGem.Name);
                megaSpells = PowerupItem.Items.Count(i => i.PowerupName == "mega_spell");
                items = PowerupItem.Items.Count;
            };
            // at most 40 throws, so a boss that never dies fails the assert below instead of
            // looping on
            for (int throws = 0; fight.IsCurrentBossAlive && throws < 40; throws++)
                ThrowAtBoss(match, knight);
            Assert.False(fight.IsCurrentBossAlive);
            BossFight.Boss beaten = fight.CurrentBoss;
            // two hearts per player: 2 players give 4; one mega spell per player
            Assert.Equal(new[] { 2 * 2, 2 }, new[] { beaten.DropHearts, beaten.NumberOfPlayers });
            Assert.Equal(new[] { beaten.DropHearts, beaten.NumberOfPlayers }, new[] { gems, megaSpells });
            // only a lower bound, as Items also holds anything already lying on the field
            Assert.True(items >= beaten.DropItems + gems + megaSpells);

            // both step into the portal; a new Spellstorm goes on with the same fight's final boss, their lives kept
            FrameRunner.FrameTime = 1f / 30f;
            TrialPortal portal = null;
            // the portal may not exist yet, so it is found anew on each frame until it opens
            Assert.True(FrameRunner.RunUntil(() => (portal = Object.FindObjectOfType<TrialPortal>()) != null && portal.State == TrialPortal.PortalState.Open, 300));
            // (one above the wall, an L at x -1..2, y 4..6, goes round its nearer end first)
            for (int i = 0; i < 600 && portal.State != TrialPortal.PortalState.Closed; i++)
            {
                foreach (Player player in match.Players)
                {
                    // a player without an entity is taken to stand at the portal, so its stick
                    // gets a zero vector
                    Vector2 at = player.PrimaryEntity == null ? (Vector2)portal.transform.position : (Vector2)player.PrimaryEntity.transform.position;
                    // inside the wall's band, x -1..2 widened by 1.2 on each side to -2.2..3.2 and
                    // above y 4, the stick goes sideways only: left below x 2, else right;
                    // elsewhere it points at the portal
                    TestScene.Stick(player.InputDevice, at.y > 4f && at.x > -2.2f && at.x < 3.2f ? new Vector2(at.x < 2f ? -1f : 1f, 0f) : (Vector2)portal.transform.position - at);
                }
                FrameRunner.Step();
            }
            // read before the next Spellstorm takes over, to compare with the lives it starts with
            int[] lives = match.Players.Select(p => p.Lives).ToArray();
            Assert.All(match.Players, p => Assert.True(p.EnteredPortal));
            Spellstorm next = NextSpellstorm(match);
            Assert.Same(fight, next.BossFight);
            Assert.True(fight.IsOnLastBoss);
            Assert.Equal(lives, next.Players.Select(p => p.Lives));

            // the final boss's balls take every life; the loss dialog's Retry starts the storm again from its first boss
            knight = (Knight)fight.CurrentBoss.Entity;
            AwaitRant(knight);
            TestScene.Press(one, InputControlType.Action1);
            // AwaitRant puts the frame time back to 1/60; the slower 1/30 is set again for
            // LetTheBossWin
            FrameRunner.FrameTime = 1f / 30f;
            LetTheBossWin(next, knight);
            Assert.Equal(MatchState.Failure, next.MatchState);
            Dialog dialog = null;
            // Accept needs a selected button, so wait for the selection as well as the dialog
            Assert.True(FrameRunner.RunUntil(() => (dialog = Object.FindObjectOfType<Dialog>()) != null && EventSystem.current.currentSelectedGameObject != null, 600));
            Assert.Equal(new[] { "Retry", "Menu" }, dialog.Buttons.Select(b => b.ButtonText.text));
            TestScene.Press(one, InputControlType.Action1);
            Spellstorm retry = NextSpellstorm(next);
            // Retry builds a new fight from the first boss, with full lives
            Assert.NotSame(fight, retry.BossFight);
            Assert.Equal(0, retry.BossFight.BossIndex);
            Assert.All(retry.Players, p => Assert.Equal(2, p.Lives));
            Assert.Empty(FrameRunner.Errors);
        }

        [Fact]
        public void TheSorcerersCampaignGoesFromItsCutscenesScriptedEventsToItsDeathmatchAgainstTheWizard()
        {
            TestScene.Boot();
            TestScene.RegisterCampaignScenes();
            InputDevice pad = TestScene.AttachPad("Pad 1");
            TestScene.ToLobby();
            FrameRunner.FrameTime = 1f / 20f;
            // the campaign's cutscene: its words, and its scripted events (the sorcerer steps in, casts a dark bolt and
            // calls up a squire; the wizard teleports out), lead on to the second level
            GameLobby.Instance.SetNextState(CampaignDirector.LoadCampaign("sorcerer", CampaignDifficulty.Normal, pad));
            Assert.True(FrameRunner.RunUntil(() => Game.State is Cutscene, 300));
            bool bolt = false, squire = false;
            CampaignJobTests.Talk(pad, () =>
            {
                // |= as the bolt and squire are there only for a while; any frame that saw them
                // counts
                bolt |= Object.FindObjectOfType<DamagingProjectile>() != null;
                squire |= Object.FindObjectsOfType<Knight>().Any(k => k.name.StartsWith("squire"));
                return Game.State is Deathmatch && PlayerInput.Enabled;
            });
            Assert.True(bolt);
            Assert.True(squire);
            var match = (Deathmatch)Game.State;
            Assert.Equal("EggArena_B", match.LevelName);
            // the cutscene is the campaign's first level, so the deathmatch is Levels[1]
            Assert.Same(CampaignDirector.Campaign.Levels[1], CampaignDirector.CampaignLevel);
            Assert.Equal(new[] { "sorcerer", "wizard" }, match.Players.Select(p => p.Character.ShortName));
            Assert.Same(pad, CampaignDirector.Player.InputDevice);
            Assert.IsType<PlayerController>(CampaignDirector.Player.PrimaryEntity);
            Assert.Empty(FrameRunner.Errors);
        }

        [Fact]
        public void TheBlackMagesCampaignIsAReverseSpellstormWhereThePlayerAsTheBlackKnightTakesTheHeroesLivesToItsEnd()
        {
            TestScene.Boot();
            TestScene.RegisterCampaignScenes();
            InputDevice pad = TestScene.AttachPad("Pad 1");
            TestScene.ToLobby();
            TestScene.RegisterThroneRoom();
            FrameRunner.FrameTime = 1f / 20f;
            GameLobby.Instance.SetNextState(CampaignDirector.LoadCampaign("black mage", CampaignDifficulty.Normal, pad));
            // the state alone isn't enough: the player's entity is spawned some frames later
            Assert.True(FrameRunner.RunUntil(() => Game.State is ReverseSpellstorm && CampaignDirector.Player?.PrimaryEntity != null, 600));
            var match = (ReverseSpellstorm)Game.State;
            Assert.Equal("Cutscene_Throne", match.LevelName);

            // the player (the black mage, on the pad) is the black knight on the boss's side; the heroes are bots with 2 lives
            Player mage = CampaignDirector.Player;
            // the mage is first in Players, as the next assert shows
            Player[] heroes = match.Players.Skip(1).ToArray();
            Assert.Equal(new[] { "black mage", "sorcerer", "vampire", "wizard" }, match.Players.Select(p => p.Character.ShortName));
            Assert.All(heroes, p => Assert.True(p.IsBot));
            Assert.Same(pad, mage.InputDevice);
            var knight = Assert.IsType<Knight>(mage.PrimaryEntity);
            // Unity's "(Clone)" suffix: the knight is made from a prefab for the player, not taken
            // from the scene
            Assert.Equal("knight(Clone)", knight.name);
            Assert.Same(Game.GlobalResources.Teams[1], mage.Team);
            Assert.All(heroes, p => Assert.Same(Game.GlobalResources.Teams[0], p.Team));
            Assert.All(heroes, p => Assert.Equal(2, p.Lives));
            Assert.True(mage.DisableHud);

            // the start dialogue waits for the player's Accept; then each gets an item giver and the fight starts
            Assert.True(FrameRunner.RunUntil(() => knight.SpeechBubble.Speech.Button.gameObject.activeSelf, 300));
            // ten more frames in which input must stay off until the Accept
            FrameRunner.Run(10);
            Assert.False(PlayerInput.Enabled);
            TestScene.Press(pad, InputControlType.Action1);
            Assert.True(FrameRunner.RunUntil(() => PlayerInput.Enabled, 300));
            // one item giver per player, in the order of Players
            Assert.Equal(new[] { "mega_spell", "death_ray", "fireball", "firestorm" }, match.Players.Select(p => p.PrimaryEntity.GetComponent<ItemGiver>().ItemPrefab.PowerupName));
            Assert.True(Object.FindObjectOfType<KnightHUD>().Enabled);

            // the knight's throws take the heroes' lives, until the level ends as the fight goes
            int kills = 0;
            foreach (Player hero in heroes)
                hero.Died += (dead, source, killer) => kills += killer == mage ? 1 : 0;
            // bounded by 120 seconds of game time as well as by the match ending
            for (float end = Time.time + 120f; Time.time < end && match.MatchState == MatchState.InProgress && match.Winner == null;)
                ThrowAtHero(mage, heroes);
            Assert.True(kills > 0);
            // either outcome is allowed; each branch checks its own
            Assert.True(FrameRunner.RunUntil(() => match.Winner == mage || match.MatchState == MatchState.Failure, 3000));
            if (match.Winner == mage)
            {
                // won: every hero out of lives; the end dialogue, then the campaign's completion saved and the victory scene
                Assert.All(heroes, p => Assert.Equal(0, p.Lives));
                CampaignJobTests.Talk(pad, () => Game.State is VictoryScene);
                Assert.Equal(new[] { CampaignDifficulty.Normal }, Game.Progress.CampaignCompletion["black mage"]);
                Assert.True(Game.Progress.IsAchievementComplete(AchievementID.THE_BLACK_MAGE));
            }
            else
            {
                // lost with the knight: the loss dialog's Retry starts the level again, the heroes standing from its start
                Dialog dialog = null;
                Assert.True(FrameRunner.RunUntil(() => (dialog = Object.FindObjectOfType<Dialog>()) != null && EventSystem.current.currentSelectedGameObject != null, 600));
                Assert.Equal(new[] { "Retry", "Menu" }, dialog.Buttons.Select(b => b.ButtonText.text));
                TestScene.Press(pad, InputControlType.Action1);
                // a new ReverseSpellstorm, not the lost one, with every player's entities spawned
                Assert.True(FrameRunner.RunUntil(() => Game.State is ReverseSpellstorm retry && retry != match && retry.Players.All(p => p.HasEntities), 600));
                // one retry so far
                Assert.Equal(1, CampaignDirector.CampaignLevel.NumberOfRetries);
                Assert.IsType<Knight>(CampaignDirector.Player.PrimaryEntity);
                Assert.All(((ReverseSpellstorm)Game.State).Players.Skip(1), p => Assert.Equal(2, p.Lives));
            }
            Assert.Empty(FrameRunner.Errors);
        }

        [Fact]
        public void TheVampiresCampaignLevelIsASpellstormAgainstTheBlackKnightOfItsBossSettings()
        {
            TestScene.Boot();
            InputDevice pad = TestScene.AttachPad("Pad 1");
            TestScene.ToLobby();
            FrameRunner.FrameTime = 1f / 20f;
            // a saved session of the vampire's campaign goes on at its second level, as the campaign's Continue starts it
            Game.Progress.GetCampaignSession("vampire", CampaignDifficulty.Normal).LevelIndex = 1;
            GameLobby.Instance.SetNextState(CampaignDirector.LoadCampaign("vampire", CampaignDifficulty.Normal, pad));
            Spellstorm match = NextSpellstorm(null);
            Assert.Equal("Trialground_A", match.LevelName);

            // one boss, the black knight of Campaign/black_knight, with the level's lives for the vampire
            BossFight fight = match.BossFight;
            Assert.Equal(1, fight.NumberOfBosses);
            Assert.Equal("knight_black", fight.CurrentBoss.Settings.Name);
            Player vampire = Assert.Single(match.Players);
            Assert.Equal("vampire", vampire.Character.ShortName);
            Assert.Equal(3, vampire.Lives);

            // the start dialogue waits for the player's Accept; then the fight is on
            Assert.True(FrameRunner.RunUntil(() => Object.FindObjectsOfType<SpeechBubble>().Any(b => b.Button.gameObject.activeSelf), 300));
            Assert.False(PlayerInput.Enabled);
            // up to 20 rounds of ten frames; Accept is pressed only while a bubble's button shows,
            // as the dialogue may take several presses
            for (int i = 0; i < 20 && !PlayerInput.Enabled; i++)
            {
                if (Object.FindObjectsOfType<SpeechBubble>().Any(b => b.Button.gameObject.activeSelf))
                    TestScene.Press(pad, InputControlType.Action1);
                FrameRunner.Run(10);
            }
            Assert.True(PlayerInput.Enabled);
            Assert.Equal(MatchState.InProgress, match.MatchState);
            Assert.True(fight.IsCurrentBossAlive);
            Assert.Empty(FrameRunner.Errors);
        }

        /// <summary>Runs until a Spellstorm after the given one has spawned its boss.</summary>
        private static Spellstorm NextSpellstorm(Spellstorm previous)
        {
            // with previous null any Spellstorm will do; otherwise the old state, still current
            // for some frames, isn't returned
            Assert.True(FrameRunner.RunUntil(() => Game.State is Spellstorm s && s != previous && s.BossFight?.CurrentBoss.Entity != null, 600));
            return (Spellstorm)Game.State;
        }

        private static void AwaitRant(Knight knight)
        {
            // slow frames reach the rant in fewer steps; callers get 1/60 back afterwards
            FrameRunner.FrameTime = 1f / 20f;
            Assert.True(FrameRunner.RunUntil(() => knight.SpeechBubble.Speech.Button.gameObject.activeSelf, 300));
            FrameRunner.FrameTime = 1f / 60f;
        }

        /// <summary>A player flies up to the boss (the boss's throws at them meanwhile stopped at his back), catches the ball
        /// moved to his side, aims it ahead of the boss with the stick and lets go when the boss can't catch it; runs until it
        /// hits or goes by.</summary>
        private static void ThrowAtBoss(Spellstorm match, Knight knight)
        {
            Player player = null;
            FrameRunner.FrameTime = 1f / 30f;
            Assert.True(FrameRunner.RunUntil(() => (player = match.Players.FirstOrDefault(p => p.PrimaryEntity != null)) != null && Ball.Balls.Count > 0, 300));
            var controller = (PlayerController)player.PrimaryEntity;
            InputDevice device = player.InputDevice;
            Ball ball = Ball.Balls[0];
            Func<Vector2> toKnight = () => knight.transform.position - controller.transform.position;
            // closes in until within 2.5 of the boss, with the ball free, the player able to cast
            // and the boss's catch ready; at most 100 frames
            for (int i = 0; i < 100 && controller != null && (toKnight().magnitude > 2.5f || ball.CurrentCatchSpell != null || !controller.CanCast
                || knight.CatchSpell.State != CatchSpell.CatchSpellState.Ready); i++)
            {
                if (ball.CurrentCatchSpell == null && ball.Owner == knight.SpellOwner && ball.Rigidbody2D.velocity.magnitude > 0.5f)
                {
                    ball.transform.position = controller.transform.position - (Vector3)(toKnight().normalized * 1.2f);
                    ball.Rigidbody2D.velocity = Vector2.zero;
                }
                TestScene.Stick(device, toKnight());
                FrameRunner.Step();
            }
            FrameRunner.FrameTime = 1f / 60f;
            if (controller == null)
                return;
            // the ball is put 0.8 ahead of the player toward the boss and stopped, so the press
            // catches it
            ball.transform.position = controller.transform.position + (Vector3)(toKnight().normalized * 0.8f);
            ball.Rigidbody2D.velocity = Vector2.zero;
            device.SetControlValue(InputControlType.Action1, 1f);
            FrameRunner.RunUntil(() => controller == null || controller.CatchSpell.Holding, 10);
            // aims ahead by the boss's velocity times the ball's flight time: a boss moving 2 a
            // second, 6 away, with a ball speed of 12 takes 0.5 s, so aim 1 ahead
            Func<Vector2> lead = () => (Vector2)knight.transform.position - (Vector2)ball.transform.position
                + knight.Rigidbody2D.velocity * Vector2.Distance(knight.transform.position, ball.transform.position) / ball.Speed;
            for (int i = 0; i < 150 && controller != null && controller.CatchSpell.Holding; i++)
            {
                TestScene.Stick(device, lead());
                FrameRunner.Step();
                // let go within 2 degrees of the lead, only when the boss can be hurt and isn't
                // casting his catch
                if (controller != null && Vector2.Angle(controller.CatchSpell.Direction, lead()) < 2f && !knight.ImmuneToDamage
                    && knight.CatchSpell.State != CatchSpell.CatchSpellState.Casting)
                    break;
            }
            // the stick is held through the release frame so the throw keeps the aimed direction
            device.SetControlValue(InputControlType.Action1, 0f);
            FrameRunner.Step();
            TestScene.Stick(device, Vector2.zero);
            int health = knight.Health;
            // up to 30 frames: a hit, the boss's death, or a catch by anyone but this player; with
            // the player gone any catch ends it
            FrameRunner.RunUntil(() => knight.Health < health || !match.BossFight.IsCurrentBossAlive
                || ball.CurrentCatchSpell != null && ball.CurrentCatchSpell != controller?.CatchSpell, 30);
        }

        /// <summary>The players let the boss be. The ball, once it has lain free for a second, is moved to the boss's side for
        /// it to catch; once the boss has thrown it, it is moved back along its flight to a step short of a player who can be hit.</summary>
        private static void LetTheBossWin(Spellstorm match, Knight knight)
        {
            int free = 0;
            // at most 2400 frames
            for (int i = 0; i < 2400 && match.MatchState != MatchState.Failure; i++)
            {
                Ball ball = Ball.Balls.FirstOrDefault();
                GameEntity target = match.Players.Select(p => p.PrimaryEntity).FirstOrDefault(e => e != null && e.gameObject.activeInHierarchy && !e.ImmuneToDamage);
                if (ball == null || ball.CurrentCatchSpell != null)
                    free = 0;
                else if (ball.Owner == knight.SpellOwner && ball.Rigidbody2D.velocity.magnitude > 0.5f)
                {
                    if (target != null)
                        ball.transform.position = target.ColliderCenter - (Vector3)ball.Rigidbody2D.velocity * Time.fixedDeltaTime;
                }
                else if (++free > 30)
                {
                    // 0.8 in front of the boss on his looking side, for him to catch
                    ball.transform.position = knight.transform.position + new Vector3(knight.LookDirection.x * 0.8f, 0f);
                    ball.Rigidbody2D.velocity = Vector2.zero;
                    free = 0;
                }
                FrameRunner.Step();
            }
        }

        /// <summary>The knight takes the ball (moved to his side when he doesn't hold it), aims it at the nearest hero who can
        /// be hit and lets go; runs until it hits, or a catch or the time of its flight is over.</summary>
        private static void ThrowAtHero(Player mage, Player[] heroes)
        {
            FrameRunner.FrameTime = 1f / 60f;
            var knight = mage.PrimaryEntity as Knight;
            Ball ball = Ball.Balls.FirstOrDefault();
            GameEntity hero = heroes.Select(p => p.PrimaryEntity).Where(e => e != null && e.gameObject.activeInHierarchy && !e.ImmuneToDamage)
                .OrderBy(e => knight == null ? 0f : (e.transform.position - knight.transform.position).magnitude).FirstOrDefault();
            if (knight == null || ball == null || hero == null)
            {
                // nothing to throw: ten frames pass so the caller's time limit still moves on
                FrameRunner.Run(10);
                return;
            }
            if (ball.CurrentCatchSpell != knight.CatchSpell)
            {
                // 0.8 from the knight's centre toward the hero, then caught with Action1
                ball.transform.position = knight.ColliderCenter + (hero.ColliderCenter - knight.ColliderCenter).normalized * 0.8f;
                ball.Rigidbody2D.velocity = Vector2.zero;
                mage.InputDevice.SetControlValue(InputControlType.Action1, 1f);
                FrameRunner.RunUntil(() => knight == null || knight.CatchSpell.Holding, 10);
            }
            if (knight == null || !knight.CatchSpell.Holding)
            {
                // the catch failed: the button is let go so the next call's press starts from a
                // released button
                mage.InputDevice.SetControlValue(InputControlType.Action1, 0f);
                FrameRunner.Run(1);
                return;
            }
            TestScene.ThrowAt(mage, hero);
            FrameRunner.Run(1);
            // up to 40 frames of flight
            FrameRunner.RunUntil(() => hero == null || !hero.gameObject.activeInHierarchy || ball.CurrentCatchSpell != null, 40);
        }
    }
}
