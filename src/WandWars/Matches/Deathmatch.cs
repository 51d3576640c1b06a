/*
 * Last-player-standing match. Each round counts surviving players down as they die and ends once
 * one or none is left. The round point goes to a player who still has entities.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace WandWars
{
	public class Deathmatch : MatchBase
	{
		int alivePlayersRemaining;
		
		public Deathmatch(string levelName, List<Player> playerList, MatchConfig config = null) : base(levelName, playerList, config)
		{
		}
		
		public override void Start()
		{
			base.Start();
			
			foreach(Player player in players)
			{
				player.Score.Value = 0;
				player.Score.Max = Config.ScoreLimit;
				ConfigureScoreModule((int)player.PlayerNumber, player, false);
			}
			
			CreateVersusScreen();
		}
		
		protected override void Tick()
		{
			EnsureBall();
			
			base.Tick();
		}

		protected override bool EndRoundCondition()
		{
			return alivePlayersRemaining <= 1;
		}

		protected override void OnRoundStart(int roundNumber)
		{
			// Reset each round; with 4 players the round ends after the third death.
			alivePlayersRemaining = players.Count;
		}
		
		protected override IScoreProvider FindRoundWinner()
		{
			// The first player in list order with a live entity wins. When everyone died the
			// result is null and no point is given.
			Player player = players.FirstOrDefault(x => x.Entities.Count > 0);
			
			if(player != null)
			{
				player.Score.Value += 1;
			}
			
			return player;
		}
		
		protected override IScoreProvider FindFastForwardRoundWinner()
		{
			// When fast-forwarding, the living player with the lowest score takes the point.
			Player player = players.Where(x => x.HasEntities).OrderBy(x => x.Score.Value).FirstOrDefault();
			
			if(player != null)
			{
				player.Score.Value += 1;
			}
			
			return player;
		}

		protected override void OnCharacterSpawned(Player player, bool isInitial, bool spawnBall, GameEntity entity)
		{
			base.OnCharacterSpawned(player, isInitial, spawnBall, entity);
			
			if(spawnBall)
			{
				PlayerSpawn.SpawnBall(player.PrimaryEntity);
			}
		}

		protected override void OnPlayerDeath(Player deadPlayer, UnityEngine.GameObject killSource, Player killer)
		{
			// The count equals the player count only at the round's first death, so that player
			// gets the ball next round.
			if(alivePlayersRemaining == players.Count)
			{
				playerWithBallNextRound = deadPlayer;
			}
			
			alivePlayersRemaining--;
		}
	}
}
