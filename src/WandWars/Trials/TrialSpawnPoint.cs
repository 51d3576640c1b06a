/*
 * A spawn point that sits in TrialSpawner's shared static list only while it is enabled.
 */
using System.Collections.Generic;
using UnityEngine;

namespace WandWars
{
	public class TrialSpawnPoint : PlayerSpawnPoint
	{
		private void OnEnable()
		{
			TrialSpawner.TrialSpawnPoints.Add(this);
		}

		private void OnDisable()
		{
			TrialSpawner.TrialSpawnPoints.Remove(this);
		}
	}
}
