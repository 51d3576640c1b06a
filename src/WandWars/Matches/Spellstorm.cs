/*
 * Runs a cooperative boss-rush match in which all players share one team against a chain of
 * bosses, fighting one boss per match instance. Start either calls BossFightConfiguration, keeps a
 * boss fight handed over from the previous match, or builds a default fight, then spawns the next
 * boss. Run spawns players, plays the intros and waits in RunWave until the current boss dies or
 * the match ends. After the last boss outside a campaign it plays a victory sequence. Otherwise it
 * opens a portal, waits for it to close, and creates the next state, passing the same BossFight on
 * so progress carries over. OnPlayerDeath spends lives and starts the failure flow once nobody has
 * lives or a live character left.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Staple;
using Staple.UI;
using InControl;

namespace WandWars
{
	public class Spellstorm : MatchBase
	{
		protected Spellstorm( string levelName, List<Player> playerList, MatchConfig config = null )
			: base( levelName, playerList, config )
		{ }

		/// <summary>
		/// When no level name is given, a random stage other than the last selected one is picked
		/// and stored in Stages.LastSelectedStage, so the next random pick avoids it.
		/// </summary>
		public static Spellstorm New( string levelName, List<Player> playerList, MatchConfig config )
		{
			if( String.IsNullOrEmpty( levelName ) )
				Stages.LastSelectedStage = levelName = GetRandomSpellstormStage();

			return new Spellstorm( levelName, playerList, config );
		}

		/// <summary>
		/// Always picks a fresh random stage; Run uses this overload to chain the next fight.
		/// </summary>
		public static Spellstorm New( List<Player> playerList, MatchConfig config )
		{
			return new Spellstorm( Stages.LastSelectedStage = GetRandomSpellstormStage(), playerList, config );
		}

		public BossFight BossFight
		{
			get { return bossFight; }
		}
		/// <summary>
		/// Run assigns this directly on the next match, so that match's Start finds it non-null and
		/// skips building a default fight.
		/// </summary>
		BossFight bossFight;

		public const int MaxDifficulty = 6;
		/// <summary>
		/// When set, Start calls this instead of building the default fight. Start calls
		/// bossFight.SpawnNextBoss right afterwards, so the callback must leave bossFight assigned
		/// unless one was already there.
		/// </summary>
		public Action BossFightConfiguration { get; set; }

		/// <summary>
		/// Every player is reset and given the same life count before the fight is stored.
		/// </summary>
		public void SetBossFight( BossFight fight, int startingLives )
		{
			foreach( var player in players )
			{
				player.Reset();
				player.Lives = startingLives;
			}
			bossFight = fight;
		}

		public override void Start()
		{
			base.Start();

			Level.Instance.IsInSpellstormMode = true;
			Level.Instance.IsInTrialMode = true;

			var hud = Scene.InstantiateInScene( resources.Hud );
			hud.ConfigureColors( players );

			// Precedence: the configuration callback first, then an already assigned fight, and
			// only then the default fight.
			if( BossFightConfiguration != null )
				BossFightConfiguration();
			else if( bossFight == null )
			{
				foreach( var player in players )
				{
					player.Reset();
					player.Lives = 2;
				}

				// The default fight lists every regular boss in resource order, followed by one
				// final boss picked at random; three regular bosses give four entries.
				var bossesForFight = new List<BossSettings>();
				bossesForFight.AddRange( resources.Bosses );
				bossesForFight.Add( RandomUtility.PickRandom( resources.FinalBosses ) );
				bossFight = new BossFight( this, bossesForFight );
			}

			foreach( var player in players )
			{
				// Putting every player on the same team, with team outlines hidden, makes all
				// players allies against the boss.
				player.Team = Game.GlobalResources.Teams[1];
				player.IgnoreTeamOutline = true;
			}

			bossFight.SpawnNextBoss( players.Count );

			// Only the last boss outside a campaign gets the strong vignette and the longer
			// victory pause; RunWave reads finalRoundVictoryPauseDuration for its cinematic event.
			if( !Config.IsCampaign && bossFight.IsOnLastBoss )
			{
				CameraController.Camera.GetComponent<CustomVignette>().SetMaxAbberationAndIntensity( 30.0f, -4.0f );
				finalRoundVictoryPauseDuration = 1.5f;
			}
		}

		public override void End()
		{
			base.End();

			// Detaching the handler keeps later character deaths from reaching this ended match.
			players.ForEach( x => x.Died -= OnPlayerDeath );
		}

		ArcadeResources arcadeResources
		{
			get { return ArcadeDirector.ArcadeResources; }
		}

		SpellstormResources resources
		{
			get { return Game.SpellstormResources; }
		}

		public override IEnumerator Run()
		{
			// Input is turned off before players spawn and before the intro sequences play.
			PlayerInput.Enabled = false;

			// The menu and camera routines are stored so they can be stopped once the match
			// finishes.
			inGameMenuRoutine = StartCoroutine( InGameMenu() );
			yield return StartCoroutine( SpawnPlayers() );
			yield return new WaitForSeconds( Level.PlayerSpawn.CharacterShowDelay );
			yield return StartCoroutine( BeforeRoundAnnounce() );
			cameraFollowRoutine = StartCoroutine( CameraFollow() );

			bool skipBossIntro = Config.IsCampaign && CampaignDirector.CampaignLevel.SpellstormSkipBossIntro;
			yield return StartCoroutine( bossFight.IntroductionSequence( skipBossIntro ) );

			// RunWave returns once the current boss is dead or the match has ended.
			yield return StartCoroutine( RunWave() );

			// final boss fight is over
			if( bossFight.IsOnLastBoss && !Config.IsCampaign )
				yield return StartCoroutine( WinSequence() );
			else
			{
				// After a short pause, dead human players are revived so they can reach the
				// portal; bots are steered to it below.
				yield return new WaitForSeconds( 2.0f );
				RespawnDeadPlayers();

				var portal = Scene.InstantiateInScene( resources.Portal, Vector3.zero, Quaternion.identity );
				portal.AcceptBots = true;

				for( int i = 0; i < players.Count; ++i )
				{
					var player = players[i];
					if( player.IsBot && player.IsAlive )
						StartCoroutine( MoveBotToPortal( player ) );
				}

				// The match waits here until the portal reports Closed.
				while( portal.State != TrialPortal.PortalState.Closed )
					yield return null;

				// SpawnPlayers skips any player who still has entities, so despawning everyone
				// here makes the next match spawn them fresh.
				foreach( var player in players )
					player.DespawnEntities();

				yield return StartCoroutine( roundTransition.In() );

				// A campaign saves its progress and builds its own next state. Otherwise a new
				// Spellstorm on a random stage takes over the same BossFight, and its Start spawns
				// the following boss.
				if( Config.IsCampaign )
				{
					Winner = CampaignDirector.Player;
					CampaignDirector.SaveCampaignProgress( this );
					CampaignDirector.CreateNextCampaignState( this );
				}
				else
				{
					var nextMatch = Spellstorm.New( players, Config );
					nextMatch.bossFight = this.bossFight;
					NextState = nextMatch;
				}
			}

			// Teardown: the menu is blocked, the match ends, the stored routines stop and the
			// state asks to quit.
			menuEnabled = false;
			EndMatch();
			StopCoroutine( cameraFollowRoutine );
			StopCoroutine( inGameMenuRoutine );
			Quit = true;
		}

		/// <summary>
		/// Ticks the boss fight once per frame. The loop exits when the current boss dies or
		/// matchEnded is set.
		/// </summary>
		protected virtual IEnumerator RunWave()
		{
			Level.StartLevel();

			while( bossFight.IsCurrentBossAlive && !matchEnded )
			{
				bossFight.Tick();
				yield return null;
			}

			if( !Config.IsCampaign && bossFight.IsOnLastBoss )
				CameraController.AddToAberrationAndIntensity( 30.0f, 4.0f );

			// Queues a death cinematic that pauses the Game and Intense clocks for
			// finalRoundVictoryPauseDuration.
			Singleton<SpellDirector>.Instance.QueueCinematicEvent( new CinematicEvent()
			{
				EventType = CinematicEventType.Death,
				Duration = finalRoundVictoryPauseDuration,
				ClockIDsToPause = new[]{ TimeClock.Game, TimeClock.Intense }
			} );
		}

		/// <summary>
		/// Each player takes the shuffled spawn point at their own index, so the spawn point list
		/// must hold at least as many points as there are players. Players who already have
		/// entities are skipped but still use up their index.
		/// </summary>
		protected virtual IEnumerator SpawnPlayers()
		{
			var shuffledPoints = RandomUtility.Shuffle( PlayerSpawn.SpawnPoints );

			for( int i = 0; i < players.Count; i++ )
			{
				var player = players[i];
				if( player.HasEntities )
					continue;

				SpawnCharacter( player, false, false, shuffledPoints[i], false );
				yield return new WaitForSeconds( spawnInterval );
			}
		}

		/// <summary>
		/// A death with lives left respawns the player one second later. Starting from 2 lives, the
		/// player goes to 1, then to 0, and the third death takes them out.
		/// </summary>
		protected override void OnPlayerDeath( Player deadPlayer, GameObject killSource, Player killer )
		{
			// player is out of lives, check how many other alive players this player is out of lives
			if( deadPlayer.Lives <= 0 )
			{
				CameraController.AddToAberrationAndIntensity( 30.0f, 4.0f );

				// Any player who still has lives or still has entities keeps the match going.
				bool areAllPlayersOut = true;
				foreach( var player in players )
				{
					if( player.Lives > 0 || player.HasEntities )
						areAllPlayersOut = false;
				}

				if( areAllPlayersOut )
				{
					MatchState = MatchState.Failure;
					StartCoroutine( HandleFailure() );
				}
			}
			else
			{
				// The life is taken inside the delayed action. During that second the dead player
				// still reports the old count, so the all-out check above cannot fire for them.
				ExecuteAfter( 1.0f, () =>
				{
					deadPlayer.Lives--;
					SpawnCharacter( deadPlayer, false );
				} );
			}
		}

		protected override void OnCharacterSpawned( Player player, bool isInitial, bool spawnBall, GameEntity entity )
		{
			base.OnCharacterSpawned( player, isInitial, spawnBall, entity );
			var playerController = entity as PlayerController;
			if( playerController != null )
			{
				playerController.DisableSpellCinematic = true;
				// The shot count grows with boss progress: the first boss (index 0) gives 1 shot
				// and the third gives 3.
				playerController.NumberOfArcaneShots = bossFight.BossIndex + 1;
			}
			CarryOnPerk.InstantiateLoadout( player, entity );
		}

		/// <summary>
		/// Timed celebration: confetti, a revival of dead humans, the referee and the trophy
		/// appear, then the sequence waits for a button press on the referee's victory line.
		/// </summary>
		IEnumerator WinSequence()
		{
			yield return new WaitForSeconds( 1 );

			Scene.InstantiateInScene( resources.ConfettiPrefab );
			yield return new WaitForSeconds( 1 );

			RespawnDeadPlayers();
			yield return new WaitForSeconds( 2 );

			var referee = SpawnReferee( new Vector3( 1.0f, 0.0f ) );
			yield return new WaitForSeconds( 1.5f );

			Scene.InstantiateInScene( resources.TrophyPrefab, new Vector3( -1.0f, -0.75f ), Quaternion.identity );
			yield return new WaitForSeconds( 1.5f );

			yield return referee.SpeechBubble.Speech.SayAndWaitForButton( bossFight.CurrentBoss.Settings.RefereeVictoryText );
			yield return new WaitForSeconds( 2 );
		}

		/// <summary>
		/// The menu is blocked while the boss taunts and the transition plays. Then a loss dialog
		/// offers Retry or a return to the main menu.
		/// </summary>
		IEnumerator HandleFailure()
		{
			menuEnabled = false;

			yield return bossFight.SmackTalkAndLeave();

			yield return StartCoroutine( roundTransition.In() );

			var loserScreen = Scene.InstantiateInScene( resources.LossDialog ) as GameObject;
			var dialog = loserScreen.GetComponentInChildren<Dialog>();
			dialog.AddOption( "Retry", Retry );
			dialog.AddOption( "Menu", QuitToMainMenu );
			dialog.Toggle( true, false );
		}

		/// <summary>
		/// Only human players are revived; bots and players who are still alive are skipped.
		/// </summary>
		void RespawnDeadPlayers()
		{
			foreach( var player in players )
			{
				if( player.IsBot || player.IsAlive )
					continue;

				SpawnCharacter( player );
			}
		}

		void Retry()
		{
			SetRetryState();
			EndMatch();
			Quit = true;
		}

		static string GetRandomSpellstormStage()
		{
			var pickableStages = Game.SpellstormResources.Levels.Where( x => x != Stages.LastSelectedStage ).ToList();
			return RandomUtility.PickRandom( pickableStages );
		}

		/// <summary>
		/// The referee is spawned with both colliders off and faces left. Its speech is advanced
		/// with the first player's Y action, and the prompt shows the Action4 control.
		/// </summary>
		public PlayerController SpawnReferee( Vector3 position )
		{
			var referee = PlayerSpawn.Spawn( Game.GlobalResources.GetReferee().Prefab, null, null, true, true, false, false, position ) as PlayerController;
			referee.SetStartingDirection( Vector2.left );
			referee.GetComponent<Collider2D>().enabled = false;
			referee.Avatar.Collider.enabled = false;

			var speechBubble = referee.SpeechBubble;
			speechBubble.SetLargeBubbleSize();
			speechBubble.ClampToViewport = true;

			speechBubble.Speech.Action = Players.First().Actions.Y;
			speechBubble.Speech.Button.ControlType = InControl.InputControlType.Action4;

			return referee;
		}

		/// <summary>
		/// A random delay of 0.1 to 0.3 seconds staggers the bots. The loop waits for an active
		/// primary entity and paths it toward the portal, repeating until the bot enters or dies.
		/// </summary>
		static IEnumerator MoveBotToPortal( Player player )
		{
			yield return new WaitForSeconds( UnityEngine.Random.Range( 0.1f, 0.3f ) );

			while( !player.EnteredPortal && player.IsAlive )
			{
				while( player.PrimaryEntity == null || !player.PrimaryEntity.gameObject.activeInHierarchy )
				{
					if( !player.IsAlive )
						yield break;

					yield return null;
				}

				yield return player.PrimaryEntity.StartCoroutine( MoveGameEntityToPortal( player.PrimaryEntity ) );
			}
		}

		/// <summary>
		/// The entity's AI is stopped and a cinematic pathing agent moves it toward the origin,
		/// where Run placed the portal. Movement ends when MoveOnPath returns false or the agent is
		/// gone.
		/// </summary>
		static IEnumerator MoveGameEntityToPortal( GameEntity entity )
		{
			if( entity != null )
			{
				while( !entity.gameObject.activeInHierarchy )
					yield return null;

				var ai = entity.GetComponent<CharacterAI>();
				if( ai != null )
					ai.StopAi();

				var pathingAgent = entity.GetOrAddComponent<AIPathingAgent>();
				if( pathingAgent != null )
				{
					pathingAgent.Configure( entity as ICharacterActor, () => entity.ColliderCenter );
					pathingAgent.CinematicMode = true;
					pathingAgent.FindPath( Vector3.zero );
					while( pathingAgent != null && pathingAgent.MoveOnPath() )
						yield return null;
				}

			}
		}
	}
}
