/*
 * Drives the crystal spawner for trials. A ring of crystal sprites orbits a centre crystal, and
 * the centre glides between a shown and a hidden position. Setup fills the ring. Each
 * crystal-based spawn takes the ring crystal nearest the spawn position, or a fresh one when the
 * ring is empty. It shakes the crystal, flies it to the spawn point and then reveals the entity
 * that was hidden at creation. While enabled and holding crystals, the spawner also fires
 * lightning from an anchor to random ring crystals. Show enables the spawner and lets callers wait
 * until the centre crystal arrives.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Staple;
using Staple.Effects;
using UnityEngine;

namespace WandWars
{
	public class TrialSpawner : PlayerSpawn
	{
		public GameObject CrystalPrefab;

		/// <summary>
		/// This list is shared by all spawners and is filled by TrialSpawnPoint instances while
		/// they are enabled.
		/// </summary>
		public static List<PlayerSpawnPoint> TrialSpawnPoints = new List<PlayerSpawnPoint>();

		public GameObject CenterCrystal;

		public GameObject LightningEffect;

		public SpriteRenderer CenterCrystalGraphic;

		public float SmoothDamp = 0.2f;

		public float Radius = 2f;

		public float RadiusWaveAmplitude = 0.5f;

		public float RadiusWavePeriod = 1f;

		public float CrystalFollowSpeed = 10f;

		public float CrystalRotationSpeed = 10f;

		public float NoiseAmplitude = 1f;

		public float NoiseFrequency = 1f;

		public float NoiseSpeed = 1f;

		public Transform EnabledPosition;

		public Transform DisabledPosition;

		public FloatRange LightningInterval;

		public CurvedFloatRange LightningAmountCurve;

		public Transform LightningAnchor;

		public bool Enabled;

		/// <summary>
		/// When this is positive, Awake fills the ring with this many crystals without any other
		/// setup.
		/// </summary>
		public int NumberToSpawnForDebug;

		private Vector3 orientation = Vector3.up;

		private Vector3 crystalVelocity;

		/// <summary>
		/// These are the live ring crystals. The list order decides each crystal's angle, so
		/// removing one re-spaces the rest.
		/// </summary>
		private List<SpriteRenderer> crystals = new List<SpriteRenderer>();

		private float timeUntilLightning;

		protected override void Awake()
		{
			if (NumberToSpawnForDebug > 0)
			{
				Setup(NumberToSpawnForDebug);
			}
		}

		protected override void OnEnable()
		{
			// Enabling the spawner registers it as the level's trial spawner. It pre-creates pools
			// sized 30 for crystals and 20 for lightning effects.
			Level.TrialSpawner = this;
			CrystalPrefab.CreatePool(30);
			LightningEffect.CreatePool(20);
		}

		private void Update()
		{
			var crystalTarget = Enabled ? EnabledPosition.position : DisabledPosition.position;
			CenterCrystal.transform.position = Vector3.SmoothDamp(CenterCrystal.transform.position, crystalTarget, ref crystalVelocity, SmoothDamp);
			// The ring's base orientation turns CrystalRotationSpeed degrees per second about the
			// z axis.
			orientation = Quaternion.AngleAxis(CrystalRotationSpeed * Time.deltaTime, Vector3.forward) * orientation;

			// The bounds are Radius minus and plus half the amplitude. With the defaults of 2 and
			// 0.5 that is 1.75 to 2.25.
			var radius = Auto.Wave(RadiusWavePeriod, Radius - RadiusWaveAmplitude * 0.5f, Radius + RadiusWaveAmplitude * 0.5f);

			for (int i = 0; i < crystals.Count; i++)
			{
				var crystal = crystals[i];
				var normalisedIndex = (float)i / (float)crystals.Count;
				// Crystals are spread evenly around the circle. For example, four crystals sit at
				// 0, 90, 180 and 270 degrees on top of the shared orientation.
				var angle = normalisedIndex * 360f;
				var quaternion = Quaternion.AngleAxis(angle, Vector3.forward) * orientation;
				// Each crystal's distance from the centre adds its own wave term to the ring
				// radius. That term is phase-shifted by its index times NoiseFrequency, so
				// neighbouring crystals do not pulse in step.
				var targetCrystalWhatever = CenterCrystal.transform.position + quaternion * (radius + Auto.Wave(1f / NoiseSpeed, -NoiseAmplitude * 0.5f, NoiseAmplitude * 0.5f, normalisedIndex * NoiseFrequency));

				// Crystals chase their target at no more than CrystalFollowSpeed units per second.
				// New or re-spaced crystals therefore glide into place rather than jumping.
				crystal.transform.position = Vector3.MoveTowards(crystal.transform.position, targetCrystalWhatever, CrystalFollowSpeed * Time.deltaTime);
			}

			if (Enabled && crystals.Count > 0)
			{
				if (timeUntilLightning > 0f)
				{
					timeUntilLightning -= Time.deltaTime;
				}
				else
				{
					timeUntilLightning = LightningInterval.PickRandom();

					// The bolt count comes from the curve evaluated at the fraction of the maximum
					// interval just picked, truncated to an int. For example, picking 1.5 with a
					// Max of 3 evaluates the curve at 0.5.
					var amount = (int)LightningAmountCurve.Evaluate(timeUntilLightning / LightningInterval.Max);
					for (int i = 0; i < amount; i++)
					{
						var instance = LightningEffect.Spawn();
						var crystal = crystals.PickRandom();

						instance.GetComponentInChildren<SpriteRenderer>().flipX = RandomUtility.Bool();
						instance.transform.position = LightningAnchor.transform.position;
						instance.transform.rotation = (crystal.transform.position - LightningAnchor.transform.position).ToVector2().ToZQuaternion();

						// The crystal's previous lightning blink is stopped first, so blinks do
						// not stack on the same renderer.
						crystal.StopAllRoutines("lightning");
						crystal.StartRoutine("lightning", RendererRoutines.BlinkColorRoutine(crystal, 0.08f, Color.white.Clear(), Color.white, 0.16f));
					}
				}
			}
		}

		/// <summary>
		/// New crystals start at the centre crystal's position, parented to this spawner. Update
		/// then spreads them out to the ring.
		/// </summary>
		public void Setup(int numEntities)
		{
			for (int i = 0; i < numEntities; i++)
			{
				var instance = CrystalPrefab.Spawn(transform);
				instance.transform.position = CenterCrystal.transform.position;

				crystals.Add(instance.GetComponent<SpriteRenderer>());
			}
		}

		/// <summary>
		/// Returns null when prefab is null. Otherwise it creates and returns the entity straight
		/// away. With withEffect on, the entity stays inactive until SpawnAsync reveals it. With
		/// withEffect off, there is no crystal flight, voice, immunity or dust.
		/// </summary>
		public GameEntity SpawnUsingCrystal(GameObject prefab, Player player, PlayerSpawnPoint specificSpawnPoint = null, bool useImmunity = true, bool withEffect = true, bool playVoice = false, bool filterLastUsedSpawn = true, Vector3? positionOverride = null, float flightDurationOffset = 0, Vector3? crystalStartingPosition = null)
		{
			if (prefab != null)
			{
				PlayerSpawnPoint spawnPoint = specificSpawnPoint;
				if (specificSpawnPoint == null)
				{
					// Excluding the last used point needs at least two points. For example, with
					// points A, B and C and A used last, the pick is B or C.
					if (filterLastUsedSpawn && TrialSpawnPoints.Count > 1)
					{
						spawnPoint = TrialSpawnPoints.Where(x => x != LastUsedSpawnPoint).ToArray().PickRandom();
					}
					else
					{
						spawnPoint = TrialSpawnPoints.PickRandom();
					}
				}

				// The spawn point is recorded even when a specific point was passed, so the next
				// filtered pick avoids it too.
				LastUsedSpawnPoint = spawnPoint;

				var position = spawnPoint.transform.position;
				if (positionOverride != null)
				{
					// An override changes only the position. The spawn point still supplies the
					// look direction and the player links below.
					position = positionOverride.Value;
				}

				var entity = Scene.InstantiateInScene(prefab, position, Quaternion.identity) as GameObject;
				var gameEntity = entity.GetComponent<GameEntity>();
				gameEntity.SetStartingDirection(spawnPoint.LookDirection);
				gameEntity.BlackListedPlayAreas.AddRange(DisallowedPlatforms);

				if (player != null)
				{
					player.AddEntity(gameEntity, false);

					player.StartingSpawnPoint = spawnPoint;
					spawnPoint.PreferredPlayer = player;
				}

				if (withEffect)
				{
					gameEntity.gameObject.SetActive(false);

					StartCoroutine(SpawnAsync(gameEntity, position, playVoice, useImmunity, flightDurationOffset, crystalStartingPosition));
				}

				return gameEntity;
			}

			return null;
		}

		/// <summary>
		/// The ring crystal nearest to the spawn position is chosen by 2D distance. Because the
		/// search starts from index 0, ties go to the earlier crystal.
		/// </summary>
		private IEnumerator SpawnAsync(GameEntity entity, Vector3 position, bool playVoice, bool useImmunity, float flightDurationOffset, Vector3? crystalStartingPosition = null)
		{
			var closestCrystalIndex = 0;
			var closestDistance = Mathf.Infinity;
			for (int i = 0; i < crystals.Count; i++)
			{
				var distance = Vector2.Distance(position, crystals[i].transform.position);
				if (distance < closestDistance)
				{
					closestDistance = distance;
					closestCrystalIndex = i;
				}
			}

			SpriteRenderer crystal = null;
			if (crystals.Count > 0)
			{
				crystal = crystals[closestCrystalIndex];
				// Taking the crystal out of the list shrinks the ring, and Update re-spaces the
				// remaining crystals.
				crystals.Remove(crystal);
			}
			else
			{
				// With an empty ring, a new crystal is spawned. It moves to
				// crystalStartingPosition only when one is given.
				crystal = CrystalPrefab.Spawn(transform).GetComponent<SpriteRenderer>();
				if (crystalStartingPosition != null)
				{
					crystal.transform.position = crystalStartingPosition.Value;
				}
			}

			crystal.StopAllRoutines("lightning");
			crystal.StartRoutine("lightning", RendererRoutines.BlinkColorRoutine(crystal, 0.05f, Color.white.Clear(), Color.white, 0.6f));
			crystal.StartRoutine(Auto.Shake(crystal.transform, 0.1f, 0.6f));

			// The 0.6-second wait matches the blink and shake durations. Before the entity
			// appears, the full delay is 0.6 + 0.8 + flightDurationOffset seconds, which is 1.4
			// with no offset.
			yield return new WaitForSeconds(0.6f);

			yield return StartCoroutine(Auto.MoveTo(crystal.transform,
												position,
												0.8f + flightDurationOffset,
												EaseType.BackInOut));

			// The crystal goes back to its pool after the flight instead of rejoining the ring.
			crystal.gameObject.Recycle();

			// The entity is checked again because it may have been destroyed during the flight.
			if (entity != null)
			{
				entity.gameObject.SetActive(true);

				if (playVoice)
				{
					entity.Avatar.Audio.PlayRandomVoiceSnippet();
				}

				if (useImmunity)
				{
					entity.ActivateImmunity(1f);
				}

				Scene.InstantiateInScene<Transform>(DustPrefab, entity.Feet.position, Quaternion.identity);
			}
		}

		public Coroutine Show()
		{
			return StartCoroutine(ShowAsync());
		}

		/// <summary>
		/// The coroutine finishes when the centre crystal is within 0.02 units of EnabledPosition.
		/// It also ends early if Enabled is cleared elsewhere before then.
		/// </summary>
		private IEnumerator ShowAsync()
		{
			Enabled = true;
			while (Enabled)
			{
				if (Vector3.Distance(CenterCrystal.transform.position, EnabledPosition.position) <= 0.02f)
				{
					break;
				}
				yield return null;
			}
		}
	}
}
