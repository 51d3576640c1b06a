// Plain stand-in for Unity's RectTransform: a Transform with a size and a pivot. Its anchors are Unity's default,
// the centre of the parent, so the anchored position is the local position measured from the parent's centre.
namespace UnityEngine
{
    public class RectTransform : Transform
    {
        public Vector2 sizeDelta = new Vector2(100f, 100f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);

        protected RectTransform() { }

        public Rect rect
        {
            get { return new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y); }
        }

        public Vector2 anchoredPosition
        {
            // Anchors are always the parent's centre here; Unity lets anchorMin and anchorMax move
            // them.
            get { return (Vector2)localPosition - ParentCentre; }
            set { localPosition = new Vector3(value.x + ParentCentre.x, value.y + ParentCentre.y, localPosition.z); }
        }

        public Vector3 anchoredPosition3D
        {
            get { return new Vector3(anchoredPosition.x, anchoredPosition.y, localPosition.z); }
            set { localPosition = new Vector3(value.x + ParentCentre.x, value.y + ParentCentre.y, value.z); }
        }

        private Vector2 ParentCentre
        {
            get { return parent is RectTransform p ? p.rect.center : Vector2.zero; }
        }
    }
}
