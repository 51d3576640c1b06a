/*
 * Runs goal rounds on top of MatchBase. Start sets up one score HUD module per team and subscribes
 * to every MerlinBallTarget in the scene. A goal sets a flag that EndRoundCondition reports and
 * credits a team that FindRoundWinner then returns. Each tick calls EnsureBall before the base
 * tick, dead players respawn at their team spawn after respawnDelay, and EndMatch unsubscribes
 * from the targets.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace WandWars
{
	/// <summary>
	/// Match type where players either need to drop the ball into the target, or knock
	/// ball carrying players into the target. First team to score X amount of goals wins
	/// the match.
	/// </summary>
	public class MerlinBall : MatchBase
	{
		private bool isFirstRound { get { return this.RoundNumber <= 1; } }
		private MerlinBallTarget[] targets;

		private Team scoringTeam;
		private float respawnDelay = 0.8f;

		private bool endRound;

		public MerlinBall(string levelName, List<Player> playerList, MatchConfig config = null) : base(levelName, playerList, config)
		{
		}

		public override void Start()
		{
			base.Start();

			// Configure HUD
			foreach (var team in Teams)
			{
				ConfigureScoreModule(team.Index, team, false);
			}

			// Configure Targets
			targets = Object.FindObjectsOfType<MerlinBallTarget>();
			for (var i = 0; i < targets.Length; i++)
			{
				var target = targets[i];
				target.ReceivedBall += OnBallInTarget;
				// A target's TeamIndex indexes Teams directly, so it has to be a valid team index.
				target.SetColor(Teams[target.TeamIndex].Color);
				target.TeamTag = Teams[target.TeamIndex].TeamTag;
			}

			CreateVersusScreen();
		}

		protected override void Tick()
		{
			EnsureBall();

			base.Tick();
		}

		public override void EndMatch()
		{
			base.EndMatch();

			foreach (var target in targets)
			{
				target.ReceivedBall -= OnBallInTarget;
			}
		}

		protected override bool EndRoundCondition()
		{
			return this.endRound;
		}

		protected override void OnRoundStart(int roundNumber)
		{
			this.scoringTeam = null;
			this.endRound = false;

			// Only the first round spawns a ball from the first ball spawner. Later balls come
			// through OnCharacterSpawned when spawnBall is true.
			if (RoundNumber <= 1)
			{
				Level.BallSpawners[0].Spawn();
			}
		}

		protected override IScoreProvider FindRoundWinner()
		{
			return this.scoringTeam;
		}

		protected override IEnumerator ShowRoundScore(IScoreProvider scoreProvider)
		{
			yield return roundScoreModule.Show();

			// A null winner means the round ended without a goal, so there is a one-second pause
			// instead of score animations.
			if (scoreProvider == null)
			{
				yield return new WaitForSeconds(1f);
			}
			else
			{
				foreach (var team in Teams)
				{
					yield return this.hudModules[team.Index].IncrementScore();
				}
			}

			yield return roundScoreModule.Hide();
		}

		protected override void OnCharacterSpawned(Player player, bool isInitial, bool spawnBall, GameEntity entity)
		{
			base.OnCharacterSpawned(player, isInitial, spawnBall, entity);

			if (spawnBall)
			{
				this.PlayerSpawn.SpawnBall(player.PrimaryEntity);
			}
		}

		protected virtual void SpawnAtTeamSpawn(Player player)
		{
			// Uses the team spawn point reserved for this player, or null if there is none.
			var spawnPoint = this.PlayerSpawn.GetTeamSpawnPoints(player.Team.Index).FirstOrDefault(x => x.PreferredPlayer == player);

			var entity = this.PlayerSpawn.SpawnCharacter(player, spawnPoint, true, true, false, false);
			OnCharacterSpawned(player, false, false, entity);
		}

		protected override void OnPlayerDeath(Player deadPlayer, GameObject killSource, Player killer)
		{
			ExecuteAfter(respawnDelay, () =>
			{
				SpawnAtTeamSpawn(deadPlayer);
			});
		}

		protected virtual void OnBallInTarget(int targetIndex, Player scoringPlayer)
		{
			// A second ball arriving in the same round is ignored until OnRoundStart clears the
			// flag.
			if (endRound) return;
			if (scoringPlayer != null) scoringPlayer.Goals += 1;

			// The point goes to the first team whose index differs from the target's, which in
			// two-team play is the opposing team.
			scoringTeam = Teams.FirstOrDefault(x => x.Index != targetIndex);
			if (scoringTeam != null)
			{
				scoringTeam.Score.Value += 1;
				endRound = true;
			}

			// The conceding team's player with the fewest goals gets the ball next round.
			this.playerWithBallNextRound = Teams[targetIndex].Players.OrderBy(x => x.Goals).FirstOrDefault();
		}
	}
}
