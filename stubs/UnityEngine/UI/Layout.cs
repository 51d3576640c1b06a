// Plain stand-ins for Unity's UI layout components: there is no layout pass; they keep the values that the code
// sets and LayoutUtility answers from them.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class CanvasScaler : UIBehaviour
    {
        public float dynamicPixelsPerUnit = 1f;
    }

    public class HorizontalLayoutGroup : UIBehaviour
    {
    }

    public class VerticalLayoutGroup : UIBehaviour
    {
    }

    public class GridLayoutGroup : UIBehaviour
    {
        public int constraintCount = 2;
    }

    public class LayoutElement : UIBehaviour
    {
        public float minHeight = -1f;
        public float preferredWidth = -1f;
    }

    public static class LayoutUtility
    {
        /// <summary>The minimum height that the rect's layout element asks for; 0 without one.</summary>
        public static float GetMinHeight(RectTransform rect)
        {
            LayoutElement element = rect.GetComponent<LayoutElement>();
            return element != null && element.enabled ? Mathf.Max(0f, element.minHeight) : 0f;
        }
    }
}
