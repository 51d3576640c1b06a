/*
 * Provides a debugging sandbox match. It supplies a test player when none is given and makes
 * powerup spawners fire every second. Run spawns every player with a ball and then ticks forever,
 * and each tick reads debug keys to explode balls, spawn a ball, speed one up, damage the first
 * player, grant immunity or add bots.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;

namespace WandWars
{
	public class TestMatch : MatchBase
	{
		public TestMatch( string sceneToLoad, System.Collections.Generic.List<Player> playerList )
			: base( sceneToLoad, playerList )
		{
			// default to one player if no player list was given
			if( playerList == null || playerList.Count < 1 )
				players.AddRange( GetTestPlayers() );
		}

		public override void Start()
		{
			base.Start();

			foreach( var powerupSpawner in Level.PowerupSpawners )
			{
				// Each spawner is set to a one-second interval and also fires once immediately.
				powerupSpawner.SpawnInterval = 1.0f;
				powerupSpawner.Spawn();
			}

			PlayerInput.Enabled = true;
		}

		#region IState interface

		public override IEnumerator Run()
		{
			PlayerInput.Enabled = true;

			int i = 0;
			foreach( var player in players )
			{
				SpawnCharacter( player, true );
				// The counter picks each player's score module slot in list order.
				ConfigureScoreModule( i, player, true );
				i++;
				yield return null;
			}

			cameraFollowRoutine = StartCoroutine( CameraFollow() );
			Level.StartLevel();

			// we stay in this coroutine for as long as the test runs
			while( true )
			{
				Tick();
				yield return null;
			}
		}

		protected override void Tick()
		{
			if( Input.GetKeyDown( KeyCode.E ) )
			{
				foreach( var ball in GameObject.FindObjectsOfType<Ball>() )
					ball.Explode( null );
			}

			if( Input.GetKeyDown( KeyCode.S ) )
				SpawnRandomBall();

			if( Input.GetKeyDown( KeyCode.A ) )
			{
				var ball = GameObject.FindObjectOfType<Ball>();
				if( ball != null )
					ball.NormalizedSpeed += 10;
			}

			// The first player must have a primary entity when K is pressed.
			if( Input.GetKeyDown( KeyCode.K ) )
				players[0].PrimaryEntity.TakeDamage( 1, players[0].PrimaryEntity.gameObject );

			if( Input.GetKeyDown( KeyCode.I ) )
			{
				foreach( var player in players )
					player.PrimaryEntity.ActivateImmunity( 1000.0f );
			}

			if( Input.GetKeyDown( KeyCode.B ) )
				SpawnCharacter( AddBot(), true );
		}

		#endregion

		/// <summary>
		/// A static index shared by the test player and the bots, so each new player takes the next
		/// character. With 4 characters, index 3 wraps to 0.
		/// </summary>
		static int characterIndex = 0;

		static System.Collections.Generic.List<Player> GetTestPlayers()
		{
			var list = new System.Collections.Generic.List<Player>();
			var characters = Game.GlobalResources.GetCharacters();
			// Uses InputManager.Devices[0], so at least one input device must be present.
			var player = new Player( characters[characterIndex], PlayerNumber.One, InControl.InputManager.Devices[0], null );
			list.Add( player );
			characterIndex = (int)Mathf.Repeat( characterIndex + 1, characters.Length );
			return list;
		}

		Player AddBot()
		{
			var characters = Game.GlobalResources.GetCharacters();
			// Bots are created as player two with no input device.
			var player = new Player( characters[characterIndex], PlayerNumber.Two, null, null, true );
			AddPlayer( player );
			characterIndex = (int)Mathf.Repeat( characterIndex + 1, characters.Length );
			return player;
		}
	}
}
