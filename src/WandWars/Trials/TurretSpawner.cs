/*
 * Places a random number of disabled turrets on registered TurretSpawn points, optionally on
 * Start. A point within 2.5 units of an already chosen point is rejected. Each turret gets a
 * random allowed direction and a random starting spell index.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

namespace WandWars
{
	public class TurretSpawner : MonoBehaviour
	{
		public FloatRange NumberOfTurrets = new FloatRange(4, 6);
		public bool SpawnOnStart = true;
    
		void Start()
		{
			if (SpawnOnStart)
			{
				SpawnTurrets();
			}
		}

		public void SpawnTurrets()
		{
			var amount = NumberOfTurrets.PickRandomInt();
			if (amount > 0)
			{
				// Picks run on a copy, so removing candidates leaves the shared registry intact.
				var spawns = TurretSpawn.Spawns.ToList();
				var pickedPoints = new List<TurretSpawn>();

				// Every candidate is removed whether it is accepted or rejected, so the loop
				// always ends. It may place fewer turrets than the amount chosen when too few
				// points are at least 2.5 units apart.
				while (pickedPoints.Count < amount && spawns.Count > 0)
				{
					var spawn = spawns.PickRandom();

					var shouldSkip = false;
					for (int j = 0; j < pickedPoints.Count; j++)
					{
						if (Vector3.Distance(pickedPoints[j].transform.position, spawn.transform.position) <= 2.5f)
						{
							shouldSkip = true;
							break;
						}
					}

					spawns.Remove(spawn);
					if (!shouldSkip)
					{
						pickedPoints.Add(spawn);

						var turret = Staple.Scene.InstantiateInScene<Turret>(Game.GlobalResources.TurretPrefab, spawn.transform.position, Quaternion.identity);
						// A spawn point with an empty AllowedDirections array cannot supply a
						// direction here.
						turret.SetDirection(spawn.AllowedDirections.PickRandom());
						turret.SetState(Turret.TurretState.Disabled);
						turret.CurrentSpellIndex = Random.Range(0, turret.Spells.Length);
					}
				}
			}
		}
	}
}
