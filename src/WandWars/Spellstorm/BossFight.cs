/*
 * Runs a sequence of boss encounters inside a match. Initialize wraps each BossSettings in a Boss
 * record and gathers unlocked, filtered items as drop candidates. SpawnNextBoss advances the index
 * and spawns the next boss under one shared boss Player. The coroutines then act on CurrentBoss,
 * which throws until the first SpawnNextBoss call because the index starts at -1. When the boss
 * dies, OnEntityDied clears it, kills every summoned minion, implodes all balls, hides the HUD
 * after a delay and, unless it was the last boss, scatters item, heart and mega_spell drops.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using Staple;

namespace WandWars
{
	public class BossFight
	{
		/// <summary>
		/// Entity is null before the boss is spawned and again after it dies; the drop counts and
		/// player count are rolled and stored at spawn time.
		/// </summary>
		public class Boss
		{
			public GameEntity Entity;
			public int DropHearts;
			public int DropItems;
			public string DisplayName;
			public int NumberOfPlayers;
			public BossSettings Settings;
		}

		MatchBase _match;
		KnightHUD _bossHud;

		List<Boss> _bosses = new List<Boss>();
		/// <summary>
		/// Lets the death handler find the Boss record from the entity that raised Died; each entry
		/// is removed when that entity dies.
		/// </summary>
		Dictionary<GameEntity, Boss> _bossByEntity = new Dictionary<GameEntity, Boss>();

		/// <summary>
		/// One Player owns every boss in turn; its BotDifficulty is overwritten on each spawn.
		/// </summary>
		Player _bossPlayer;
		int _difficulty;
		List<WeightedItem> _powerupList = new List<WeightedItem>();
		bool _victory;
		/// <summary>
		/// -1 means no boss spawned yet; CurrentBoss indexes the list directly, so reading it at -1
		/// throws.
		/// </summary>
		int _bossIndex = -1;

		public bool IsCurrentBossAlive { get; private set; }
		/// <summary>
		/// With 3 bosses this is true at index 2; with no bosses, Count - 1 is -1, so it is already
		/// true and SpawnNextBoss throws on its first call.
		/// </summary>
		public bool IsOnLastBoss { get { return _bossIndex >= _bosses.Count - 1; } }
		public Boss CurrentBoss { get { return _bosses[_bossIndex]; } }
		public int NumberOfBosses { get { return _bosses.Count; } }
		public int BossIndex { get { return _bossIndex; } }
		public KnightHUD BossHud { get { return _bossHud; } }

		public BossFight(MatchBase match, List<BossSettings> bosses)
		{
			// Builds a standalone Player on the first global team to own the bosses.
			Initialize(match, bosses, new Player(null, PlayerNumber.None, null, Game.GlobalResources.Teams[0], true));
		}

		public BossFight(MatchBase match, List<BossSettings> bosses, Player player)
		{
			Initialize(match, bosses, player);
		}

		public void SpawnNextBoss(int numberOfOpposingPlayers)
		{
			// IntroductionSequence is the only code in this class that turns input back on.
			PlayerInput.Enabled = false;

			if (IsOnLastBoss)
			{
				throw new Exception("No more bosses to spawn brotha. Y u calling dis?");
			}

			// Incrementing before spawning makes CurrentBoss refer to the new boss for the calls
			// that follow.
			_bossIndex++;
			SpawnBoss(CurrentBoss, _bossIndex, numberOfOpposingPlayers);
		}

		public IEnumerator IntroductionSequence(bool skipRants = false)
		{
			_bossHud.Enabled = true;
			_bossHud.ShowingName = true;

			// Picks the first human who is not the boss player, falling back to the match's first
			// player.
			var mainPlayer = _match.Players.FirstOrDefault(p => !p.IsBot && p != _bossPlayer) ?? _match.Players[0];

			var knight = (Knight)CurrentBoss.Entity;
			// Turns the boss to face the main player's spawn point.
			knight.SetStartingDirection(knight.transform.GetDirection2D(mainPlayer.StartingSpawnPoint.transform));
			knight.SpeechBubble.SetLargeBubbleSize();
			knight.SpeechBubble.ClampToViewport = true;
			knight.SpeechBubble.Speech.Action = mainPlayer.Actions.A;

			var rant = string.Empty;
			
			// Boss-specific rants take priority; otherwise a shared squire or knight pool is
			// chosen by the name prefix.
			if (CurrentBoss.Settings.Rants != null && CurrentBoss.Settings.Rants.Length > 0)
			{
				rant = CurrentBoss.Settings.Rants.PickRandom();
			}
			else
			{
				rant = CurrentBoss.Settings.Name.StartsWith("squire") ? ArcadeDirector.ArcadeResources.SquireRants.PickRandom() : ArcadeDirector.ArcadeResources.KnightRants.PickRandom();
			}

			// A rant is picked even when skipped; skipping only replaces the speech with a fixed
			// 1.5 second wait.
			if (skipRants)
			{
				yield return new WaitForSeconds(1.5f);
			}
			else
			{
				yield return knight.SpeechBubble.Speech.SayAndWaitForButton(rant);
				yield return new WaitForSeconds(1f);
			}
			
			_bossHud.ShowingName = false;
			// A ball is guaranteed before the final pause and before input returns.
			EnsureBall();

			yield return new WaitForSeconds(0.7f);

			PlayerInput.Enabled = true;
		}

		/// <summary>
		/// Sets up the same facing and speech action as IntroductionSequence but leaves the bubble
		/// unclamped and unresized and does not touch input or the HUD.
		/// </summary>
		public void ConfigureBossSpeechForCampaign()
		{
			var mainPlayer = _match.Players.FirstOrDefault(p => !p.IsBot && p != _bossPlayer) ?? _match.Players[0];

			var knight = (PlayerController)CurrentBoss.Entity;
			knight.SetStartingDirection(knight.transform.GetDirection2D(mainPlayer.StartingSpawnPoint.transform));
			knight.SpeechBubble.ClampToViewport = false;
			knight.SpeechBubble.Speech.Action = mainPlayer.Actions.A;
		}

		public IEnumerator SmackTalkAndLeave()
		{
			foreach (var ball in Ball.Balls)
			{
				ball.Implode();
			}

			var bossController = CurrentBoss.Entity as PlayerController;
			// After a death the Entity is null, so the cast fails and only the 2 second wait runs.
			if (bossController != null && CurrentBoss.Settings.SmackTalk.Length > 0)
			{
				yield return bossController.SpeechBubble.Speech.Say(CurrentBoss.Settings.SmackTalk.PickRandom());
				yield return new WaitForSeconds(1f);
			}
			else
			{
				yield return new WaitForSeconds(2f);
			}

			if (CurrentBoss.Entity != null)
			{
				CurrentBoss.Entity.TeleportOut(false);
			}
		}

		void Initialize(MatchBase match, List<BossSettings> bossDatas, Player player)
		{
			_match = match;

			_bossPlayer = player;
			// Collects every unlocked global item, then narrows the list through FilterItems.
			_bossPlayer.IgnoreTeamOutline = true;

			foreach (var kvp in Game.GlobalResources.Items)
			{
				var item = kvp.Value;

				if (item.Locked)
					continue;

				_powerupList.Add(item);
			}

			_powerupList = new List<WeightedItem>(_powerupList.FilterItems());

			for (int i = 0; i < bossDatas.Count; i++)
			{
				var boss = new Boss
				{
					Settings = bossDatas[i]
				};
				_bosses.Add(boss);
			}
		}

		public void Tick()
		{}

		void SpawnBoss(Boss boss, int index, int numberOfPlayers)
		{
			// The HUD is created on the first spawn and reused for every later boss.
			if (_bossHud == null)
			{
				_bossHud = Scene.InstantiateInScene<KnightHUD>(ArcadeDirector.ArcadeResources.KnightHUD);
			}
			
			IsCurrentBossAlive = true;

			var isKnight = boss.Settings.Name.StartsWith("knight");
			var isSquire = boss.Settings.Name.StartsWith("squire");

			// The skill roll is scaled to a whole number: 0.456 becomes 45.
			_bossPlayer.BotDifficulty = (int)(boss.Settings.SkillRange.PickRandom() * 100f);

			// Every boss after the first spawns with immediateReturn set.
			bool immediateReturn = index > 0;
			var bossEntity = Level.PlayerSpawn.Spawn(boss.Settings.Prefabs.PickRandom(), _bossPlayer, null, immediateReturn, true, false, true, Vector3.zero);
			bossEntity.Died += OnEntityDied;

			boss.Entity = bossEntity;

			// Each per-player roll is multiplied by the player count: a roll of 2 with 3 players
			// gives 6 hearts.
			int heartsDropped = boss.Settings.HeartDropRangePerPlayer.PickRandomInt() * numberOfPlayers;
			int itemsDropped = boss.Settings.ItemDropRangePerPlayer.PickRandomInt() * numberOfPlayers;

			boss.DropHearts = heartsDropped;
			boss.DropItems = itemsDropped;
			boss.NumberOfPlayers = numberOfPlayers;

			var name = boss.Settings.Name;

			// Bosses whose names match neither prefix still get knight passives, but their
			// configured name overrides the one the configuration produced.
			if (isKnight)
			{
				Trial.ConfigureKnightEntity(bossEntity, ArcadeDirector.ArcadeResources.KnightPassives.ToList(), boss.Settings.BaseHealth, boss.Settings.AbilitiesLevel, out name, boss.Settings.BlacklistedPassives);
			}
			else if (isSquire)
			{
				Trial.ConfigureKnightEntity(bossEntity, ArcadeDirector.ArcadeResources.SquirePassives.ToList(), boss.Settings.BaseHealth, boss.Settings.AbilitiesLevel, out name, boss.Settings.BlacklistedPassives);
			}
			else
			{
				Trial.ConfigureKnightEntity(bossEntity, ArcadeDirector.ArcadeResources.KnightPassives.ToList(), boss.Settings.BaseHealth, boss.Settings.AbilitiesLevel, out name, boss.Settings.BlacklistedPassives);
				name = boss.Settings.Name;
			}

			// Squires show a random knight name instead of their configured or generated name.
			boss.DisplayName = isSquire ? ArcadeDirector.ArcadeResources.KnightNames.PickRandom() : name;

			_bossHud.SetEntity(bossEntity);
			_bossHud.Name.text = boss.DisplayName;

			_bossByEntity[bossEntity] = boss;
		}

		void OnEntityDied(GameEntity entity, GameObject killSource)
		{
			// Unsubscribing first keeps a repeated Died event from running this handler again and
			// failing the lookup.
			entity.Died -= OnEntityDied;
			IsCurrentBossAlive = false;

			var boss = _bossByEntity[entity];
			boss.Entity = null;
			_bossByEntity.Remove(entity);

			// The tracker's entities are copied to a list before any minion is killed.
			var entities = SingletonBehaviour<EntityTracker>.Instance.Entities.ToList();
			foreach (var e in entities)
			{
				// Any entity with a SummonedMinion dies here, not only those tied to this boss.
				if (e == null || e.GetComponent<SummonedMinion>() == null)
					continue;

				e.Die(null, true);
			}

			foreach (var ball in Ball.Balls)
			{
				ball.Implode();
			}

			// The HUD hides after a delay of 2, and only if it still exists.
			SingletonBehaviour<Level>.Instance.ExecuteAfter(2, () => 
            { 
                if (_bossHud != null) { _bossHud.Enabled = false; }
            });

			// IsOnLastBoss still reflects the boss that just died, so the final boss drops
			// nothing.
			if (!IsOnLastBoss)
			{
				for (int i = 0; i < boss.DropItems; i++)
				{
					DropItem(entity, _powerupList.PickRandom().Prefab);
				}

				for (int i = 0; i < boss.DropHearts; i++)
				{
					DropItem(entity, ArcadeDirector.ArcadeResources.RespawnGem.Prefab);
				}

				for (int i = 0; i < boss.NumberOfPlayers; i++)
				{
					// One mega_spell is dropped per player counted at spawn time.
					DropItem(entity, Game.GlobalResources.Items["mega_spell"].Prefab);
				}
			}
		}

		/// <summary>
		/// Spawns the item at the entity's x and y and flings it with an impulse whose strength is
		/// a random point in the unit circle times an integer from 20 to 59.
		/// </summary>
		static void DropItem(GameEntity entity, PowerupItem itemPrefab)
		{
			var powerup = Scene.InstantiateInScene<PowerupItem>(itemPrefab, new Vector2(entity.transform.position.x, entity.transform.position.y), Quaternion.identity);

			var rb = powerup.GetOrAddComponent<Rigidbody2D>();
			if (rb != null)
			{
				var direction = UnityEngine.Random.insideUnitCircle * UnityEngine.Random.Range(20, 60);
				rb.AddForce(direction, ForceMode2D.Impulse);
			}
		}

		private void EnsureBall()
		{
			// A ball is spawned only when none exist, handed to a random player who has a primary
			// entity.
			if (Ball.Balls.Count <= 0)
			{
				// spawn ball
				_match.PlayerSpawn.SpawnBall(_match.Players.Where(x => x.PrimaryEntity != null).ToArray().PickRandom().PrimaryEntity);
			}
		}
	}
}
