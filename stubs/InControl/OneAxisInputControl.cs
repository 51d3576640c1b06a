// Replacement of InControl's OneAxisInputControl: a value, pressed when its size is above the threshold, with the
// press and release edges between this frame's and last frame's state.
namespace InControl
{
    public class OneAxisInputControl
    {
        private bool lastState;

        public float StateThreshold;

        public float Value { get; private set; }

        public bool IsPressed { get; private set; }

        public bool WasPressed { get { return IsPressed && !lastState; } }

        public bool WasReleased { get { return !IsPressed && lastState; } }

        /// <summary>Takes this frame's value; last frame's state is kept for the edges.</summary>
        internal void CommitWithValue(float value)
        {
            lastState = IsPressed;
            Value = value;
            IsPressed = System.Math.Abs(value) > StateThreshold;
        }

        public static implicit operator float(OneAxisInputControl control)
        {
            return control.Value;
        }
    }
}
