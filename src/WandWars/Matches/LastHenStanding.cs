/*
 * An elimination match. One surviving player at a time is turned into a beast by a ten-second
 * TransformationSpell, and every other player in the pool is hexed into an avatar. When the spell
 * ends, the next player in the shuffled pool becomes the beast. Each death removes the player from
 * the pool and lowers alivePlayersRemaining, and the round ends when at most one player is left.
 * The first player still holding an entity scores a point and, since CheckIfMatchWinner accepts
 * any non-null winner, wins the match.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Staple;

namespace WandWars
{	
	public class LastHenStanding : MatchBase
	{
		/// <summary>
		/// Players still in the beast rotation. It is reshuffled in Spawn, and each death removes
		/// one player.
		/// </summary>
		List<Player> playerPool = new List<Player>();
		
		Player lastTransformedPlayer;

		int currentTransformedPlayerIndex;

		int alivePlayersRemaining;

		PlayerController referee;
		
		TransformationSpell lastTransformationSpell;
		
		public LastHenStanding(string levelName, List<Player> playerList, MatchConfig config = null)
			: base(levelName, playerList, config)
		{
		}
		
		public override void Start()
		{
			base.Start();

			if (!Config.IsCampaign)
			{
				referee = Eggnarok.InstantiateReferee(Vector3.zero);
			}

			foreach (var player in players)
			{
				player.Score.Max = Config.ScoreLimit;
				ConfigureScoreModule((int)player.PlayerNumber, player, false);
			}
			
			if (Eggnarok.CurrentMatchNumber <= 0)
			{
				CreateVersusScreen();
			}
		}
		
		public override void EndMatch()
		{
			base.EndMatch();
			
			// HACK, because onPlayerDeath is called while applying damage to
			// the player on a turret, thus killing the turret before it is done.
			var turrets = Object.FindObjectsOfType<Turret>();
			for (int i = 0; i < turrets.Length; i++)
			{
				turrets[i].StopAfterNextFire = true;
			}
		}
		
		protected override bool EndRoundCondition()
		{			
			return alivePlayersRemaining <= 1;
		}
		
		protected override void OnRoundStart(int roundNumber)
		{
			if (roundNumber > 1)
			{
				playerPool = players.Shuffle();
			}

			// Reset to the full count; OnPlayerDeath compares against this count to detect the
			// round's first death.
			alivePlayersRemaining = players.Count;
		}
		
		protected override IScoreProvider FindRoundWinner()
		{
			// Returns null if no player has an entity left, in which case no point is awarded and
			// no match winner is set.
			var playerAlive = players.FirstOrDefault(x => x.Entities.Count > 0);

			if (playerAlive != null)
			{
				playerAlive.Score.Value++;

				// HACK
				if (lastTransformationSpell != null)
				{
					lastTransformationSpell.Duration = 0f;
				}
			}
			
			return playerAlive;
		}
		
		protected override bool CheckIfMatchWinner(IScoreProvider roundWinner)
		{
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

				bool spawnBall = false;				
				if (PlayerSpawn.BallSpawnRuleType == BallSpawnRuleType.AllGetBall)
				{
					spawnBall = true;
				}
				else if (PlayerSpawn.BallSpawnRuleType == BallSpawnRuleType.NoBall)
				{
					spawnBall = false;
				}
								
				// Unlike KingOfTheCoop, every spawn is flagged as initial, in every round.
				SpawnCharacter(player, spawnBall,
				               isInitial: true,
				               spawnPoint: PlayerSpawn.GetPlayerHomePoint((int)player.PlayerNumber), activateImmunity: false);
				
				yield return new WaitForSeconds(RoundNumber > 1 ? spawnInterval : firstSpawnInterval);
			}

			yield return StartCoroutine(SpawnBall(playerWithBall));

			if (referee != null)
			{
				yield return referee.SpeechBubble.Speech.Say(Game.GlobalResources.RefereeTextLastHenStanding.PickRandom());
				referee.TeleportOut();
			}

			yield return new WaitForSeconds(1);
			
			// The transformations start only after all spawns, the referee's speech and a
			// one-second pause.
			playerPool = players.Shuffle();
			TransformRandomPlayer();
		}
		
		void TransformRandomPlayer()
		{
			// At least two pool members are needed; with fewer, no beast is chosen and the
			// SpellEnded chain stops.
			if (playerPool.Count > 1)
			{
				int transformAtIndex = 0;
	
				if (lastTransformedPlayer != null)
				{
					transformAtIndex = playerPool.IndexOf(lastTransformedPlayer);
					// If the pool has 4 players and the last beast sat at index 3, Repeat(4, 4)
					// gives 0, so the choice wraps to the start. If the last beast was removed
					// from the pool, IndexOf returns -1 and Repeat(0, count) gives 0.
					transformAtIndex = (int)Mathf.Repeat(transformAtIndex + 1, playerPool.Count);
				}

				lastTransformedPlayer = playerPool[transformAtIndex];
				TransformIntoMonster(lastTransformedPlayer.PrimaryEntity, false);
	
				for (int i = 0; i < playerPool.Count; i++)
				{
					if (lastTransformedPlayer != playerPool[i])
					{
						GameEntity playerEntity = playerPool[i].PrimaryEntity;
						if (playerEntity != null)
						{				
							// Every other pool member still holding an entity gets a hex with a
							// 1e9 duration under the "hex" routine name.
							playerEntity.StartRoutine("hex", HexSpell.TransformIntoAvatar(playerEntity, playerEntity.HexPrefab, 1e9f));
						}
					}
				}
			}
		}
		
		void TransformIntoMonster(GameEntity entity, bool disableSpellSound)
		{
			var spellInstance = entity.InstantiateSpell(Game.GlobalResources.HenHuntBeastSpellPrefab) as TransformationSpell;
			spellInstance.Duration = 10f;
			if (disableSpellSound)
			{
				spellInstance.SpellSound = null;
			}
			spellInstance.Cast();
			// Subscribing to SpellEnded makes each beast spell trigger the next pick, which keeps
			// the rotation going.
			spellInstance.SpellEnded += TransformRandomPlayer;
			lastTransformationSpell = spellInstance;
		}
		
		protected override void OnPlayerDeath(Player deadPlayer, GameObject killSource, Player killer)
		{
			playerPool.Remove(deadPlayer);

			// If the beast dies, the next player is transformed at once instead of waiting for the
			// spell to end.
			if (lastTransformedPlayer == deadPlayer)
			{
				TransformRandomPlayer();
			}

			// While the count is still full, this is the round's first death, and that player is
			// marked as the ball holder for the next round.
			if (alivePlayersRemaining == players.Count)
			{
				playerWithBallNextRound = deadPlayer;
			}
			
			alivePlayersRemaining--;
		}
	}
}
