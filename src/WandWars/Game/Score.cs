/*
 * Holds an integer value with a maximum and raises PropertyChanged with itself whenever either is
 * set through its property. The two-argument constructor writes the fields directly, so it raises
 * nothing.
 */
using System;
using UnityEngine;

namespace WandWars
{
    public class Score
    {
        [SerializeField] protected int _value;
        [SerializeField] protected int _max;

        public int Value { get { return _value; } set { _value = value; OnPropertyChanged(); } }
        public int Max { get { return _max; } set { _max = value; OnPropertyChanged(); } }
        /// <summary>
        /// True once the value reaches or passes the max, for example 3 of 3 or 4 of 3.
        /// </summary>
        public bool IsAtMax { get { return _value >= _max; } }

        public event Action<Score> PropertyChanged;

        public Score() { }

        public Score(int numerator, int denominator)
        {
            _value = numerator;
            _max = denominator;
        }

        protected void OnPropertyChanged()
        {
            if (PropertyChanged != null) PropertyChanged(this);
        }

        /// <summary>
        /// Lets a Score stand wherever an int is expected, yielding Value.
        /// </summary>
        public static implicit operator int(Score value)
        {
            return value.Value;
        }
    }
}
