/*
 * Checks a fraction whose partial charge rolls into its whole value, and one clamped between zero
 * and its max.
 */
using Staple;
using Xunit;

namespace WandWars.Tests
{
    public class StapleFractionTests
    {
        [Fact]
        public void ChargeReachingItsMaxAddsOneWholeValueAndStartsAgain()
        {
            var fraction = new ChargeableFraction(0, 3);
            fraction.Charge.Value = 0.6f;
            Assert.Equal(0, fraction.Value);

            // 0.6 plus 0.6 is 1.2, past a full charge: the value goes to 1 and the charge restarts
            // at 0, with the 0.2 over dropped.
            fraction.Charge.Value += 0.6f;

            Assert.Equal(1, fraction.Value);
            Assert.Equal(0f, fraction.Charge.Value);
        }

        [Fact]
        public void ClampedValueStaysWithinZeroAndMax()
        {
            var fraction = new FractionInt(1, 3);
            fraction.Value = 10;
            Assert.Equal(3, fraction.Value);
            Assert.True(fraction.IsAtMax);
            fraction.Value = -2;
            Assert.Equal(0, (int)fraction);
        }
    }
}
