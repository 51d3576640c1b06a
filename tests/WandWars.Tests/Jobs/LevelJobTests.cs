using System.Collections.Generic;
using System.Linq;
using InControl;
using UnityEngine;
using Xunit;

namespace WandWars.Tests
{
    public class LevelJobTests
    {
        [Fact]
        public void WallsAreStyledByTheirNeighboursTreasureTilesBreakAndDropAChestOnTheCountAndALethalTileHurtsAfterItsDelay()
        {
            TestScene.Boot();
            InputDevice one = TestScene.AttachPad("Pad 1"), two = TestScene.AttachPad("Pad 2");
            TestScene.ToLobby();
            FrameRunner.FrameTime = 1f / 20f;
            var match = TestScene.StartMatch<HexOut>(MatchType.Hexout, 4, TestScene.Duel(one, two));
            Player wizard = match.Players[0], vampire = match.Players[1];

            // the level as its inspector sets it: treasure tiles of 2 hits, a chest with every second one broken
            Level.Instance.DestructibleTileHealthCurve = new AnimationCurve(new Keyframe(0f, 2f / 12f, 0f, 0f), new Keyframe(1f, 2f / 12f, 0f, 0f));
            // With 2 tiles per treasure, only the second tile broken drops a chest: the near one
            // drops none, the far one drops one.
            Level.Instance.TilesPerTreasure = 2;
            Assert.True(FrameRunner.RunUntil(() => match.RoundNumber == 1 && PlayerInput.Enabled, 600));

            // the arena's L of walls: each wall's sprite is its style's one for the walls beside it (up 1, right 2, down 4, left 8)
            SpriteSet walls = TileMap.Instance.TileStyles.Single(s => s.TileType == TileType.Collider).SpriteSets[0];
            // The sprite index is the sum of the neighbour bits: 10 is right 2 plus left 8, and 9
            // is up 1 plus left 8.
            Assert.Equal(new[] { 2, 10, 9, 4 }, TestScene.WallTiles.Select(at =>
                System.Array.IndexOf(walls.Sprites, TileMap.Tiles[TileType.Collider].Single(t => t.X == at.x && t.Y == at.y).GetComponentInChildren<SpriteRenderer>().sprite)));

            // two treasure tiles in the wizard's line of fire, the far one clear of the near one's fall: hexes break
            // each in two hits, and only the second one drops a chest
            FrameRunner.FrameTime = 1f / 60f;
            var body = (PlayerController)wizard.PrimaryEntity;
            float facing = body.LookDirection.x, x = body.transform.position.x, y = body.transform.position.y - 0.5f;
            // The left-facing offsets lie one unit further out than the right-facing ones (0.9
            // against 1.9, 3 against 4), placing the tiles on the side the wizard faces.
            DestructibleTile near = TestScene.AddTile<DestructibleTreasureTile>(TileType.DestructibleTreasure, new Vector2(facing > 0f ? x + 0.9f : x - 1.9f, y), TileMap.Instance);
            DestructibleTile far = TestScene.AddTile<DestructibleTreasureTile>(TileType.DestructibleTreasure, new Vector2(facing > 0f ? x + 3f : x - 4f, y), TileMap.Instance);
            FrameRunner.Run(2);
            Assert.Equal(2, near.Health);
            Hex(body, 15, () => near.Health == 1);
            Hex(body, 15, () => near.Health == 0);
            // Twelve frames give a chest time to appear before asserting that there is none.
            FrameRunner.Run(12);
            Assert.Empty(Object.FindObjectsOfType<TreasureChest>());
            Assert.Equal(2, far.Health);
            Hex(body, 50, () => far.Health == 1);
            Hex(body, 50, () => far.Health == 0);
            Assert.True(FrameRunner.RunUntil(() => Object.FindObjectsOfType<TreasureChest>().Length == 1, 12));
            Assert.Equal(far.Center, Object.FindObjectOfType<TreasureChest>().transform.position);

            // a lethal tile under the vampire: it starts turning on, and hurts the vampire once it is on, not before
            GameEntity victim = vampire.PrimaryEntity;
            // Half a unit back from the feet on each axis puts the tile under the vampire.
            LethalTile lethal = TestScene.AddTile<LethalTile>(TileType.Lethal, (Vector2)victim.Feet.position - new Vector2(0.5f, 0.5f), TileMap.Instance);
            // As a trigger, the tile overlaps the vampire instead of pushing it out.
            lethal.GetComponent<BoxCollider2D>().isTrigger = true;
            Assert.True(FrameRunner.RunUntil(() => lethal.State == TimedTile.TimedTileState.TransitionToOn, 5));
            float stepped = Time.time;
            // At 60 frames per second, the vampire must live until 0.05 seconds before the delay
            // ends; for example, a 1-second delay gives 57 frames.
            Assert.False(FrameRunner.RunUntil(() => victim == null, (int)((lethal.TransitionToOnTime - 0.05f) * 60f)));
            Assert.True(FrameRunner.RunUntil(() => victim == null, 10));
            Assert.True(Time.time - stepped >= lethal.TransitionToOnTime);
            Assert.Equal(TimedTile.TimedTileState.On, lethal.State);
            Assert.Equal(1, vampire.Suicides);
            Assert.Empty(FrameRunner.Errors);
        }

        [Fact]
        public void ALevelTimerThatRanOutCountsDownFromItsTimeAgainInTheNextRound()
        {
            TestScene.Boot();
            InputDevice one = TestScene.AttachPad("Pad 1"), two = TestScene.AttachPad("Pad 2");
            TestScene.ToLobby();
            FrameRunner.FrameTime = 1f / 20f;
            var match = TestScene.StartMatch<Deathmatch>(MatchType.Deathmatch, 2, TestScene.Duel(one, two));

            // the arena holds a timer of two seconds, as a level's scene would
            Assert.True(FrameRunner.RunUntil(() => Level.Instance != null, 600));
            var go = new GameObject("LevelTimer");
            // The object stays inactive while it is built, so the timer is not enabled before its
            // text child and RemainingTime are in place.
            go.SetActive(false);
            go.transform.SetParent(Level.Instance.transform, false);
            go.AddComponent<MeshRenderer>();
            TextMesh text = new GameObject("Text").AddComponent<TextMesh>();
            text.transform.SetParent(go.transform, false);
            var timer = go.AddComponent<LevelTimer>();
            timer.RemainingTime = 2f;
            go.SetActive(true);

            // it runs out in the first round; the next round starts it again from two seconds
            Assert.True(FrameRunner.RunUntil(() => match.RoundNumber == 1 && timer.Enabled && timer.RemainingTime <= 0f, 900));
            Assert.NotNull(TestScene.WinARound(match));
            Assert.True(FrameRunner.RunUntil(() => match.RoundNumber == 2 && timer.Enabled, 600));
            // Restarted from 2, with under a second gone, the timer has between 1 and 2 seconds
            // left, and the text reads 2.
            Assert.InRange(timer.RemainingTime, 1f, 2f);
            Assert.Equal("2", text.text);
            Assert.True(FrameRunner.RunUntil(() => timer.RemainingTime <= 0f, 150));
            Assert.Empty(FrameRunner.Errors);
        }

        /// <summary>The character holds the hex button for the frames and lets go; runs until the hex has done its work.</summary>
        private static void Hex(PlayerController caster, int frames, System.Func<bool> done)
        {
            // Waiting for CanCast first keeps the hold from being pressed while casting is not
            // allowed.
            Assert.True(FrameRunner.RunUntil(() => caster.CanCast, 60));
            TestScene.Press(caster.Player.InputDevice, InputControlType.Action3, frames);
            Assert.True(FrameRunner.RunUntil(done, 60));
        }
    }
}
