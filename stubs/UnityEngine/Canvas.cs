// Plain stand-ins for Unity's Canvas, CanvasGroup and CanvasRenderer: nothing is drawn; they keep what the code sets.
namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
    }

    public sealed class CanvasRenderer : Component
    {
        [System.NonSerialized] internal Color color = Color.white;

        public void SetColor(Color color) { this.color = color; }
    }
}
