/*
 * Marker for one spawn position: PlayerSpawn reads its facing, player number and team, and sets
 * PreferredPlayer and Spawning on it; it also holds an audio source for spawn sounds.
 */
using System.Collections;using System.Collections.Generic;using System.Linq;using UnityEngine;using Staple;

namespace WandWars
{
	public class PlayerSpawnPoint : MonoBehaviour 
	{
		public FacingDirection FacingDirection;

		public PlayerNumber StartingPlayerNumber;

		[Range(0, 1)]
		public int TeamIndex;

		public Player PreferredPlayer { get; set; }

		public Vector3 BallSpawnPosition
		{
			get
			{
				// Uses the same 1.3-unit offset as PlayerSpawn's ball spawning.
				return transform.position + LookDirection.ToVector3() * PlayerSpawn.ballSpawnOffset;
			}
		}

		public Vector2 LookDirection
		{
			get
			{
				// Up, and any value not listed below, yields up.
				var lookDirection = Vector2.up;

				switch (FacingDirection)
				{
					case FacingDirection.Right:
						lookDirection = Vector2.right;
						break;
					case FacingDirection.Down:
						lookDirection = -Vector2.up;
						break;
					case FacingDirection.Left:
						lookDirection = -Vector2.right;
						break;
					default:
						break;
				}

				return lookDirection;
			}
		}

		public bool Spawning { get; set; }

		private AudioSource audioSource;

		public void PlaySpawnSound(AudioClip clip)
		{
			// Needs Awake to have run first so audioSource is set.
			audioSource.PlayOneShot(clip);
		}
		
		private void Awake()
		{
			audioSource = gameObject.SetupAudioSource();
		}
	}
}
