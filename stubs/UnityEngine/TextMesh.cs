// Plain stand-in for Unity's TextMesh: it keeps its text; nothing is drawn.
namespace UnityEngine
{
    public sealed class TextMesh : Component
    {
        public string text = "";
    }
}
