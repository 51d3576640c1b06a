/*
 * Float value with a max. Every property set raises PropertyChanged, and reaching the max raises
 * ReachedMax. Value never goes below 0 and is capped at the max only when clamping is on; the
 * parameterless constructor leaves clamping off.
 */
using System;
using UnityEngine;

namespace Staple
{
    [Serializable]
    public class FractionFloat
    {
        /// <summary>
        /// Raised when either Value or MaxValue changes using properties
        /// </summary>
        public event Action<float, float> PropertyChanged;
        public event Action ReachedMax;
   
        [SerializeField] private float _value;
        [SerializeField] private float _max;
        [SerializeField] private bool _clamp;

        public FractionFloat() {}

        public FractionFloat(float numerator, float denominator, bool clamp = true)
        {
            _value = numerator;
            _max = denominator;
            _clamp = clamp;
        }

        public float Value
        {
            get
            {
                return _value;
            }
            set
            {
                float oldValue = _value;
                // Negative input always becomes 0; without clamping the upper bound is infinity.
                _value = Mathf.Clamp(value, 0, _clamp ? _max : Mathf.Infinity);
                CheckMax(oldValue, _value);
                OnPropertyChanged(_value, _max);
            }
        }

        public float Max
        {
            get
            {
                return _max;
            }
            set
            {
                _max = value;
                // Fires whenever the new max is at or below the value, even if neither one
                // changed, and the value is not re-clamped.
                if (_value >= _max && ReachedMax != null)
                {
                    ReachedMax();
                }
                OnPropertyChanged(_value, _max);
            }
        }

        public bool IsAtMax
        {
            get
            {
                return _value >= _max;
            }
        }

        public float Normalized
        {
            get
            {
                // A zero value returns 0 without dividing; 3 out of 4 gives 0.75.
                return (_value != 0) ? _value / _max : 0;
            }
        }

        public void SetToMax()
        {
            Value = Max;
        }

        protected void OnPropertyChanged(float value, float max)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(value, max);
            }
        }

        protected void CheckMax(float oldValue, float newValue)
        {
            // Fires only when the value actually changed, so setting an already full fraction to
            // its max again raises nothing.
            if (oldValue != newValue && (_value >= _max) && ReachedMax != null)
            {
                ReachedMax();
            }
        }

        // Allow to implicitly convert from a FractionFloat to a float
        public static implicit operator float(FractionFloat fraction)
        {
            return fraction.Value;
        }    
	}
}
