/*
 * Checks weighted picking: draws follow the items' chances, and an item without chance is never
 * drawn.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace WandWars.Tests
{
    public class StapleUtilityTests
    {
        [Fact]
        public void WeightedPickFollowsTheItemsChancesAndNeverPicksAnItemWithoutChance()
        {
            var spawnList = new List<WeightedItem>
            {
                new WeightedItem { Name = "fireball", Chance = 0.75f },
                new WeightedItem { Name = "shield", Chance = 0.25f },
                new WeightedItem { Name = "haste", Chance = 0f }
            };

            var picks = Enumerable.Range(0, 4000).Select(i => spawnList.PickWeighted().Name).ToList();

            Assert.DoesNotContain("haste", picks);
            // Fireball holds 0.75 of the total weight, so its share of 4000 draws should land
            // within 0.05 of that.
            Assert.InRange(picks.Count(name => name == "fireball") / 4000f, 0.7f, 0.8f);
        }

        [Fact]
        public void WeightedPickOfItemsWithoutChanceGivesNoItem()
        {
            var spawnList = new[] { new WeightedItem { Name = "haste", Chance = 0f } };

            Assert.Null(spawnList.PickWeighted().Name);
            // With nothing to draw, an item with a null name comes back rather than an exception.
            Assert.Null(new WeightedItem[0].PickWeighted().Name);
        }
    }
}
