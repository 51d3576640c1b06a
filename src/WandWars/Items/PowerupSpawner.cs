/*
 * Spawns powerup items at spawn points, one for each child transform, on a timed cycle. SpawnCycle
 * waits for the first delay and then calls SpawnRandom again and again. Each SpawnRandom call
 * builds a filtered, weighted list of items, picks random free points and creates items there in
 * the style set by SpawnMethod. Each SpawnPoint remembers the item it currently holds. Picking up
 * that item, or CleanUp, empties the slot so the point can be used again. OnEnable registers the
 * spawner with Level: level start begins the cycle unless ManualSpawning is set, and level reset
 * stops the cycle and clears the slots.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Staple;
using UnityEngine;

namespace WandWars
{
	public class PowerupSpawner : MonoBehaviour, ILevelResetHandler, ILevelStartHandler
	{
		/// <summary>
		/// A spawn point counts as occupied while Powerup is not null. Effect is created lazily by
		/// EnsureSpawnAnimations.
		/// </summary>
		public class SpawnPoint
		{
			public Transform Transform;
			public PowerupItem Powerup;
			public GameObject Effect;

			public SpawnPoint(Transform t)
			{
				Transform = t;
			}

			public event Action<SpawnPoint> Spawning;
		}

		public enum PowerupSpawnMethod
		{
			Normal,
			ShootBubbles,
			StaticBubbles
		}

		public PowerupSpawnMethod SpawnMethod;

		public float SpawnDelay;
		public bool SpawnImmediately;
		public bool ManualSpawning;
		public float SpawnInterval = 15.0f;
		public bool RandomizeInterval = true;
		/// <summary>
		/// Both ends of the range are inclusive. SpawnRandom adds 1 to the maximum because the
		/// integer Random.Range excludes its upper bound.
		/// </summary>
		[Range(1, 10)]
		public int MinItemsPerSpawn = 1;
		[Range(1, 10)]
		public int MaxItemsPerSpawn = 2;
		public bool DisableSpawnEffect;

		[Header("Bubbles")]
		public ItemBubble ItemBubblePrefab;
		public AnimationCurve BubbleTravelCurve;
		public AudioClip AlternativeSpawnSound;
		public float NonShootingBubbleSpeed;
		public List<WeightedItem> AlternativeSpawnList = new List<WeightedItem>();

		[Header("Other")]
		public LayerMask SpawnBlockingMask = 1 << UnitySettings.Layers.Barrier | 1 << UnitySettings.Layers.PlayerBarrier;

		public float MinBubbleShootingSpeed = 10;
		public float MaxBubbleShootingSpeed = 20;
		public float MinBubbleTravelTime = 0.4f;
		public float MaxBubbleTravelTime = 1;
		/// <summary>
		/// Length of the random offset that shot bubbles are sent toward.
		/// </summary>
		public float MoveTowardsCenterFudge = 2.0f;

		public List<SpawnPoint> SpawnPoints => spawns;
		private List<SpawnPoint> spawns = new List<SpawnPoint>();

		/// <summary>
		/// How many seconds the spawn effect plays before the item appears in Normal and
		/// StaticBubbles mode. SpawnCycle subtracts this from its waits so the items appear on
		/// schedule.
		/// </summary>
		public const float EffectSpawnDelay = 1.5f;

		public void OnLevelStart()
		{
			if (!ManualSpawning)
			{
				Spawn();
			}
		}

		/// <summary>
		/// Stops the cycle before clearing the slots. The items themselves are not destroyed here.
		/// </summary>
		public void OnLevelReset()
		{
			Stop();
			CleanUp();
		}

		public void Stop()
		{
			StopAllCoroutines();
		}

		public void Spawn()
		{
			StartCoroutine(SpawnCycle());
		}

		/// <summary>
		/// Chooses the item list by priority: AlternativeSpawnList if it has entries, otherwise the
		/// level's custom list if that is turned on, otherwise the global list without locked
		/// entries. Every choice goes through FilterItems.
		/// </summary>
		public void SpawnRandom()
		{
			EnsureSpawnAnimations();

			IEnumerable<WeightedItem> weightedItems;
			if (AlternativeSpawnList.Count > 0)
			{
				weightedItems = AlternativeSpawnList.FilterItems();
			}
			else if (Level.Instance.EnableCustomSpawnList)
			{
				weightedItems = Level.Instance.CustomSpawnList.FilterItems();
			}
			else
			{
				weightedItems = Game.GlobalResources.SpawnList.Where(x => !x.Locked).FilterItems();
			}

			// Free points are shuffled, so taking the first N gives N different points in random
			// order.
			SpawnPoint[] availableSpawns = spawns.Where(x => x.Powerup == null).ToArray().Shuffle();

			// Example: Min 1 and Max 2 give 1 or 2 items. If only one point is free, the count is
			// capped to 1.
			int itemsToSpawn = UnityEngine.Random.Range(MinItemsPerSpawn, MaxItemsPerSpawn + 1);
			itemsToSpawn = Mathf.Min(itemsToSpawn, availableSpawns.Length);

			for (var i = 0; i < itemsToSpawn; i++)
			{
				var spawn = availableSpawns[i];
				var prefab = weightedItems.PickWeighted().Prefab;

				// A blocked point is skipped and not replaced, so fewer items than planned may
				// appear.
				if (spawn.Powerup != null ||
					Physics2D.OverlapCircle(spawn.Transform.position + new Vector3(0f, 0.3f), 0.5f, SpawnBlockingMask)) continue;

				if (SpawnMethod != PowerupSpawnMethod.ShootBubbles && !DisableSpawnEffect)
				{
					// Switching the effect off and then on restarts it, even if it is still
					// playing from an earlier spawn.
					spawn.Effect.SetActive(false);
					spawn.Effect.SetActive(true);
				}

				#region spawn item
				spawn.Powerup = Scene.InstantiateInScene<PowerupItem>(prefab, spawn.Transform.position, Quaternion.identity);
				// Moves the item so that its Ground child, not its pivot, sits on the spawn point.
				spawn.Powerup.transform.position = spawn.Powerup.transform.position - spawn.Powerup.Ground.localPosition;
				// This subscription is how the slot is emptied when a player takes the item.
				spawn.Powerup.PickedUp += Powerup_PickedUp;
				#endregion

				SingletonBehaviour<AudioSourcePool>.Instance.PlayAtPoint(AlternativeSpawnSound, spawn.Transform.position, 0.7f, 1f, true);

				#region setup normal or static bubble spawning
				if (SpawnMethod == PowerupSpawnMethod.Normal || SpawnMethod == PowerupSpawnMethod.StaticBubbles)
				{
					#region if normal or static spawn, disable item and let the effect show
					// The item stays hidden for EffectSpawnDelay (1.5 s) while the effect plays.
					// Enabling it afterwards fires its OnEnable blink and adds it to the registry.
					spawn.Powerup.gameObject.SetActive(false);
					this.ExecuteAfter(EffectSpawnDelay, () =>
					{
						spawn.Powerup.gameObject.SetActive(true);

						if(SpawnMethod == PowerupSpawnMethod.StaticBubbles)
						{
							// A static bubble starts 0.5 units above the point. It is given a
							// velocity along the point's right axis only when
							// NonShootingBubbleSpeed is positive.
							var bubble = CreateBubble(spawn);
							bubble.transform.position += new Vector3(0.0f, 0.5f, 0.0f);

							if(NonShootingBubbleSpeed > 0.0f)
							{
								var rbody = bubble.GetComponent<Rigidbody2D>();
								if(rbody != null)
								{
									rbody.velocity = spawn.Transform.right * NonShootingBubbleSpeed;
								}
							}
						}
					});
					#endregion
				}
				else
				{
					// ShootBubbles mode shows no spawn effect and no delay. The bubble leaves at
					// once with a random speed and travel time taken from the configured ranges.
					var bubble = CreateBubble(spawn);

					bubble.MoveTowards(UnityEngine.Random.insideUnitCircle.normalized * MoveTowardsCenterFudge,
						UnityEngine.Random.Range(MinBubbleShootingSpeed, MaxBubbleShootingSpeed),
						UnityEngine.Random.Range(MinBubbleTravelTime, MaxBubbleTravelTime),
						BubbleTravelCurve);
				}
				#endregion
			}
		}

		/// <summary>
		/// Creates a bubble at the spawn point and hands it the point's current item object.
		/// </summary>
		private ItemBubble CreateBubble(SpawnPoint spawn)
		{
			var bubble = Scene.InstantiateInScene<ItemBubble>(ItemBubblePrefab, spawn.Transform.position, Quaternion.identity);
			bubble.SetItem(spawn.Powerup.gameObject);
			return bubble;
		}

		/// <summary>
		/// Removes the pickup handler, empties every occupied slot and hides its effect. Null
		/// entries are skipped.
		/// </summary>
		public void CleanUp()
		{
			foreach (var spawn in spawns)
			{
				if (spawn == null)
				{
					continue;
				}

				if (spawn.Powerup != null)
				{
					if (spawn.Effect != null)
					{
						spawn.Effect.SetActive(false);
					}

					spawn.Powerup.PickedUp -= Powerup_PickedUp;
					spawn.Powerup = null;
				}
			}
		}

		/// <summary>
		/// The spawn points are the direct children present at Awake, in child order. Children
		/// added later are not included.
		/// </summary>
		private void Awake()
		{
			for (int i = 0; i < transform.childCount; i++)
			{
				spawns.Add(new SpawnPoint(transform.GetChild(i)));
			}
		}

		private void OnEnable()
		{
			Level.AddStartHandler(this);
			Level.AddResetable(this);
			Level.PowerupSpawners.Add(this);
		}

		private void OnDisable()
		{
			Level.RemoveStartHandler(this);
			Level.RemoveResetable(this);
			Level.PowerupSpawners.Remove(this);
		}

		/// <summary>
		/// Creates at most one spawn effect per point. The effect sits at the point's local origin
		/// and starts inactive.
		/// </summary>
		private void EnsureSpawnAnimations()
		{
			foreach (var spawn in spawns)
			{
				if (spawn.Effect != null)
					continue;

				spawn.Effect = Instantiate(Game.GlobalResources.ItemSpawnEffect);
				spawn.Effect.transform.SetParent(spawn.Transform);
				spawn.Effect.transform.localPosition = Vector3.zero;

				spawn.Effect.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Unsubscribes first, then finds the slot holding this item and empties it.
		/// </summary>
		private void Powerup_PickedUp(PowerupItem powerup)
		{
			powerup.PickedUp -= Powerup_PickedUp;

			SpawnPoint spawn = spawns.First(x => x.Powerup == powerup);
			spawn.Powerup = null;
		}

		/// <summary>
		/// Example in Normal mode with SpawnDelay 3: the cycle waits 1.5 s, spawns, and the item
		/// appears at 3 s after its 1.5 s effect. With a fixed interval of 15 it waits 13.5 s each
		/// time, so items appear every 15 s. A random interval waits between 7.5 and 15 s and does
		/// not subtract the effect time. SpawnImmediately skips the first delay completely.
		/// </summary>
		private IEnumerator SpawnCycle()
		{
			float effectDuration = 0.0f;
			if (SpawnMethod == PowerupSpawnMethod.Normal || SpawnMethod == PowerupSpawnMethod.StaticBubbles)
			{
				effectDuration = EffectSpawnDelay;
			}

			if (SpawnImmediately)
			{
				SpawnRandom();
			}
			else
			{
				yield return new WaitForSeconds(Mathf.Max(0.0f, SpawnDelay - effectDuration));
				SpawnRandom();
			}

			while (true)
			{
				if (RandomizeInterval)
				{
					yield return new WaitForSeconds(SpawnInterval * UnityEngine.Random.Range(0.5f, 1.0f));
				}
				else
				{
					yield return new WaitForSeconds(Mathf.Max(0.0f, SpawnInterval - effectDuration));
				}

				SpawnRandom();
			}
		}

		private void OnDrawGizmos()
		{
			Gizmos.color = Color.green;
			for (int i = 0; i < transform.childCount; i++)
			{
				Gizmos.DrawSphere(transform.GetChild(i).position, 0.2f);
			}
		}
	}
}
