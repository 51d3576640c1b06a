// Replacement of InControl's InControlInputModule: the component a scene puts beside its EventSystem, through which
// the menus hear the device in use. Each frame, while the current EventSystem sends navigation events, Action1
// pressed submits the selected object (ISubmitHandler.OnSubmit); else a direction pressed (stick or d-pad) moves the
// selection from the selected Selectable to the nearest interactable one that way (OnDeselect and OnSelect follow).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace InControl
{
    public class InControlInputModule : MonoBehaviour
    {
        private void Update()
        {
            EventSystem eventSystem = EventSystem.current;
            if (eventSystem == null || !eventSystem.sendNavigationEvents || eventSystem.currentSelectedGameObject == null)
                return;
            InputDevice device = InputManager.ActiveDevice;
            GameObject selected = eventSystem.currentSelectedGameObject;
            if (device.Action1.WasPressed)
            {
                var data = new BaseEventData();
                foreach (ISubmitHandler handler in Handlers<ISubmitHandler>(selected))
                    handler.OnSubmit(data);
                return;
            }
            TwoAxisInputControl direction = device.Direction;
            Vector2 move = direction.Up.WasPressed ? Vector2.up
                : direction.Down.WasPressed ? Vector2.down
                : direction.Left.WasPressed ? Vector2.left
                : direction.Right.WasPressed ? Vector2.right : Vector2.zero;
            Selectable from = Handlers<Selectable>(selected).FirstOrDefault();
            Selectable next = move != Vector2.zero && from != null ? FindSelectable(from, move) : null;
            if (next != null)
                eventSystem.SetSelectedGameObject(next.gameObject);
        }

        /// <summary>The interactable Selectable on an active object that is furthest along the direction for its distance
        /// (the one nearest to the line that way), as the engine's automatic navigation finds it.</summary>
        private static Selectable FindSelectable(Selectable from, Vector2 direction)
        {
            Vector2 position = from.transform.position;
            Selectable best = null;
            float bestScore = float.NegativeInfinity;
            foreach (Selectable selectable in Object.FindObjectsOfType<Selectable>())
            {
                if (selectable == from || !selectable.isActiveAndEnabled || !selectable.interactable)
                    continue;
                Vector2 toward = (Vector2)selectable.transform.position - position;
                float along = Vector2.Dot(direction, toward);
                if (along <= 0f)
                    continue;
                float score = along / toward.sqrMagnitude;
                if (score > bestScore)
                {
                    bestScore = score;
                    best = selectable;
                }
            }
            return best;
        }

        /// <summary>The components of an object that hear events: enabled ones on an active object.</summary>
        private static IEnumerable<T> Handlers<T>(GameObject go)
        {
            return go.GetComponents<T>().Where(h => !(h is Behaviour b) || b.isActiveAndEnabled);
        }
    }
}
