/*
 * When the tile is destroyed and a Level exists, a treasure may be spawned. This happens only when
 * the static TilesUntilNextTreasure counter is zero or below. The treasure is picked by weight,
 * either from the level's custom spawn list when that list is enabled or from the unlocked entries
 * of the global spawn list. Whether or not a treasure spawns, the static TileDestroyed event is
 * then raised.
 */
using UnityEngine;
using System;
using System.Linq;
using Staple;

namespace WandWars
{
	public class DestructibleTreasureTile : DestructibleTile
	{
		/// <summary>
		/// Shared by every treasure tile; treasure spawns only while it is at or below zero, and
		/// nothing in this class changes it.
		/// </summary>
		public static int TilesUntilNextTreasure;
		public static event Action<DestructibleTreasureTile> TileDestroyed;

		protected override void OnTileDestroyed(GameObject damageSource) {
			base.OnTileDestroyed(damageSource);

			var level = Level.Instance;
			if (level != null && TilesUntilNextTreasure <= 0) {
				WeightedItem treasure;

				if (level.EnableCustomSpawnList) {
					treasure = level.CustomSpawnList.FilterItems().PickWeighted();
				}
				else {
					var globalSpawnList = Game.GlobalResources.SpawnList.Where(x => !x.Locked);
					treasure = Staple.RandomUtility.PickWeighted(globalSpawnList.FilterItems());
				}

				// The treasure is chosen at once, but the chest bubble and the item instance are
				// created 0.1 seconds later at the tile's Center.
				this.ExecuteAfter(0.1f, delegate {
					var bubble = Staple.Scene.InstantiateInScene<ItemBubble>(Game.GlobalResources.TreasureChestPrefab, Center, Quaternion.identity);
					bubble.SetItem(Instantiate(treasure.Prefab).gameObject);
				});
			}

			if (TileDestroyed != null) {
				TileDestroyed(this);
			}
		}

		void OnDrawGizmos() {
			Gizmos.color = Color.magenta;
			Gizmos.DrawSphere(Center, NeighbourDeathCriticalHitChance);
		}
	}
}
