// Replacement of InControl's TwoAxisInputControl: a stick's or pad's direction; its axes, with left, right, up and
// down as controls of their own (the game reads the horizontal one; the input module all four).
using UnityEngine;

namespace InControl
{
    public class TwoAxisInputControl
    {
        public readonly OneAxisInputControl Left = new OneAxisInputControl();
        public readonly OneAxisInputControl Right = new OneAxisInputControl();
        public readonly OneAxisInputControl Up = new OneAxisInputControl();
        public readonly OneAxisInputControl Down = new OneAxisInputControl();

        public float X { get; private set; }
        public float Y { get; private set; }

        internal void CommitWithAxes(float x, float y)
        {
            X = x;
            Y = y;
            Left.CommitWithValue(Mathf.Max(0f, -x));
            Right.CommitWithValue(Mathf.Max(0f, x));
            Up.CommitWithValue(Mathf.Max(0f, y));
            Down.CommitWithValue(Mathf.Max(0f, -y));
        }
    }
}
