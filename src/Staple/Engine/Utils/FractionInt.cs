/*
 * Integer value with a max. Setting either one raises PropertyChanged with the property's name and
 * its value before the change. Clamping to 0..max applies only when enabled, and the parameterless
 * constructor leaves it off.
 */
using System;
using UnityEngine;

namespace Staple
{
    [Serializable]
    public class FractionInt
    {
        /// <summary>
        /// Raised when either Value or MaxValue changes using properties
        /// </summary>
        public event Action<String, int> PropertyChanged;

   
        [SerializeField] protected int _value;
        [SerializeField] protected int _max;
        [SerializeField] protected bool _clamp;

        public FractionInt() {}

        public FractionInt(int numerator, int denominator, bool clamp = true)
        {
            _value = numerator;
            _max = denominator;
            _clamp = clamp;
        }

        public virtual int Value
        {
            get
            {
                return _value;
            }
            set
            {
                int oldValue = _value;
                // Without clamping any int is stored, including negatives and values above the
                // max.
                _value = _clamp ? Mathf.Clamp(value, 0, _max) : value;
                OnPropertyChanged("Value", oldValue);
            }
        }

        public int Max
        {
            get
            {
                return _max;
            }
            set
            {
                int oldValue = _max;
                // Lowering the max does not re-clamp the current value, so Value can stay above
                // Max.
                _max = value;
                OnPropertyChanged("Max", oldValue);
            }
        }

        public bool IsAtMax
        {
            get
            {
                // Also true when the value is above the max, which can happen when clamping is off
                // or after Max is lowered.
                return _value >= _max;
            }
        }

        protected void OnPropertyChanged(string propertyName, int oldValue)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(propertyName, oldValue);
            }
        }

        // Allow to implicitly convert from a FractionInt to a int
        public static implicit operator int(FractionInt value)
        {
            return value.Value;
        }    
	}
}
