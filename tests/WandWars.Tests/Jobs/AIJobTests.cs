using System.Collections.Generic;
using System.Linq;
using InControl;
using UnityEngine;
using Xunit;

namespace WandWars.Tests
{
    public class AIJobTests
    {
        /// <summary>The arena's wall: an L of tiles, (-1..2, 4..5) and (1..2, 5..6).</summary>
        private static bool InWall(Vector2 at)
        {
            // Open bounds, so a point on a wall edge counts as outside. The unreachable goal (0.5,
            // 4.5) below is inside the first box.
            return at.x > -1f && at.x < 2f && at.y > 4f && at.y < 5f || at.x > 1f && at.x < 2f && at.y > 5f && at.y < 6f;
        }

        /// <summary>Beside the wall's ends, where a way round it passes (the node graph takes a tile's nodes half a
        /// tile up, from its centre's height).</summary>
        private static bool RoundTheWall(Vector2 at)
        {
            // A thin band just left of x = -1 or right of x = 2, between the nodes' height (4.5)
            // and the wall's top edge (5). A path round the wall has to cross it.
            return at.y > 4.5f && at.y < 5f && (at.x < -1f || at.x > 2f);
        }

        [Fact]
        public void ABotPathsRoundAWallToAnItemAndAimsAndCastsItsShotsAtItsFoe()
        {
            TestScene.Boot();
            InputDevice pad = TestScene.AttachPad("Pad 1");
            TestScene.ToLobby();
            // Coarse frames for setup: 600 frames at 1/20 s cover 30 s of game time.
            FrameRunner.FrameTime = 1f / 20f;
            var human = new Player(Game.GlobalResources.FindCharacter("wizard"), PlayerNumber.One, pad);
            var bot = new Player(Game.GlobalResources.FindCharacter("vampire"), PlayerNumber.Two, null, null, true) { BotDifficulty = 100 };
            TestScene.StartMatch<HexOut>(MatchType.Hexout, 5, human, bot);
            Assert.True(FrameRunner.RunUntil(() => PlayerInput.Enabled && bot.PrimaryEntity?.GetComponent<AIPathingAgent>() != null, 600));
            var controller = (PlayerController)bot.PrimaryEntity;
            var agent = controller.GetComponent<AIPathingAgent>();
            // A BotDifficulty of 100 is expected to reach the AI as a Difficulty of 1.
            Assert.Equal(1f, controller.GetComponent<CharacterAI>().Difficulty);

            // on the level's node graph a goal inside the wall can't be reached; one above it is, by a path round it
            // (a search has a few milliseconds: on a busy machine it may take a second try, as the bot's own do)
            Vector3 aboveTheWall = new Vector3(-0.25f, 5.6f);
            Assert.False(agent.FindPath(new Vector3(0.5f, 4.5f)));
            Assert.Null(agent.CurrentPath);
            // Any stops at the first success, so the CurrentPath checked below is the path that
            // search found.
            Assert.True(Enumerable.Range(0, 20).Any(_ => agent.FindPath(aboveTheWall)));
            Assert.All(agent.CurrentPath, p => Assert.True(Pathfinding.Instance.NodeGraph.GetNode(p).Passable));
            Assert.Contains(agent.CurrentPath, p => RoundTheWall(p));
            Assert.True(Vector2.Distance(agent.CurrentPath.Last(), aboveTheWall) < 0.5f);

            // an item put above the wall, the bot held below the wall's left end until it goes for it on a path from there:
            // it goes round the wall for it (the graph's row under the wall lies in the wall's box, so it is held where its
            // path does not run along it, nor a wander's; should it not get there, it is held there again with an item a
            // step aside, which it searches for anew)
            FrameRunner.FrameTime = 1f / 30f;
            var ai = controller.GetComponent<CharacterAI>();
            Vector3 start = new Vector3(-1.5f, 1f);
            PowerupItem item = null;
            var way = new List<Vector2>();
            // Up to three tries, stopping once the item is picked up. Each retry destroys the last
            // item and puts a new one 0.6 further left: x = -0.25, then -0.85, then -1.45.
            for (int attempt = 0; attempt < 3 && !(item != null && item.IsInInventory); attempt++)
            {
                if (item != null)
                    Object.Destroy(item.gameObject);
                item = Staple.Scene.InstantiateInScene<PowerupItem>(Game.GlobalResources.Items["fireball"].Prefab, aboveTheWall + new Vector3(-0.6f * attempt, 0f), Quaternion.identity);
                // The bot is pinned to start every frame until it has a path from there to the
                // item. The result is not checked: after 300 frames the walk below runs anyway.
                FrameRunner.RunUntil(() =>
                {
                    controller.transform.position = start;
                    return ai.MovingState == CharacterAI.AIMovingState.GettingPowerup && agent.CurrentPath != null && Vector2.Distance(agent.CurrentPath[0], start) < 1f
                        && Vector2.Distance(agent.CurrentPath.Last(), item.transform.position) < 1f;
                }, 300);
                way.Clear();
                // At most 600 frames at 1/30 s, which is 20 s of game time. Positions are recorded
                // only for the last try.
                for (int i = 0; i < 600 && !item.IsInInventory; i++)
                {
                    FrameRunner.Step();
                    way.Add(controller.transform.position);
                }
            }
            Assert.True(item.IsInInventory);
            Assert.Same(controller, item.Powerup.Entity);
            Assert.DoesNotContain(way, p => InWall(p));
            Assert.Contains(way, p => RoundTheWall(p));

            // it aims and casts its shots at the player standing still, until one hexes him out
            Assert.True(FrameRunner.RunUntil(() => bot.Score.Value > 0 || bot.HexesCast >= 20, 6000));
            Assert.True(bot.Score.Value > 0);
            Assert.True(human.Deaths > 0);
            Assert.Empty(FrameRunner.Errors);
        }

        [Fact]
        public void AKnightBossGoesForTheBallAndCastsItsSpellSequenceOnTime()
        {
            TestScene.Boot();
            InputDevice one = TestScene.AttachPad("Pad 1"), two = TestScene.AttachPad("Pad 2");
            TestScene.ToLobby();
            FrameRunner.FrameTime = 1f / 20f;
            TestScene.StartMatch<Spellstorm>(MatchType.Spellstorm, 4, TestScene.Duel(one, two));
            Assert.True(FrameRunner.RunUntil(() => Game.State is Spellstorm s && s.BossFight?.CurrentBoss.Entity != null, 300));
            var knight = (Knight)((Spellstorm)Game.State).BossFight.CurrentBoss.Entity;
            var ai = knight.GetComponent<KnightAI>();
            // The boss's speech button blocks input. Pressing Action1 dismisses it, and the cast
            // timing starts only once input is back.
            Assert.True(FrameRunner.RunUntil(() => knight.SpeechBubble.Speech.Button.gameObject.activeSelf, 300));
            TestScene.Press(one, InputControlType.Action1);
            Assert.True(FrameRunner.RunUntil(() => PlayerInput.Enabled, 300));

            // its spell sequence (from the boss's passives) sets the pattern; the knight moves, catches the ball and
            // casts the first spell of the sequence when the pattern's first wait is over
            int wait = ai.CastingPattern[0];
            Spell first = knight.SpellPrefabs[ai.PatternSpellIndeces[0]];
            float start = Time.time;
            Vector3 from = knight.transform.position;
            bool moved = false;
            // (the frames by the game's clock, which slows down at moments)
            Assert.True(FrameRunner.RunUntil(() => (moved |= Vector2.Distance(knight.transform.position, from) > 1f) && knight.CastingUltimate, (wait + 4) * 40));
            Assert.InRange(Time.time - start, wait, wait + 4f);
            // Unity names an instantiated copy after its prefab plus "(Clone)".
            Assert.Equal(first.name + "(Clone)", knight.CurrentUltimate.name);
            Assert.True(knight.CatchSpell.CatchCount > 0);
            Assert.Empty(FrameRunner.Errors);
        }

        /// <summary>A human player and a bot of the highest difficulty in an arena match, on until the round is on, the
        /// bot's AI held back (as at a game's start) until the test lets it go.</summary>
        private static (Player human, PlayerController bot, CharacterAI ai) BotMatch(InputDevice pad)
        {
            TestScene.ToLobby();
            FrameRunner.FrameTime = 1f / 20f;
            var human = new Player(Game.GlobalResources.FindCharacter("wizard"), PlayerNumber.One, pad);
            var bot = new Player(Game.GlobalResources.FindCharacter("vampire"), PlayerNumber.Two, null, null, true) { BotDifficulty = 100 };
            TestScene.StartMatch<Deathmatch>(MatchType.Deathmatch, 5, human, bot);
            Assert.True(FrameRunner.RunUntil(() => bot.PrimaryEntity?.GetComponent<CharacterAI>() != null, 600));
            var ai = bot.PrimaryEntity.GetComponent<CharacterAI>();
            // Set as soon as the AI exists, before the round starts, so the bot takes no action
            // until a test clears it.
            ai.WaitToStart = true;
            Assert.True(FrameRunner.RunUntil(() => PlayerInput.Enabled && Ball.Balls.Count == 1, 600));
            FrameRunner.FrameTime = 1f / 60f;
            // No powerups appear, so no item draws the bot from what the test sets up.
            Level.PowerupSpawners.ToList().ForEach(spawner => spawner.gameObject.SetActive(false));
            return (human, (PlayerController)bot.PrimaryEntity, ai);
        }

        [Fact]
        public void ABotCatchesTheBallBesideItAndNotTheOneFarOff()
        {
            TestScene.Boot();
            var (_, controller, ai) = BotMatch(TestScene.AttachPad("Pad 1"));

            // the match's ball lies still across the arena; another is put down beside the bot, which is held there
            Ball far = Ball.Balls[0];
            far.transform.position = new Vector3(-3f, -2f);
            far.Rigidbody2D.velocity = Vector2.zero;
            Vector3 spot = new Vector3(5f, -2f);
            // The bot is stood one unit left of the near ball and 8 units from the far one.
            controller.transform.position = spot;
            Ball near = Staple.Scene.InstantiateInScene<Ball>(Game.GlobalResources.BallPrefab, spot + Vector3.right, Quaternion.identity);
            ai.WaitToStart = false;
            Assert.True(FrameRunner.RunUntil(() =>
            {
                // The bot is pinned to its spot every frame, so it can only catch what is in reach
                // there.
                controller.transform.position = spot;
                return controller.CatchSpell.Holding && controller.CatchSpell.HeldBalls[0].Ball == near;
            }, 300));
            Assert.Null(far.CurrentCatchSpell);
            Assert.Empty(FrameRunner.Errors);
        }

        [Fact]
        public void AHexPassingABotThatIsBusyLeavesItsActionAlone()
        {
            TestScene.Boot();
            var (human, controller, ai) = BotMatch(TestScene.AttachPad("Pad 1"));

            // the bot busy holding a ball (it stands meanwhile); the player steps up beside it and lets a short hex go at it
            ai.State = CharacterAI.AIState.HoldingBall;
            ai.WaitToStart = false;
            var wizard = (PlayerController)human.PrimaryEntity;
            // Walks the player to 2.4 units left of the bot, then aims right, towards it.
            Assert.True(TestScene.Steer(600, (human, (Vector2)controller.transform.position + new Vector2(-2.4f, 0f))));
            TestScene.Hold(human.InputDevice, Vector2.right);
            TestScene.Button(human, InputControlType.Action3, true);
            // Charges for more than 0.3 s. At 1/60 s frames the 60-frame cap is 1 s.
            Assert.True(FrameRunner.RunUntil(() => wizard.CurrentArcaneShot != null && wizard.CurrentArcaneShot.CurrentChargeTime > 0.3f, 60));
            ArcaneShot shot = wizard.CurrentArcaneShot;
            TestScene.Button(human, InputControlType.Action3, false);
            TestScene.Hold(human.InputDevice, Vector2.zero);

            // it comes within the bot's deflect reach until it fades; the bot, not free to deflect it, stays at its hold
            bool inReach = false;
            var states = new List<CharacterAI.AIState>();
            FrameRunner.RunUntil(() =>
            {
                // Counts only after release, while the shot flies within the bot's deflect radius.
                inReach |= shot.State == ArcaneShot.ArcaneShotState.Released && Vector2.Distance(shot.transform.position, controller.ColliderCenter) < ai.ArcaneShotDeflectRadius;
                states.Add(ai.State);
                return shot.State == ArcaneShot.ArcaneShotState.Dead;
            }, 120);
            Assert.True(inReach);
            Assert.All(states, state => Assert.Equal(CharacterAI.AIState.HoldingBall, state));
            Assert.Empty(FrameRunner.Errors);
        }

        [Fact]
        public void ASentinelShootsAtItsFoeOnlyWhileThePlayersMayPlay()
        {
            Deathmatch match = TestScene.StartDuel(5);

            // a sentinel brought in on player one's side, with its own AI, as a campaign foe brings his
            var sentinel = Staple.Scene.InstantiateInScene<GameEntity>(Resources.Load<GameEntity>("Entities/sentinel"));
            // Kept inactive while it is placed and given its AI, so it starts only once with both
            // in place.
            sentinel.gameObject.SetActive(false);
            sentinel.transform.position = new Vector3(0f, -3f);
            sentinel.gameObject.AddComponent<PsychicAI>();
            sentinel.gameObject.SetActive(true);
            sentinel.BecomeAMinionOf(match.Players[0].PrimaryEntity);
            var psychic = (Psychic)sentinel;
            Assert.True(FrameRunner.RunUntil(() => psychic.Casting, 300));

            // the players' input off (as a round's start or a talk turns it off): it casts no more until it is on again
            PlayerInput.Enabled = false;
            // wasCasting starts true, so a cast already running when input goes off does not
            // count. Only a cast that starts while input is off does.
            bool wasCasting = true, castWhileOff = false;
            for (int i = 0; i < 360; i++)
            {
                FrameRunner.Step();
                castWhileOff |= !wasCasting && psychic.Casting && !PlayerInput.Enabled;
                wasCasting = psychic.Casting;
            }
            Assert.False(castWhileOff);
            Assert.Empty(FrameRunner.Errors);
        }
    }
}
