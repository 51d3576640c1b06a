/*
 * Trims a weighted spawn list based on the current game state and, in trial mode, rescales each
 * item's chance.
 */
using System.Collections.Generic;
using System.Linq;

namespace WandWars
{
	public static class PowerupSpawnerExtensions
	{
		public static IEnumerable<WeightedItem> FilterItems(this IEnumerable<WeightedItem> items)
		{
			List<string> itemsToFilter = new List<string>();

			// Both flags start true, and only entities with an enabled inventory can clear them.
			// So if no entity has an enabled inventory, haste is filtered out as well.
			bool allHasHaste = true;
			bool allHasShield = true;
			for (int i = 0; i < SingletonBehaviour<EntityTracker>.Instance.Entities.Count; i++)
			{
				GameEntity entity = SingletonBehaviour<EntityTracker>.Instance.Entities[i];
				if (entity.Inventory == null || entity.Inventory.Disabled)
					continue;

				if (!entity.Inventory.PowerupStatus.Contains(PowerupStatus.Haste))
					allHasHaste = false;
				if (!entity.Inventory.PowerupStatus.Contains(PowerupStatus.Shield))
					allHasShield = false;
			}

			if (allHasHaste)
				itemsToFilter.Add("haste");

			// Shield is only filtered in spellstorm mode, while haste is filtered in every mode.
			// Names are matched as exact strings against WeightedItem.Name.
			if (Level.Instance.IsInSpellstormMode)
			{
				for (int i = 0; i < Game.SpellstormResources.BlacklistedItems.Length; i++)
				{
					itemsToFilter.Add(Game.SpellstormResources.BlacklistedItems[i]);
				}

				if (allHasShield)
					itemsToFilter.Add("shield");
			}

			if (Level.Instance.IsInTrialMode &&
				!Level.Instance.IsInSpellstormMode)
			{
				var weightedItems = new List<WeightedItem>();
				foreach (WeightedItem weightedItem in items)
				{
					if (!itemsToFilter.Contains(weightedItem.Name))
					{
						WeightedItem newWeightedItem = weightedItem;
						// Example: with TrialIndex 5 the curve is read at 0.5. A curve value of
						// 0.4 and a Chance of 10 give a new weight of 4.
						newWeightedItem.Chance = weightedItem.ArcadeChanceCurve.Evaluate(ArcadeDirector.Session.TrialIndex / 10.0f) * weightedItem.Chance;
						weightedItems.Add(newWeightedItem);
					}
				}

				return weightedItems;
			}
			else
			{
				// This Where is lazy, so the filter runs when the result is enumerated. The trial
				// branch above returns a list that is already built.
				return items.Where(x => !itemsToFilter.Contains(x.Name));
			}
		}
	}
}
