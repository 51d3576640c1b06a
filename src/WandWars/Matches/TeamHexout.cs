/*
 * Runs a single-round team kill race with respawns. A kill earns a point for the killer's team,
 * and a death with no killer costs the dead player's team a point. The first team to reach
 * ScoreLimit becomes winningTeam, which ends the round and stops further scoring and respawns.
 * Balls are never spawned and the round-end score sequence is skipped.
 */
using System;
using System.Collections;
using UnityEngine;
using Staple;

namespace WandWars
{
	public class TeamHexout : MatchBase
	{
		public TeamHexout( string levelName, System.Collections.Generic.List<Player> playerList, MatchConfig config = null )
			: base( levelName, playerList, config )
		{ }

		public override void Start()
		{
			base.Start();
			// The stronger vignette is applied, the final victory pause is short, and there is no
			// grace period once a round is won.
			CameraController.Camera.GetComponent<CustomVignette>().SetMaxAbberationAndIntensity( 30.0f, -4.0f );
			finalRoundVictoryPauseDuration = 1.25f;
			roundWinGracePeriod = 0;

			// create hud
			hexoutHud = Scene.InstantiateInScene( Game.GlobalResources.HexoutHudPrefab );
			foreach( var team in Teams )
				hexoutHud.Modules[team.Index].SetScoreProvider( team );

			CreateVersusScreen();
		}

		/// <summary>
		/// Set only in OnPlayerDeath; EndRoundCondition and FindRoundWinner both read it.
		/// </summary>
		IScoreProvider winningTeam;
		HexoutHud hexoutHud;

		/// <summary>
		/// Each round increments RoundNumber, spawns players, announces the fight and turns input
		/// back on. Any running camera-follow routine is stopped first so that only one runs.
		/// </summary>
		protected override IEnumerator RunBeforeRound()
		{
			RoundNumber++;
			PlayerInput.Enabled = false;
			menuEnabled = true;

			yield return StartCoroutine( Spawn( playerWithBallNextRound ) );

			yield return StartCoroutine( BeforeRoundAnnounce() );
			yield return announcer.AnnounceFight();

			if( cameraFollowRoutine != null )
				StopCoroutine( cameraFollowRoutine );

			cameraFollowRoutine = StartCoroutine( CameraFollow() );
			PlayerInput.Enabled = true;
		}

		protected override bool ShouldSkipRoundEndScoreSequence()
		{
			return true;
		}

		#region Abstract Methods

		// BALL
		protected override IEnumerator SpawnBall( Player playerWithBall )
		{
			// Balls are never spawned in this mode.
			yield break;
		}

		// ROUNDS
		protected override bool EndRoundCondition()
		{
			return winningTeam != null;
		}

		protected override void OnRoundStart( int roundNumber )
		{ }

		protected override IScoreProvider FindRoundWinner()
		{
			return winningTeam;
		}

		protected override IScoreProvider FindFastForwardRoundWinner()
		{
			return null;
		}

		// PLAYERS
		public override void SpawnCharacter( Player player, bool spawnBall = false, bool isInitial = false, PlayerSpawnPoint spawnPoint = null, bool activateImmunity = true )
		{
			// The base spawn is bypassed: the character comes straight from PlayerSpawn and is
			// then passed through OnCharacterSpawned.
			var entity = PlayerSpawn.SpawnCharacter( player, spawnPoint, activateImmunity, true, isInitial, true );
			OnCharacterSpawned( player, isInitial, spawnBall, entity );
		}

		protected override void OnCharacterSpawned( Player player, bool isInitial, bool spawnBall, GameEntity entity )
		{
			// spawnBall is forced to false, and arcane shots use the Out damage mode.
			base.OnCharacterSpawned( player, isInitial, false, entity );

			var playerController = player.PrimaryEntity as PlayerController;
			if( playerController != null )
				playerController.ArcaneShotDamageMode = ArcaneShot.DamageMode.Out;
		}

		protected override void OnPlayerDeath( Player deadPlayer, GameObject killSource, Player killer )
		{
			// if they still haven't won yet
			// player respawns a second after they died
			if( winningTeam == null )
			{
				ExecuteAfter( 1.0f, () =>
				{
					// The check repeats when the action runs, because a team may have won during
					// that one-second delay.
					if( winningTeam == null )
						SpawnCharacter( deadPlayer );
				} );

				// no killer, so they lose one point
				if( killer == null )
				{
					// A death with no killer lowers the dead player's team score, and that team's
					// HUD module is updated.
					deadPlayer.Team.Score.Value--;
					hexoutHud.Modules[deadPlayer.Team.Index].IncrementScore();
				}
				// killer's team gets a point for the kill
				else
				{
					killer.Team.Score.Value++;
					// With ScoreLimit 10, a team at 9 that gets a kill reaches 10 and becomes
					// winningTeam. Later deaths then skip this block entirely.
					if( killer.Team.Score.Value >= Config.ScoreLimit )
					{
						winningTeam = killer.Team;
						CameraController.AddToAberrationAndIntensity( 30.0f, 4.0f );
					}

					hexoutHud.Modules[killer.Team.Index].IncrementScore();
				}
			}
		}

		#endregion
	}
}
