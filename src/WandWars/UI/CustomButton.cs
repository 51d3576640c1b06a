using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace WandWars
{
    /// <summary>
    /// This class represents a custom button type with custom visual states. The original Unity button doesn't allow creating another visual state.
    /// </summary>
    public class CustomButton : Button
    {
        public enum State
        {
            Normal,
            Highlighted,
            Pressed,
            Disabled
        };

        /// <summary>
        /// The cast relies on State matching SelectionState's values in the same order.
        /// </summary>
        public void TransitionTo(State selectionState)
        {
            // instant is false, so the transition animates.
            DoStateTransition((SelectionState)selectionState, false);
        }
    }
}
