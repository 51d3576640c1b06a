// Plain stand-ins for Unity's UnityEngine.EventSystems: the enabled EventSystem is the current one; it keeps the
// selected object and sends OnDeselect and OnSelect to the handlers on the objects that lose and gain the selection.
// Submit and navigation come from the input module beside it (InControl's InControlInputModule).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.EventSystems
{
    public interface ISelectHandler
    {
        void OnSelect(BaseEventData eventData);
    }

    public interface IDeselectHandler
    {
        void OnDeselect(BaseEventData eventData);
    }

    public interface ISubmitHandler
    {
        void OnSubmit(BaseEventData eventData);
    }

    public class BaseEventData
    {
    }

    public class AxisEventData : BaseEventData
    {
    }

    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
    }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; private set; }

        public bool sendNavigationEvents = true;

        public GameObject currentSelectedGameObject { get; private set; }

        private void OnEnable()
        {
            current = this;
        }

        private void OnDisable()
        {
            if (current == this)
                current = null;
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            if (selected == currentSelectedGameObject)
                return;
            var data = new BaseEventData();
            foreach (IDeselectHandler handler in Handlers<IDeselectHandler>(currentSelectedGameObject))
                handler.OnDeselect(data);
            currentSelectedGameObject = selected;
            foreach (ISelectHandler handler in Handlers<ISelectHandler>(selected))
                handler.OnSelect(data);
        }

        /// <summary>The handlers on an object that hear events: enabled ones on an active object.</summary>
        private static IEnumerable<T> Handlers<T>(GameObject go)
        {
            return go == null ? Enumerable.Empty<T>() : go.GetComponents<T>().Where(h => !(h is Behaviour b) || b.isActiveAndEnabled);
        }
    }
}
