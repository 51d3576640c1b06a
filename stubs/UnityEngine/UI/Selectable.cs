// Plain stand-ins for Unity's Selectable and Button: nothing is drawn, so a state transition shows nothing;
// subclasses override DoStateTransition to show their own states.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        protected enum SelectionState
        {
            Normal,
            Highlighted,
            Pressed,
            Disabled
        }

        public bool interactable = true;

        protected virtual void DoStateTransition(SelectionState state, bool instant) { }
    }

    public class Button : Selectable
    {
    }
}
