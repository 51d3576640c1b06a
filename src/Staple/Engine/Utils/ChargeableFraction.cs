/*
 * Integer fraction paired with a float Charge. When Charge reaches its max, it is reduced by that
 * max and the rounded max is added to Value. The Charge setter moves the handler to the new
 * object.
 */
using System;
using UnityEngine;

namespace Staple 
{
    /// <summary>
    /// Fraction that can charge (dividing up the remainder into whole number) when
    /// you hit the max
    /// </summary>
    [Serializable]
    public class ChargeableFraction : FractionInt
    {
        private FractionFloat _charge = new FractionFloat(0, 1);

        public ChargeableFraction()
        {
            _charge.ReachedMax += OnReachedMax;
        }

        public ChargeableFraction(int numerator, int denominator) : base(numerator, denominator)
        {
            _charge.ReachedMax += OnReachedMax;
        }

        public FractionFloat Charge
        {
            get
            {
                return _charge;
            }
            set
            {
                _charge.ReachedMax -= OnReachedMax;
                _charge = value;
                _charge.ReachedMax += OnReachedMax;
            }
        }

        private void OnReachedMax()
        {
            // With the default clamped Charge of max 1, setting 1.3 is clamped to 1, reset here to
            // 0, and Value rises by 1.
            Charge.Value = Charge.Value - Charge.Max;
            Value += Mathf.RoundToInt(Charge.Max);
        }    
    }
}
