// Plain stand-ins for Unity's UI layout components: they keep the values that the code sets and LayoutUtility answers
// from them. The layout groups' pass is plain: after each frame's updates a group places its active children one
// after another by their sizes (left to right, top to bottom; a grid in rows of constraintCount), from its own centre.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class CanvasScaler : UIBehaviour
    {
        public float dynamicPixelsPerUnit = 1f;
    }

    public class HorizontalLayoutGroup : UIBehaviour
    {
        private void LateUpdate()
        {
            LayoutUtility.Place(transform, int.MaxValue);
        }
    }

    public class VerticalLayoutGroup : UIBehaviour
    {
        private void LateUpdate()
        {
            LayoutUtility.Place(transform, 1);
        }
    }

    public class GridLayoutGroup : UIBehaviour
    {
        public int constraintCount = 2;

        private void LateUpdate()
        {
            LayoutUtility.Place(transform, Mathf.Max(1, constraintCount));
        }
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

        /// <summary>Places the active children of a group in rows of the given number of columns.</summary>
        internal static void Place(Transform group, int columns)
        {
            int index = 0;
            foreach (Transform child in group)
            {
                if (!child.gameObject.activeSelf)
                    continue;
                Vector2 size = child is RectTransform rect ? rect.sizeDelta : Vector2.one;
                child.localPosition = new Vector3(index % columns * size.x, -(index / columns) * size.y, child.localPosition.z);
                index++;
            }
        }
    }
}
