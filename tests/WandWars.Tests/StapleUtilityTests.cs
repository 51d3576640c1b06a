using System.Collections.Generic;
using System.Linq;
using UnityEngine;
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
            Assert.InRange(picks.Count(name => name == "fireball") / 4000f, 0.7f, 0.8f);
        }

        [Fact]
        public void WeightedPickOfItemsWithoutChanceGivesNoItem()
        {
            var spawnList = new[] { new WeightedItem { Name = "haste", Chance = 0f } };

            Assert.Null(spawnList.PickWeighted().Name);
            Assert.Null(new WeightedItem[0].PickWeighted().Name);
        }

        [Fact]
        public void RangePicksStayWithinMinAndMaxAndWholeNumberPicksReachBothEnds()
        {
            var numberOfObjectsToEnable = new FloatRange(2, 3);

            var values = Enumerable.Range(0, 200).Select(i => numberOfObjectsToEnable.PickRandom()).ToList();
            var counts = Enumerable.Range(0, 200).Select(i => numberOfObjectsToEnable.PickRandomInt()).Distinct().OrderBy(x => x);

            Assert.All(values, value => Assert.InRange(value, 2f, 3f));
            Assert.Equal(new[] { 2, 3 }, counts);
        }

        [Fact]
        public void RangeLerpGoesFromMinToMaxAndHoldsAtTheEnds()
        {
            var sensorRadius = new FloatRange(3f, 25f);

            Assert.Equal(3f, sensorRadius.Lerp(0f));
            Assert.Equal(14f, sensorRadius.Lerp(0.5f));
            Assert.Equal(25f, sensorRadius.Lerp(1.5f));
        }

        [Fact]
        public void CurvedRangeFollowsItsCurveFromMinToMax()
        {
            var screenShake = new CurvedFloatRange
            {
                Min = 1f,
                Max = 3f,
                Curve = new AnimationCurve(new Keyframe(0f, 0f, 0f, 0f), new Keyframe(0.5f, 0.2f, 0f, 0f), new Keyframe(1f, 1f, 0f, 0f))
            };

            Assert.Equal(1f, screenShake.Evaluate(0f));
            Assert.Equal(1.4f, screenShake.Evaluate(0.5f), 4);
            Assert.Equal(3f, screenShake.Evaluate(1f));
        }
    }
}
