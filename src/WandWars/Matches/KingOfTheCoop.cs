/*
 * A round-based egg match. Each player gets a colored hold zone and a home spawn point, and a
 * round ends when any hold zone's TimeInsideZone is at its max. The player who owns that zone
 * gains a point and, because CheckIfMatchWinner accepts any non-null round winner, also wins the
 * match. Start builds lookups from player number to zone and to spawn point, then enables only the
 * zones of players in the match; with two players it assigns them at random to one of two fixed
 * layouts. Spawn places characters, spawns the eggs and lets the referee speak. Eggs are destroyed
 * at round cleanup, and dead players respawn at home after respawnDelay.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace WandWars
{	
	public class KingOfTheCoop : MatchBase
	{
		/// <summary>
		/// Seconds between a death and the respawn at the home point, used by OnPlayerDeath.
		/// </summary>
		[SerializeField]
		private float respawnDelay = 0.8f;
		
		EggSpawner[] eggSpawners;
		
		EggHoldZone[] eggHoldZones;
		
		Dictionary<PlayerNumber, PlayerSpawnPoint> spawnPointByPlayerNum = new Dictionary<PlayerNumber, PlayerSpawnPoint>();
		
		Dictionary<PlayerNumber, EggHoldZone> eggHoldZoneByPlayerNum = new Dictionary<PlayerNumber, EggHoldZone>();
		
		/// <summary>
		/// Two layouts for two-player matches. Each key is a real player number, and its value is
		/// the player number whose zone and spawn point that player takes over. In the first layout
		/// One keeps its own and Two takes Four's; in the second, One takes Two's and Two takes
		/// Three's.
		/// </summary>
		List<Dictionary<PlayerNumber, PlayerNumber>> twoPlayerZoneMappings = new List<Dictionary<PlayerNumber, PlayerNumber>>()
		{
			new Dictionary<PlayerNumber, PlayerNumber>() { {PlayerNumber.One, PlayerNumber.One}, {PlayerNumber.Two, PlayerNumber.Four} },
			new Dictionary<PlayerNumber, PlayerNumber>() { {PlayerNumber.One, PlayerNumber.Two}, {PlayerNumber.Two, PlayerNumber.Three} }
		};
		
		IScoreProvider winner = null;
		
		/// <summary>
		/// Filled by SpawnEgg and destroyed by DoRoundCleanup, so SpawnEgg must have run before
		/// cleanup.
		/// </summary>
		Egg[] currentEggs;
		
		/// <summary>
		/// Set by EndRoundCondition to the zone whose timer hit max, cleared in OnRoundStart, and
		/// read by FindRoundWinner.
		/// </summary>
		EggHoldZone victoryZone;

		PlayerController referee;
		
		public KingOfTheCoop(string levelName, List<Player> playerList, MatchConfig config = null)
			: base(levelName, playerList, config)
		{
		}
		
		public override void Start()
		{
			base.Start();

			roundWinGracePeriod = 0;
			
			// The referee exists only outside campaign play, and Spawn checks for null before
			// using it.
			if (!Config.IsCampaign)
			{
				referee = Eggnarok.InstantiateReferee(new Vector3(0, 2, 0));
			}

			foreach (var player in players)
			{
				player.Score.Max = Config.ScoreLimit;
				ConfigureScoreModule((int)player.PlayerNumber, player, false);
			}
			
			eggSpawners = Object.FindObjectsOfType<EggSpawner>();

			eggHoldZones = Object.FindObjectsOfType<EggHoldZone>();
			// Zones owned by no player are dropped. All remaining zones start disabled, and only
			// those of players in the match are turned on below.
			eggHoldZones = eggHoldZones.Where(x => x.PlayerNumber != PlayerNumber.None).ToArray();
			for (int i = 0; i < eggHoldZones.Length; i++)
			{
				eggHoldZoneByPlayerNum[eggHoldZones[i].PlayerNumber] = eggHoldZones[i];
				eggHoldZones[i].Enabled = false;
			}

			for (int i = 0; i < PlayerSpawn.SpawnPoints.Length; i++)
			{
				// Spawn points are keyed by their original player number and then cleared, so only
				// the points reassigned below carry a player number. If two points share a number,
				// the later one wins.
				spawnPointByPlayerNum[PlayerSpawn.SpawnPoints[i].StartingPlayerNumber] = PlayerSpawn.SpawnPoints[i];
				PlayerSpawn.SpawnPoints[i].StartingPlayerNumber = PlayerNumber.None;
			}
			
			if (players.Count == 2)
			{						
				var zoneMap = twoPlayerZoneMappings.PickRandom();
				
				for (int i = 0; i < players.Count; i++)
				{									
					var player = players[i];
					
					// For example, with the second layout, player Two uses the zone and the spawn
					// point that were keyed to Three.
					var playerNumToMatch = zoneMap[player.PlayerNumber];

					// move egg hold zone to random spawn location	
					var eggHoldZone = eggHoldZoneByPlayerNum[playerNumToMatch];
					// The zone is relabeled to the player's real number so that FindRoundWinner
					// can match it to this player.
					eggHoldZone.PlayerNumber = player.PlayerNumber;
					eggHoldZone.SetColor(player.Color);
					eggHoldZone.Enabled = true;

					// move player spawn to new spawn location	
					var spawnPoint = spawnPointByPlayerNum[playerNumToMatch];
					spawnPoint.StartingPlayerNumber = player.PlayerNumber;
				}
			}
			else
			{
				for (int i = 0; i < players.Count; i++)
				{
					var player = players[i];
					// The dictionary indexers throw if the level has no zone or spawn point for a
					// player's number.
					var eggHoldZone = eggHoldZoneByPlayerNum[player.PlayerNumber];
					eggHoldZone.SetColor(player.Color);
					eggHoldZone.Enabled = true;	
				
					var spawnPoint = spawnPointByPlayerNum[player.PlayerNumber];
					spawnPoint.StartingPlayerNumber = player.PlayerNumber;
				}
			}

			// The versus screen is shown only for the first match of a series.
			if (Eggnarok.CurrentMatchNumber <= 0)
			{
				CreateVersusScreen();
			}
		}
		
		protected override void Tick()
		{
			base.Tick();
		}
		
		public override void EndMatch()
		{
			base.EndMatch();
		}
		
		protected override bool EndRoundCondition()
		{
			for (int i = 0; i < eggHoldZones.Length; i++)
			{
				var eggHoldZone = eggHoldZones[i];

				// The first zone at max in array order decides the round, even if several zones
				// reach max on the same tick.
				if (eggHoldZone.TimeInsideZone.IsAtMax)
				{
					victoryZone = eggHoldZone;
					return true;
				}
			}

			return false;
		}
		
		protected override void DoRoundCleanup()
		{
			base.DoRoundCleanup();
			
			for (int i = 0; i < currentEggs.Length; i++)
			{
				Object.Destroy(currentEggs[i].gameObject);
			}
		}
	
		protected override void OnRoundStart(int roundNumber)
		{
			victoryZone = null;
		}
	
		protected override IScoreProvider FindRoundWinner()
		{
			if (victoryZone != null)
			{
				for (int i = 0; i < players.Count; i++)
				{
					if (players[i].PlayerNumber == victoryZone.PlayerNumber)
					{
						// Each call adds a point and disables every zone, so no second zone can
						// end the round afterward.
						players[i].Score.Value++;
						
						// disable all egg hold zones
						for (int j = 0; j < eggHoldZones.Length; j++)
						{
							eggHoldZones[j].Enabled = false;
						}

						return players[i];
					}
				}

				// Null when the victory zone's number belongs to no player in the match.
				return null;
			}
			else
			{
				return null;
			}
		}

		protected override bool CheckIfMatchWinner(IScoreProvider roundWinner)
		{
			// A single round decides the match; the score limit is not checked here.
			if (roundWinner != null)
			{
				Winner = roundWinner;
				return true;
			}
			
			return false;
		}			

		protected override void OnCharacterSpawned(Player player, bool isInitial, bool spawnBall, GameEntity entity)
		{
			base.OnCharacterSpawned(player, isInitial, spawnBall, entity);
			
			if (spawnBall)
			{					
				PlayerSpawn.SpawnBall(player.PrimaryEntity);
			}			
		}
		
		protected override IEnumerator Spawn(Player playerWithBall = null)
		{
			if (playerWithBall == null)
			{
				playerWithBall = players.PickRandom();
			}
			
			for (int i = 0; i < players.Count; i++)
			{
				var player = players[i];

				// Only the AllGetBall rule sets the flag, so any other rule type leaves it false.
				bool spawnBall = false;				
				if (PlayerSpawn.BallSpawnRuleType == BallSpawnRuleType.AllGetBall)
				{
					spawnBall = true;
				}
				else if (PlayerSpawn.BallSpawnRuleType == BallSpawnRuleType.NoBall)
				{
					spawnBall = false;
				}
								
				// Characters spawn one at a time at their home points without immunity. The
				// isInitial flag is true only in the first round.
				SpawnCharacter(player, spawnBall,
				               isInitial: RoundNumber <= 1,
				               spawnPoint: PlayerSpawn.GetPlayerHomePoint((int)player.PlayerNumber), activateImmunity: false);
				
				// Successive spawns are spaced by firstSpawnInterval in round 1 and by
				// spawnInterval in later rounds.
				yield return new WaitForSeconds(RoundNumber > 1 ? spawnInterval : firstSpawnInterval);
			}
			
			yield return StartCoroutine(SpawnBall(playerWithBall));
			
			yield return StartCoroutine(SpawnEgg());

			if (referee != null)
			{
				yield return referee.SpeechBubble.Speech.Say(Game.GlobalResources.RefereeTextKingOfTheCoop.PickRandom());
				referee.TeleportOut();
			}

			yield return new WaitForSeconds(1);
		}

		protected IEnumerator SpawnEgg()
		{
			yield return new WaitForSeconds(0.3f);
			
			// The array is reallocated every round with one egg per spawner, replacing the eggs
			// that cleanup destroyed.
			currentEggs = new Egg[eggSpawners.Length];
			for (int i = 0; i < eggSpawners.Length; i++)
			{
				var eggSpawner = eggSpawners[i];
				var egg = eggSpawner.SpawnEgg();
				currentEggs[i] = egg;
			}
			
			yield return new WaitForSeconds(0.5f);
		}
		
		protected virtual void SpawnAtHomeSpawn(Player player)
		{
			PlayerSpawnPoint spawnPoint = null;
			
			spawnPoint = PlayerSpawn.GetPlayerHomePoint((int)player.PlayerNumber);

			// The player respawns at the home point with no immunity and no ball.
			var entity = this.PlayerSpawn.SpawnCharacter(player, spawnPoint, false, true, false, false);
			OnCharacterSpawned(player, false, false, entity);
		}
		
		protected override void OnPlayerDeath(Player deadPlayer, GameObject killSource, Player killer)
		{
			// Respawn is scheduled on every death, regardless of round state.
			ExecuteAfter(respawnDelay, () =>
			{
				SpawnAtHomeSpawn(deadPlayer);
			});
		}
	}
}
