/*
 * Runs a campaign boss fight in which CampaignDirector.Player controls the boss and the other
 * players fight on a limited number of lives. Instances come from the New factories, which choose
 * a spellstorm level different from the last selected one when none is given. Start sets up the
 * level, HUDs, teams and spawns. Run then announces the fight, hands out item givers one second
 * apart and waits in RunWave until the boss has beaten every other player or the match has ended.
 * If the boss player dies, OnPlayerDeath starts HandleFailure, which offers Retry or Menu.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Staple;
using UnityEngine;
using UnityEngine.Events;

namespace WandWars
{
	public class ReverseSpellstorm : MatchBase
	{
		private KnightHUD _bossHud;

		private bool _bossWon;

		private PowerupItem _ultimateMegaSpellPrefab;

		private bool _gameStarted;

		protected ReverseSpellstorm(string levelName, List<Player> playerList, MatchConfig config = null) : base(levelName, playerList, config)
		{
		}

		/// <summary>
		/// A random stage is chosen, and stored as LastSelectedStage, only when levelName is null
		/// or empty.
		/// </summary>
		public static ReverseSpellstorm New(string levelName, List<Player> playerList, MatchConfig config)
		{
			if (string.IsNullOrEmpty(levelName))
			{
				Stages.LastSelectedStage = levelName = GetRandomSpellstormStage();
			}
			return new ReverseSpellstorm(levelName, playerList, config);
		}

		public static ReverseSpellstorm New(List<Player> playerList, MatchConfig config)
		{
			return new ReverseSpellstorm(Stages.LastSelectedStage = GetRandomSpellstormStage(), playerList, config);
		}

		private ArcadeResources arcadeResources
		{
			get { return ArcadeDirector.ArcadeResources; }
		}

		private SpellstormResources resources
		{
			get { return Game.SpellstormResources; }
		}

		public override void Start()
		{
			base.Start();

			// Input stays off until Run has handed out the item givers.
			PlayerInput.Enabled = false;

			SingletonBehaviour<Level>.Instance.IsInSpellstormMode = true;
			SingletonBehaviour<Level>.Instance.IsInTrialMode = true;

			for (var i = 0; i < Level.PowerupSpawners.Count; i++)
			{
				var powerupSpawner = Level.PowerupSpawners[i];
				powerupSpawner.ManualSpawning = true;
			}

			var trialHud = Scene.InstantiateInScene<TrialHUD>(resources.Hud);
			trialHud.ConfigureColors(Players);

			foreach (var player in players)
			{
				player.Reset();
				player.Lives = CampaignDirector.CampaignLevel.SpellstormStartingLives;
				player.IgnoreTeamOutline = true;
				// The "black mage" character goes on team index 1 with its HUD hidden; every other
				// character goes on team index 0.
				player.Team = player.Character.ShortName == "black mage" ? Game.GlobalResources.Teams[1] : Game.GlobalResources.Teams[0];
				player.DisableHud = player.Character.ShortName == "black mage";
			}

			var bossSettingsResource = Resources.Load<BossSettingsResource>("Campaign/" + CampaignDirector.CampaignLevel.BossSettingsResourceName);
			var bossSettings = bossSettingsResource.BossSettings;
			var spawnPoint = Cutscene.GetSpawnForNumPlayers(players.Count);

			for (int i = 0; i < Players.Count; i++)
			{
				var player = Players[i];
				// The campaign player spawns as a random boss prefab from the settings; the others
				// spawn as their own character.
				var prefab = player == CampaignDirector.Player ? bossSettings.Prefabs.PickRandom() : player.Character.Prefab;

				if (player != CampaignDirector.Player && CampaignDirector.CampaignLevel.NumberOfRetries <= 0)
				{
					// Do not spawn the character if they are a second player and have no more retries.
					continue;
				}

				// The loop index picks the spawn point, so the layout for this player count needs
				// a point for every index.
				spawnPoint.Spawn(prefab, player, spawnPoint.SpawnPoints[i]);
			}

			_bossHud = Scene.InstantiateInScene<KnightHUD>(ArcadeDirector.ArcadeResources.KnightHUD);
			// The boss was spawned in the loop above, so its PrimaryEntity exists here.
			_bossHud.SetEntity(CampaignDirector.Player.PrimaryEntity);
			_bossHud.Enabled = false;

			_ultimateMegaSpellPrefab = Resources.Load<UltimateItem>("Powerups/Items/ultimate_mega_spell");
		}

		public override void End()
		{
			base.End();

			players.ForEach(x => x.Died -= OnPlayerDeath);
		}

		public override IEnumerator Run()
		{
			PlayerInput.Enabled = false;
			inGameMenuRoutine = StartCoroutine(InGameMenu());
			yield return StartCoroutine(SpawnPlayers());
			yield return new WaitForSeconds(Level.PlayerSpawn.CharacterShowDelay);

			yield return StartCoroutine(BeforeRoundAnnounce());

			cameraFollowRoutine = StartCoroutine(CameraFollow());

			_bossHud.Enabled = true;

			CampaignDirector.Player.SetupPlayerNumberIndicator(CampaignDirector.Player.PrimaryEntity, 4, PlayerNumber.One);

			yield return new WaitForSeconds(1.5f);

			// Each player gets an item giver one second after the previous one.
			for (int i = 0; i < this.Players.Count; i++)
			{
				var player = this.Players[i];
				GivePlayerPowerupGiver(player);
				yield return new WaitForSeconds(1f);
			}

			_gameStarted = true;
			PlayerInput.Enabled = true;

			SpawnRandomBall();

			yield return StartCoroutine(RunWave());

			yield return new WaitForSeconds(2f);

			// The winner is set to the campaign player whether RunWave ended through _bossWon or
			// through matchEnded.
			Winner = CampaignDirector.Player;
			yield return CampaignDirector.OnMatchWon(this);

			if (Config.IsCampaign)
			{
				Winner = CampaignDirector.Player;
				CampaignDirector.SaveCampaignProgress(this);
				CampaignDirector.CreateNextCampaignState(this);
			}

			menuEnabled = false;
			EndMatch();

			StopCoroutine(cameraFollowRoutine);
			StopCoroutine(inGameMenuRoutine);

			Quit = true;
		}

		protected virtual IEnumerator RunWave()
		{
			Level.StartLevel();

			// Polls every frame until the boss wins or the match ends.
			while (!_bossWon && !matchEnded)
			{
				yield return null;
			}

			Singleton<SpellDirector>.Instance.QueueCinematicEvent(new CinematicEvent()
			{
				EventType = CinematicEventType.Death,
				Duration = finalRoundVictoryPauseDuration,
				ClockIDsToPause = new int[] { 0, 1 },
			});

			foreach (var ball in Ball.Balls)
			{
				ball.Implode();
			}
		}

		protected virtual IEnumerator SpawnPlayers()
		{
			var shuffledPoints = this.PlayerSpawn.SpawnPoints.Shuffle();
			for (int i = 0; i < players.Count; i++)
			{
				var player = players[i];
				// Players spawned in Start already have entities and are skipped, as are campaign
				// entities marked for manual spawning.
				if (player.HasEntities)
				{
					continue;
				}

				var campaignEntity = CampaignDirector.GetCampaignEntity(player.Character.ShortName);
				if (campaignEntity != null && campaignEntity.SpawnManually)
				{
					continue;
				}

				this.SpawnCharacter(player, false, false, shuffledPoints[i], false);
				yield return new WaitForSeconds(spawnInterval);
			}
		}

		protected override void OnPlayerDeath(Player deadPlayer, GameObject killSource, Player killer)
		{
			if (deadPlayer == CampaignDirector.Player)
			{
				this.MatchState = MatchState.Failure;
				StartCoroutine(HandleFailure());
				return;
			}

			// A player with lives left respawns one second later with one life fewer: 1 life at
			// death gives a respawn on 0, and the next death takes this out-of-lives branch.
			if (deadPlayer.Lives <= 0)
			{
				CameraController.AddToAberrationAndIntensity(30, 4);

				// The boss wins only when no other player has lives left or an entity still alive.
				bool everyoneIsDead = true;
				foreach (var player in players)
				{
					if (player == CampaignDirector.Player)
					{
						continue;
					}

					if (player.Lives > 0 || player.HasEntities)
					{
						everyoneIsDead = false;
					}
				}

				if (everyoneIsDead)
				{
					_bossWon = true;
					if (CampaignDirector.Player.PrimaryEntity != null)
					{
						// Gives the boss two seconds of immunity after the win.
						CampaignDirector.Player.PrimaryEntity.ActivateImmunity(2f);
					}
				}
			}
			else
			{
				ExecuteAfter(1, () =>
				{
					deadPlayer.Lives -= 1;
					SpawnCharacter(deadPlayer, false, false, null, true);
				});
			}
		}

		protected override void OnCharacterSpawned(Player player, bool isInitial, bool spawnBall, GameEntity entity)
		{
			base.OnCharacterSpawned(player, isInitial, spawnBall, entity);

			var playerController = entity as PlayerController;
			if (playerController != null)
			{
				playerController.DisableSpellCinematic = true;
			}

			// Players who respawn after the start get their item giver at once; before that, Run
			// hands them out.
			if (_gameStarted)
			{
				GivePlayerPowerupGiver(player);
			}

			CarryOnPerk.InstantiateLoadout(player, entity);
		}

		/// <summary>
		/// The item depends on ShortName. A character not named here keeps whatever prefab the
		/// component already held. "black mage" gets the mega spell loaded in Start.
		/// </summary>
		private void GivePlayerPowerupGiver(Player player)
		{
			var itemGiver = player.PrimaryEntity.GetOrAddComponent<ItemGiver>();
			if (player.Character.ShortName == "sorcerer")
			{
				itemGiver.ItemPrefab = Game.GlobalResources.Items["death_ray"].Prefab;
			}
			else if (player.Character.ShortName == "vampire")
			{
				itemGiver.ItemPrefab = Game.GlobalResources.Items["fireball"].Prefab;
			}
			else if (player.Character.ShortName == "wizard")
			{
				itemGiver.ItemPrefab = Game.GlobalResources.Items["firestorm"].Prefab;
			}
			if (player.Character.ShortName == "black mage")
			{
				itemGiver.ItemPrefab = _ultimateMegaSpellPrefab;
			}
		}

		private IEnumerator WinSequence()
		{
			yield return new WaitForSeconds(2);
			yield break;
		}

		/// <summary>
		/// Turns the menu off, waits 3 seconds, runs the round transition and then shows the loss
		/// dialog with its two options.
		/// </summary>
		private IEnumerator HandleFailure()
		{
			menuEnabled = false;
			yield return new WaitForSeconds(3f);
			yield return StartCoroutine(roundTransition.In());

			var loserScreen = Scene.InstantiateInScene(resources.LossDialog) as GameObject;
			var dialog = loserScreen.GetComponentInChildren<Dialog>();
			dialog.AddOption("Retry", Retry);
			dialog.AddOption("Menu", QuitToMainMenu);
			dialog.Toggle(true, false);
			yield break;
		}

		private void Retry()
		{
			SetRetryState(null);
			this.EndMatch();
			this.Quit = true;
		}

		/// <summary>
		/// Excludes the last selected stage, so two consecutive calls return different levels when
		/// more than one is available.
		/// </summary>
		private static string GetRandomSpellstormStage()
		{
			var possibleLevels = Game.SpellstormResources.Levels.Where(x => x != Stages.LastSelectedStage).ToList();
			return possibleLevels.PickRandom();
		}
	}
}
