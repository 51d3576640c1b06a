// Replacement of InControl's InputControl: one control of a device (a button, or one direction of a stick or
// pad). Its device feeds it this frame's state, and the committed state is what the game reads.
namespace InControl
{
    public class InputControl : OneAxisInputControl
    {
        private float pendingValue;

        internal readonly string Handle;
        internal readonly InputControlType Target;

        internal InputControl(string handle, InputControlType target)
        {
            Handle = handle;
            Target = target;
        }

        /// <summary>Of several updates in one frame the strongest counts (a control fed by two keys is down if either is).</summary>
        internal void UpdateWithValue(float value)
        {
            if (value > pendingValue)
                pendingValue = value;
        }

        internal void Commit()
        {
            CommitWithValue(pendingValue);
            pendingValue = 0f;
        }
    }
}
