/*
 * Timed mini-match in which every player is transformed by a spell of unlimited duration. Each
 * round runs the level timer from 45 seconds, and the player with the highest ChickensEaten count
 * wins that round and with it the match. Player Score counts rounds won, while the HUD shows
 * ChickensEaten through a small score-provider wrapper. Dead players respawn after a short delay
 * and are transformed again once shown. Outside the campaign, a referee speaks before the first
 * transformation.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Staple;

namespace WandWars
{
	public class HenHunt : MatchBase
	{
		HexoutHud hud;
		LevelTimer levelTimer;
		float respawnDelay = 0.8f;
		PlayerController referee;
		
		/// <summary>
		/// Lets the HUD show ChickensEaten instead of round points by passing it in as Score.
		/// </summary>
		public class FeatherHUDScoreProvider : IScoreProvider
		{
			public string Name { get; set; }
			public FractionInt Score { get; set; }
			public Color Color { get; set; }
			public Sprite HUDPortrait { get; set; }
			public Sprite BigPortrait { get; set; }
			public IEnumerable<Player> PlayerList { get; set; }
			public void Reset(){}
		}
		
		public HenHunt(string levelName, List<Player> playerList, MatchConfig config = null) : base(levelName, playerList, config)
		{
		}
		
		public override void Start()
		{
			base.Start();
			
			if(!Config.IsCampaign)
			{
				referee = Eggnarok.InstantiateReferee(Vector3.zero);
			}
			
			foreach(Player player in players)
			{
				player.Score.Max = Config.ScoreLimit;
				ConfigureScoreModule((int)player.PlayerNumber, player, false);
			}
			
			hud = Scene.InstantiateInScene<HexoutHud>(Game.GlobalResources.HenHuntHudPrefab);
			
			foreach(Player player in players)
			{
				FeatherHUDScoreProvider playerScore = new FeatherHUDScoreProvider()
				{
					Name = player.Name,
					Score = player.ChickensEaten,
					Color = player.Color,
					HUDPortrait = player.HUDPortrait,
					BigPortrait = player.BigPortrait,
					PlayerList = player.PlayerList
				};
				
				playerScore.Score.Value = 0;
				// This is only the HUD bar's maximum; the round ends on the timer, not on reaching
				// this value.
				playerScore.Score.Max = 45; // 30 to 55 seconds, 45 is the average number of chickens you can eat
				
				hud.Modules[(int)player.PlayerNumber].SetScoreProvider(playerScore);
			}
			
			levelTimer = Object.FindObjectOfType<LevelTimer>();
			
			// The versus screen appears only when the Eggnarok counter is zero or below, as on the
			// first match of a series.
			if(Eggnarok.CurrentMatchNumber <= 0)
			{
				CreateVersusScreen();
			}
		}
		
		public override void EndMatch()
		{
			base.EndMatch();
		}
		
		protected override bool EndRoundCondition()
		{
			// The timer is set to 45 at each round start, and the round ends once it falls below
			// zero.
			return levelTimer.RemainingTime < 0;
		}
		
		protected override void DoRoundCleanup()
		{
			base.DoRoundCleanup();
		}

		protected override void OnRoundStart(int roundNumber)
		{
			levelTimer.RemainingTime = 45f;
		}
		
		protected override IScoreProvider FindRoundWinner()
		{
			int chickensEaten = 0;
			Player winner = null;
			
			for(int i = 0; i < players.Count; i++)
			{
				Player player = players[i];
				
				// The comparison is strict, so ties go to the earlier player. If nobody ate
				// anything there is no winner and no point.
				if(player.ChickensEaten > chickensEaten)
				{
					chickensEaten = player.ChickensEaten;
					winner = player;
				}
			}
			
			if(winner != null)
			{
				winner.Score.Value += 1;
			}
			
			return winner;
		}
		
		protected override bool CheckIfMatchWinner(IScoreProvider roundWinner)
		{
			// Any round winner ends the match, so a round with a winner is the last round. A null
			// winner lets play continue.
			if(roundWinner != null)
			{
				Winner = roundWinner;
				
				return true;
			}
			
			return false;
		}

		protected override void OnCharacterSpawned(Player player, bool isInitial, bool spawnBall, GameEntity entity)
		{
			base.OnCharacterSpawned(player, isInitial, spawnBall, entity);
			
			if(spawnBall)
			{
				PlayerSpawn.SpawnBall(player.PrimaryEntity);
			}
			
			// Respawns are transformed after the character show delay; initial spawns are
			// transformed at the end of Spawn instead.
			if(!isInitial)
			{
				ExecuteAfter(this.PlayerSpawn.CharacterShowDelay, () => TransformIntoMonster(entity, false));
			}
		}

		protected override IEnumerator Spawn(Player playerWithBall = null)
		{
			if(playerWithBall == null)
				playerWithBall = RandomUtility.PickRandom(players);
			
			for(int i = 0; i < players.Count; i++)
			{
				Player player = players[i];
				
				bool spawnBall = false;
				
				// Any other rule type leaves spawnBall false.
				if(PlayerSpawn.BallSpawnRuleType == BallSpawnRuleType.AllGetBall)
				{
					spawnBall = true;
				}
				else if(PlayerSpawn.BallSpawnRuleType == BallSpawnRuleType.NoBall)
				{
					spawnBall = false;
				}
				
				SpawnCharacter(player, spawnBall, true, PlayerSpawn.GetPlayerHomePoint((int)player.PlayerNumber), false);
				
				yield return new WaitForSeconds(RoundNumber > 1 ? spawnInterval : firstSpawnInterval);
			}
			
			yield return StartCoroutine(SpawnBall(playerWithBall));
			
			if(referee != null)
			{
				yield return referee.SpeechBubble.Speech.Say(RandomUtility.PickRandom(Game.GlobalResources.RefereeTextHenHunt));
				
				referee.TeleportOut(false);
			}
			
			// Players are transformed one by one, 0.7 seconds apart, after the ball and any
			// referee speech.
			for(int i = 0; i < players.Count; i++)
			{
				TransformIntoMonster(players[i].PrimaryEntity, false);
				
				yield return new WaitForSeconds(0.7f);
			}
		}
		
		private void TransformIntoMonster(GameEntity entity, bool disableSpellSound)
		{
			TransformationSpell spell = entity.InstantiateSpell(Game.GlobalResources.HenHuntBeastSpellPrefab) as TransformationSpell;
			
			// Infinite duration means the transformation never expires on its own.
			spell.Duration = float.PositiveInfinity;
			
			if(disableSpellSound)
				spell.SpellSound = null;
			
			spell.Cast();
		}

		protected override void OnPlayerDeath(Player deadPlayer, GameObject killSource, Player killer)
		{
			// The dead player respawns without a ball after 0.8 seconds. Because isInitial is
			// false, OnCharacterSpawned schedules the transform.
			ExecuteAfter(respawnDelay, () => SpawnCharacter(deadPlayer, false, false, null, true));
		}
	}
}
