/*
 * Runs round-based team elimination. Each team's alive count is reset at round start and lowered
 * on every death, and the round ends once any team reaches zero. The first team that still has
 * survivors scores the point. The first player to die on the wiped team holds the ball next round,
 * and a ball is ensured on every tick.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;

namespace WandWars
{
	public class TeamDeathmatch : MatchBase
	{
		public TeamDeathmatch( string levelName, System.Collections.Generic.List<Player> playerList, MatchConfig config = null )
			: base( levelName, playerList, config )
		{ }

		public override void Start()
		{
			base.Start();

			// Each team's score starts at zero and is capped at the configured limit, and its HUD
			// module is bound by team index.
			foreach( var team in Teams )
			{
				team.Score.Value = 0;
				team.Score.Max = Config.ScoreLimit;
				ConfigureScoreModule( team.Index, team );
			}

			CreateVersusScreen();
		}

		protected override void Tick()
		{
			// A ball is ensured before the base tick runs.
			EnsureBall();

			base.Tick();
		}

		#region Abstract Methods

		// ROUNDS
		bool endRound = false;

		protected override bool EndRoundCondition()
		{
			return endRound;
		}

		protected override void OnRoundStart( int roundNumber )
		{
			endRound = false;
			foreach( var team in Teams )
				team.AlivePlayers = team.Players.Count;
		}

		/// <summary>
		/// The first team with survivors scores. With no survivors the result is null and no point
		/// is awarded.
		/// </summary>
		protected override IScoreProvider FindRoundWinner()
		{
			var team = Teams.FirstOrDefault( x => x.AlivePlayers > 0 );
			if( team != null )
				team.Score.Value++;
			return team;
		}

		/// <summary>
		/// Only all-bot teams that still have survivors qualify, and the lowest-scoring of them
		/// takes the point.
		/// </summary>
		protected override IScoreProvider FindFastForwardRoundWinner()
		{
			var team = Teams.Where( t => t.AlivePlayers > 0 && t.Players.All( p => p.IsBot ) )
							.OrderBy( x => x.Score.Value )
							.FirstOrDefault();
			if( team != null )
				team.Score.Value++;
			return team;
		}

		protected override IEnumerator ShowRoundScore( IScoreProvider scoreProvider )
		{
			yield return roundScoreModule.Show();

			// A round with no winner gets a one-second pause instead of score increments.
			if( scoreProvider == null )
				yield return new WaitForSeconds( 1.0f );
			else
				foreach( var team in Teams )
					yield return hudModules[team.Index].IncrementScore();

			yield return roundScoreModule.Hide();
		}

		// PLAYERS
		protected override void OnCharacterSpawned( Player player, bool isInitial, bool spawnBall, GameEntity entity )
		{
			base.OnCharacterSpawned( player, isInitial, spawnBall, entity );
			if( spawnBall )
				PlayerSpawn.SpawnBall( player.PrimaryEntity );
		}

		/// <summary>
		/// Example with a team of two: when A dies, alive equals the team size, so A is recorded as
		/// first dead and the count drops to 1. When B dies the count reaches 0, the round ends and
		/// A holds the ball next round.
		/// </summary>
		protected override void OnPlayerDeath( Player deadPlayer, GameObject killSource, Player killer )
		{
			if( deadPlayer.Team.AlivePlayers == deadPlayer.Team.Players.Count )
				deadPlayer.Team.FirstDeadPlayer = deadPlayer;

			deadPlayer.Team.AlivePlayers--;

			var deadTeam = Teams.FirstOrDefault( x => x.AlivePlayers <= 0 );
			if( deadTeam != null )
			{
				playerWithBallNextRound = deadTeam.FirstDeadPlayer;
				endRound = true;
			}
		}

		#endregion
	}
}
