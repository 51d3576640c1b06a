/*
 * Collects its child PlayerSpawnPoints on Awake and instantiates character entities at them,
 * either all players at once on shuffled points or one at a time at a chosen or random point, and
 * spawns balls in front of an entity. With the spawn effect, an entity stays inactive until
 * CharacterShowDelay has passed, then gets its voice, immunity and dust. Unless it is a cutscene
 * spawner, enabling it makes it the level's PlayerSpawn, so the last one enabled wins.
 */
using System.Collections;using System.Collections.Generic;using System.Linq;using UnityEngine;using Staple;

namespace WandWars
{
	public class PlayerSpawn : MonoBehaviour 
	{
		public const float ballSpawnOffset = 1.3f;

		public const float PlayerImmunity = 1.0f;

		public BallSpawnRuleType BallSpawnRuleType;

		public List<Collider2D> DisallowedPlatforms;

		public SimpleAnimation SpawnEffect;

		public Transform DustPrefab;

		public float CharacterShowDelay;

		public bool IsCutsceneSpawner;
		
		public PlayerSpawnPoint[] SpawnPoints { get; protected set; }

		public PlayerSpawnPoint LastUsedSpawnPoint { get; protected set; }

		public void SpawnCharacters(List<Player> players)
		{
			if (SpawnPoints.Length < 1)
			{
				Debug.LogError("Add player spawn points to this level.");
				return;
			}

			PlayerSpawnPoint[] shuffledSpawnPoints = SpawnPoints.Shuffle();

			for (int i = 0; i < players.Count; ++i)
			{
				Player player = players[i];

				// Players beyond the number of points share the first shuffled point, e.g. the
				// fifth of five players when there are four points.
				PlayerSpawnPoint spawnPoint = i < shuffledSpawnPoints.Length ? shuffledSpawnPoints[i] : shuffledSpawnPoints[0];

				SpawnCharacter(player, spawnPoint, true, true);
			}
		}

		public PlayerSpawnPoint GetPlayerHomePoint(int playerNumber)
		{
			// Returns null when no point has that starting player number.
			return SpawnPoints.FirstOrDefault(x => (int)x.StartingPlayerNumber == playerNumber);
		}

		public IEnumerable<PlayerSpawnPoint> GetTeamSpawnPoints(int teamIndex)
		{
			return SpawnPoints.Where(x => x.TeamIndex == teamIndex);
		}

		public GameEntity SpawnCharacter(Player player, 
			PlayerSpawnPoint specificSpawnPoint = null, 
			bool useImmunity = true,
			bool withEffect = true, 
			bool playVoice = false,
		    bool filterLastUsedSpawn = false)
		{	
			Character character = player.Character;

			if (character != null && character.Prefab != null)
			{
				return Spawn(character.Prefab, player, specificSpawnPoint, useImmunity, withEffect, playVoice, filterLastUsedSpawn);
			}

			return null;
		}

		public virtual GameEntity Spawn(GameObject prefab, 
			Player player, 
			PlayerSpawnPoint specificSpawnPoint = null, 
			bool useImmunity = true,
			bool withEffect = true, 
			bool playVoice = false,
			bool filterLastUsedSpawn = false,
			Vector3? positionOverride = null)
		{
			if (prefab != null)
			{
				PlayerSpawnPoint spawnPoint = specificSpawnPoint;

				if (specificSpawnPoint == null)
				{
					// Filtering out the last used point applies only when there are at least two
					// points, so a single point is always reused.
					spawnPoint = filterLastUsedSpawn && SpawnPoints.Length > 1
						? Staple.RandomUtility.PickRandom(SpawnPoints.Where(x => x != LastUsedSpawnPoint).ToArray())
						: Staple.RandomUtility.PickRandom(SpawnPoints);
				}

				// Recorded even for an explicit point or a position override, so the next filtered
				// pick avoids it.
				LastUsedSpawnPoint = spawnPoint;

				var characterSpawnPosition = spawnPoint.transform.position;

				// The override moves only the position; the spawn point still sets facing and is
				// stored on the player.
				if (positionOverride.HasValue)
				{
					characterSpawnPosition = positionOverride.Value;
				}

				GameObject go = Scene.InstantiateInScene(prefab, characterSpawnPosition, Quaternion.identity) as GameObject;

				// The prefab must carry a GameEntity, as every later step uses it.
				var entity = go.GetComponent<GameEntity>();

				entity.SetStartingDirection(spawnPoint.LookDirection);

                entity.BlackListedPlayAreas.AddRange(DisallowedPlatforms);

				if (player != null)
				{
					player.AddEntity(entity, false);
					player.StartingSpawnPoint = spawnPoint;
					spawnPoint.PreferredPlayer = player;
				}

				// Without the effect the entity is active at once, and immunity, voice and dust
				// are not applied even when requested.
				if (withEffect)
				{
					spawnPoint.Spawning = true;
					entity.gameObject.SetActive(false);
					var effect = SpawnEffect.Spawn(characterSpawnPosition, Quaternion.identity);
					effect.SpriteRenderer.color = entity.DefaultColor;

					this.ExecuteAfter(CharacterShowDelay, () => 
					{
						spawnPoint.Spawning = false;

						// Unity's null check also catches an entity destroyed during the delay.
						if (entity != null)
						{
							entity.gameObject.SetActive(true);

							if (playVoice)
							{
								entity.Avatar.Audio.PlayRandomVoiceSnippet();
							}

							if (useImmunity)
							{
								entity.ActivateImmunity(PlayerImmunity);
							}

							if (DustPrefab != null)
							{
								Transform dust = Scene.InstantiateInScene<Transform>(DustPrefab, entity.Feet.position, Quaternion.identity);
								dust.gameObject.GetComponent<SpriteRenderer>().color = entity.OutlineColor;
							}
						}
					});
				}

				return entity;
			}

			return null;
		}

		public void SpawnBall(GameEntity entity)
		{
			StartCoroutine(SpawnBallRoutine(entity));
		}

		private IEnumerator SpawnBallRoutine(GameEntity entity, Vector3? position = null)
		{
			// Waits one frame before reading the entity, which may be gone by then.
			yield return null;
		
			if (entity != null)
			{
				// SpawnBall passes no position, so the ball appears 1.3 units along the look
				// direction, e.g. at (3.3, 0) for an entity at (2, 0) facing right.
				Vector3 spawnPosition = position.HasValue ? position.Value : entity.transform.position + entity.LookDirection.ToVector3() * ballSpawnOffset;

				var spawnEffect = Game.GlobalResources.BallSpawnEffect.Spawn(spawnPosition, Quaternion.identity).GetComponent<BallSpawnEffect>();
				
				this.ExecuteAfter(spawnEffect.BallShowDelay, () =>
				{
					var ball = Scene.InstantiateInScene<Ball>(Game.GlobalResources.BallPrefab, spawnPosition, Quaternion.identity);

					ball.Owner = entity.SpellOwner;
				});
			}
		}
		
		protected virtual void Awake()
		{
			// GetComponentsInChildren skips inactive children and runs only here, so points added
			// or activated later are not seen.
			SpawnPoints = GetComponentsInChildren<PlayerSpawnPoint>();
		}

		protected virtual void OnEnable()
		{
			if (!IsCutsceneSpawner)
			{
				Level.PlayerSpawn = this;
			}
		}
	}
}
