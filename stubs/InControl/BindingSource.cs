// Replacement of InControl's BindingSource: what a player action is bound to, read each frame for its value.
namespace InControl
{
    public abstract class BindingSource
    {
        /// <summary>How far the binding is pressed this frame (0 to 1), reading the given device where it needs one.</summary>
        internal abstract float GetValue(InputDevice inputDevice);
    }
}
