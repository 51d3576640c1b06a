using System.Collections.Generic;
using System.Linq;
using InControl;
using Staple;
using UnityEngine;
using Xunit;

namespace WandWars.Tests
{
    public class PowerupJobTests
    {
        [Fact]
        public void TheSpawnerFillsItsPointsWithUnlockedItemsThatACharacterPicksUpAndUses()
        {
            TestScene.Boot();
            InputDevice one = TestScene.AttachPad("Pad 1"), two = TestScene.AttachPad("Pad 2");
            TestScene.ToLobby();
            FrameRunner.FrameTime = 1f / 20f;
            // a progress in which, of the spawn list, only the shield is unlocked
            Game.Progress.UnlockedContent.RemoveAll(id => id != "shield" && Game.GlobalResources.SpawnList.Any(item => item.Name == id));
            var match = TestScene.StartMatch<Deathmatch>(MatchType.Deathmatch, 1, TestScene.Duel(one, two));

            // the arena's spawner puts out items, one to a point at most, and only unlocked ones
            Assert.True(FrameRunner.RunUntil(() => PlayerInput.Enabled && Ball.Balls.Count == 1 && Ball.Balls[0].Owner != null, 600));
            Ball ball = Ball.Balls[0];
            Player thrower = ball.Owner.Player, player = match.Players.Single(p => p != thrower);
            PowerupSpawner spawner = Level.PowerupSpawners.Single();
            Assert.True(FrameRunner.RunUntil(() => PowerupItem.Items.Count > 0, 300));
            FrameRunner.FrameTime = 1f / 60f;
            List<PowerupItem> spawned = PowerupItem.Items.ToList();
            // At least one item, and never more than there are points.
            Assert.InRange(spawned.Count, 1, spawner.SpawnPoints.Count);
            // Each item is held by exactly one spawn point.
            Assert.All(spawned, item => Assert.Single(spawner.SpawnPoints, point => point.Powerup == item));
            Assert.All(spawned, item => Assert.Equal("shield", item.PowerupName));

            // the player without the ball picks up the nearest shield; its point is free again
            var character = (PlayerController)player.PrimaryEntity;
            PowerupItem shield = spawned.OrderBy(item => Vector2.Distance(item.ColliderPosition, character.transform.position)).First();
            Assert.True(TestScene.Steer(180, (player, shield.ColliderPosition)));
            Assert.True(shield.IsInInventory);
            Assert.True(character.Inventory.PowerupStatus.Contains(PowerupStatus.Shield));
            Assert.DoesNotContain(spawner.SpawnPoints, point => point.Powerup == shield);

            // (on along the side away from the other) a second shield, being unique, stays where it lies; a respawn gem gives him a life
            Vector2 from = character.transform.position, on = new Vector2(-Mathf.Sign(thrower.PrimaryEntity.transform.position.x), 0f);
            PowerupItem second = Place(Game.GlobalResources.Items["shield"].Prefab, from + on * 1.5f);
            Assert.True(TestScene.Steer(120, (player, from + on * 1.5f)));
            FrameRunner.Run(10);
            Assert.False(second.IsInInventory);
            Assert.Single(character.Inventory.Powerups, logic => logic.Item.PowerupName == "shield");
            Place(ArcadeDirector.ArcadeResources.RespawnGem.Prefab, from + on * 3f);
            Assert.True(TestScene.Steer(120, (player, from + on * 3f)));
            // The gem's life shows as one life on the player.
            Assert.Equal(1, player.Lives);

            // a treasure key, picked up and carried to a treasure chest, opens it: the chest bursts and lets its item out
            PowerupItem key = Place(TestScene.TreasureKey(), from + on * 4.5f);
            Assert.True(TestScene.Steer(120, (player, from + on * 4.5f)));
            Assert.IsType<TreasureKey>(character.Inventory.GetPowerup(PowerupType.Other));
            var chest = Scene.InstantiateInScene<ItemBubble>(Game.GlobalResources.TreasureChestPrefab, from + on * 7f, Quaternion.identity);
            PowerupItem treasure = Object.Instantiate(Game.GlobalResources.Items["shield"].Prefab);
            chest.SetItem(treasure.gameObject);
            Assert.True(treasure.IsInCrystal);
            // He stops a unit short of the chest at 7. Touching it with the key is what opens it.
            TestScene.Steer(120, (player, from + on * 6f));
            Assert.True(FrameRunner.RunUntil(() => chest == null, 120));
            Assert.False(treasure.IsInCrystal);
            Assert.True(key == null);
            // The key was stacked over the gem in the Other slot. Once the key is used up, the gem
            // is back.
            Assert.IsType<RespawnGem>(character.Inventory.GetPowerup(PowerupType.Other));

            // the shield takes a hit of the other's ball: he lives on without it
            Vector2 at = ball.transform.position, away = (at - (Vector2)thrower.PrimaryEntity.transform.position).normalized;
            // The player stands 3 beyond the ball, away from the thrower. The thrower stands 1.2
            // behind it.
            Assert.True(TestScene.Steer(180, (player, at + away * 3f), (thrower, at - away * 1.2f)));
            Assert.True(TestScene.Throw(thrower, player));
            Assert.True(FrameRunner.RunUntil(() => !character.Inventory.PowerupStatus.Contains(PowerupStatus.Shield), 60));
            Assert.True(player.HasEntities);
            // Losing the shield leaves him briefly immune, so the hit kills no one.
            Assert.True(character.ImmuneToDamage);
            Assert.Empty(thrower.Kills);
            Assert.Empty(FrameRunner.Errors);
        }

        [Fact]
        public void AKeyUsedUpAtAChestLeavesTheRespawnGemPickedUpAfterItHeld()
        {
            var match = TestScene.StartDuel(1);

            // a key, then a respawn gem (both of the Other kind) picked up; the key opens a chest beside him
            var character = (PlayerController)match.Players[0].PrimaryEntity;
            Vector2 at = character.transform.position;
            character.Inventory.AddPowerupToInventory(Place(TestScene.TreasureKey(), at));
            character.Inventory.AddPowerupToInventory(Place(ArcadeDirector.ArcadeResources.RespawnGem.Prefab, at));
            var chest = Scene.InstantiateInScene<ItemBubble>(Game.GlobalResources.TreasureChestPrefab, at + Vector2.up * 0.5f, Quaternion.identity);
            // The chest half a unit above him opens and is destroyed within 60 frames.
            Assert.True(FrameRunner.RunUntil(() => chest == null, 60));

            // the gem is still his
            Assert.IsType<RespawnGem>(character.Inventory.GetPowerup(PowerupType.Other));
            Assert.Empty(FrameRunner.Errors);
        }

        /// <summary>An item of the prefab lying with its pick-up circle at the point.</summary>
        private static PowerupItem Place(PowerupItem prefab, Vector2 point)
        {
            return Scene.InstantiateInScene<PowerupItem>(prefab, point - (Vector2)PowerupItem.OffsetY, Quaternion.identity);
        }
    }
}
