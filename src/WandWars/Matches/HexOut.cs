/*
 * A score-race match in which a kill gives the killer one point and a death with no killer takes
 * one point from the dead player. The first killer to reach the score limit is stored in
 * gameWinner, and both EndRoundCondition and FindRoundWinner read that field, so the round runs
 * until someone reaches the limit. Start resets scores and binds one HUD module per player.
 * OnPlayerDeath updates scores and the HUD as each kill happens, and schedules respawns while
 * there is no winner. No ball is ever spawned: SpawnBall yields nothing and OnCharacterSpawned
 * forces spawnBall to false.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace WandWars
{	
	public class HexOut : MatchBase
	{
		/// <summary>
		/// Null while play continues. It is set once in OnPlayerDeath when a killer reaches the
		/// limit, and nothing in this class clears it.
		/// </summary>
		IScoreProvider gameWinner = null;

		HexoutHud hexoutHud;

		public HexOut(string levelName, List<Player> playerList, MatchConfig config = null)
			: base(levelName, playerList, config)
		{
		}
	
		public override void Start()
		{
			base.Start();

			var vignette = CameraController.Camera.GetComponent<CustomVignette>();
			vignette.SetMaxAbberationAndIntensity(30, -4);

			finalRoundVictoryPauseDuration = 1.25f;
			roundWinGracePeriod = 0;

			hexoutHud = Staple.Scene.InstantiateInScene<HexoutHud>(Game.GlobalResources.HexoutHudPrefab);

			foreach (var player in players)
			{
				player.Score.Value = 0;
				player.Score.Max = Config.ScoreLimit;

				// The HUD module is chosen by casting the player number to int, so Modules needs
				// an entry at every player number that is in use.
				hexoutHud.Modules[(int)player.PlayerNumber].SetScoreProvider(player);
			}

			CreateVersusScreen();

		}

		protected override IEnumerator RunBeforeRound()
		{
			RoundNumber++;
			PlayerInput.Enabled = false;
			menuEnabled = true;
			
			yield return StartCoroutine(Spawn(playerWithBallNextRound));

			yield return StartCoroutine(BeforeRoundAnnounce());

			yield return announcer.AnnounceFight();

			if (cameraFollowRoutine != null)
			{
				StopCoroutine(cameraFollowRoutine);
			}
			
			cameraFollowRoutine = StartCoroutine(CameraFollow());

			PlayerInput.Enabled = true;
		}

		/// <summary>
		/// The base class's round-end score sequence is skipped because the HUD modules are updated
		/// on every kill in OnPlayerDeath.
		/// </summary>
		protected override bool ShouldSkipRoundEndScoreSequence()
		{
			return true;
		}

		protected override IEnumerator SpawnBall(Player playerWithBall)
		{
			yield break;
		}

		protected override bool EndRoundCondition()
		{
			return gameWinner != null;
		}
	
		protected override void OnRoundStart(int roundNumber)
		{

		}

		protected override IScoreProvider FindRoundWinner()
		{
			return gameWinner;
		}

		protected override IScoreProvider FindFastForwardRoundWinner()
		{
			return null;
		}

		public override void SpawnCharacter(Player player, bool spawnBall, bool isInitial = false, PlayerSpawnPoint spawnPoint = null, bool activateImmunity = true)
		{
			var entity = PlayerSpawn.SpawnCharacter(player, spawnPoint, activateImmunity, true, isInitial);
			OnCharacterSpawned(player, isInitial, spawnBall, entity);
		}

		protected override void OnCharacterSpawned(Player player, bool isInitial, bool spawnBall, GameEntity entity)
		{
			// The ball flag is dropped here, so a ball is never spawned whatever the caller
			// passed.
			base.OnCharacterSpawned(player, isInitial, false, entity);

			var playerController = player.PrimaryEntity as PlayerController;
			if (playerController != null)
			{
				playerController.ArcaneShotDamageMode = ArcaneShot.DamageMode.Out;
			}
		}

		protected override void OnPlayerDeath(Player deadPlayer, GameObject killSource, Player killer)
		{
			if (gameWinner == null)
			{
				// The respawn runs after one second, and the winner check is repeated inside the
				// callback because another kill may decide the game during that delay.
				ExecuteAfter(1, () => { if (gameWinner == null) SpawnCharacter(deadPlayer, false); });
				
				if (killer == null)
				{
					// There is no lower clamp here, so repeated deaths with no killer can drive
					// the score below zero.
					deadPlayer.Score.Value--;
					hexoutHud.Modules[(int)deadPlayer.PlayerNumber].IncrementScore();
				}
				else
				{
					killer.Score.Value++;
					// For example, with a ScoreLimit of 5, a killer at 4 goes to 5 and becomes the
					// winner, which makes EndRoundCondition true.
					if (killer.Score.Value >= Config.ScoreLimit)
					{
						gameWinner = killer;
						CameraController.AddToAberrationAndIntensity(30, 4);
					}
					hexoutHud.Modules[(int)killer.PlayerNumber].IncrementScore();
				}
			}
		}
	}
}
