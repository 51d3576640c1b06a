// Replacement of InControl's TwoAxisInputControl: a stick's or pad's direction; its horizontal axis, with
// left and right as controls of their own, is what the game reads.
using UnityEngine;

namespace InControl
{
    public class TwoAxisInputControl
    {
        public readonly OneAxisInputControl Left = new OneAxisInputControl();
        public readonly OneAxisInputControl Right = new OneAxisInputControl();

        public float X { get; private set; }

        internal void CommitWithAxis(float x)
        {
            X = x;
            Left.CommitWithValue(Mathf.Max(0f, -x));
            Right.CommitWithValue(Mathf.Max(0f, x));
        }
    }
}
