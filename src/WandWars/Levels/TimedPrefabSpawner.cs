/*
 * A level-wide singleton that spawns random prefabs at random spawn points while enabled, after
 * StartDelay and then at random intervals. It counts live spawns and stops spawning once
 * MaxObjectAtAtime are alive. Each spawn gets a TimedPrefabSpawnable whose Destroyed callback
 * lowers the count. Level start enables it and resets the timer and count, while level reset only
 * disables it.
 */
using UnityEngine;

namespace WandWars
{
	public class TimedPrefabSpawner : SingletonBehaviour<TimedPrefabSpawner>, ILevelResetHandler, ILevelStartHandler
	{
		public bool Enabled = false;

		public GameObject[] Prefabs;

		public GameObject[] SpawnEffectPrefab;
		public Transform[] SpawnPoints;

		public FloatRange SpawnInterval = new FloatRange(2f, 5f);
		public float StartDelay = 5f;

		public int MaxObjectAtAtime = 15;

		private float timeUntilNextSpawn;
		private int numObjects = 0;

		protected override void Awake()
		{
			base.Awake();

			timeUntilNextSpawn = StartDelay;

			// Registration in Awake is paired with removal in OnDestroy, so the level never calls
			// back into a destroyed spawner.
			Level.AddStartHandler(this);
			Level.AddResetable(this);
		}

		private void OnDestroy()
		{
			Level.RemoveStartHandler(this);
			Level.RemoveResetable(this);
		}


		private void Update()
		{
			if (!Enabled)
			{
				return;
			}

			// The timer keeps running down while at the cap. When the count later drops below
			// MaxObjectAtAtime with the timer already at or below zero, a spawn happens on that
			// same frame.
			timeUntilNextSpawn -= SingletonBehaviour<Staple.GameTime>.Instance.DeltaTime(TimeClock.Game);
			if (numObjects < MaxObjectAtAtime)
			{
				if (timeUntilNextSpawn <= 0f)
				{
					Spawn();
					// The next delay is a random value from SpawnInterval, between 2 and 5 seconds
					// by default.
					timeUntilNextSpawn = SpawnInterval.PickRandom();
				}
			}
		}

		public GameObject Spawn()
		{
			return Spawn(SpawnPoints.PickRandom().position);
		}

		/// <summary>
		/// Every spawn goes through this overload, including direct calls with a chosen position,
		/// so all spawns count toward MaxObjectAtAtime.
		/// </summary>
		public GameObject Spawn(Vector3 position)
		{
			var spawnable = Staple.Scene.InstantiateInScene(Prefabs.PickRandom(), position, Quaternion.identity) as GameObject;

			spawnable.AddComponent<TimedPrefabSpawnable>().Destroyed += OnSpawnableDestroyed;
			numObjects++;

			// The spawn effect is placed at the spawned object's actual position after
			// instantiation, not at the requested position.
			Staple.Scene.InstantiateInScene(SpawnEffectPrefab.PickRandom(), spawnable.transform.position, Quaternion.identity);

			return spawnable;
		}

		public void OnLevelStart()
		{
			Enabled = true;
			timeUntilNextSpawn = StartDelay;
			numObjects = 0;
		}

		public void OnLevelReset()
		{
			Enabled = false;
		}

		private void OnSpawnableDestroyed(TimedPrefabSpawnable spawnable)
		{
			// The handler unsubscribes itself before decrementing, so each spawnable lowers the
			// count once.
			spawnable.Destroyed -= OnSpawnableDestroyed;
			numObjects--;
		}
	}
}
