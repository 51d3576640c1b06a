/*
 * Spawns an egg at the spawner's position. A rotten-egg spawner keeps the new egg inactive, and so
 * out of Egg.All, until RottenEggDelay seconds have passed.
 */
using UnityEngine;
using Staple;
using System;

namespace WandWars
{
	public class EggSpawner
	: MonoBehaviour
	{
		public enum EggType
		{
			Egg,
			RottenEgg
		}

		public EggType Type;
		public GameObject EggPrefab;
		public float RottenEggDelay = 5;
	
		public Egg SpawnEgg() {
			var egg = (Scene.InstantiateInScene(EggPrefab, transform.position, Quaternion.identity) as GameObject).GetComponent<Egg>();

			if (Type == EggType.RottenEgg) {
				egg.gameObject.SetActive(false);

				this.ExecuteAfter(RottenEggDelay, delegate {
					egg.gameObject.SetActive(true);
				});
			}

			return egg;
		}
	}
}
