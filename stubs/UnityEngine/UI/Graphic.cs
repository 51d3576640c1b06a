// Plain stand-ins for Unity's UI graphics (Graphic, Image, Text): nothing is drawn; they keep their colour,
// material, sprite and text. Text is laid out as a single line of fixed-width characters, half an em each.
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform), typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        private static Material defaultMaterial;

        public Color color = Color.white;
        private Material _material;
        [System.NonSerialized] private Coroutine _fade;

        public Material material
        {
            get { return _material ?? (defaultMaterial ?? (defaultMaterial = new Material("Default UI Material"))); }
            set { _material = value; }
        }

        public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }
        public CanvasRenderer canvasRenderer { get { return GetComponent<CanvasRenderer>(); } }
        public RectTransform rectTransform { get { return transform as RectTransform; } }

        /// <summary>Fades the alpha of the canvas renderer to the given value over the duration.</summary>
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            if (_fade != null)
                StopCoroutine(_fade);
            _fade = StartCoroutine(Fade(canvasRenderer, alpha, duration, ignoreTimeScale));
        }

        private static IEnumerator Fade(CanvasRenderer renderer, float alpha, float duration, bool ignoreTimeScale)
        {
            float from = renderer.color.a;
            for (float t = 0f; t < duration; t += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime)
            {
                renderer.color.a = Mathf.Lerp(from, alpha, t / duration);
                yield return null;
            }
            renderer.color.a = alpha;
        }
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public float fillAmount = 1f;

        /// <summary>Sizes the rect to the sprite's size in pixels.</summary>
        public void SetNativeSize()
        {
            if (sprite != null)
                rectTransform.sizeDelta = sprite.size;
        }
    }

    public class Text : Graphic
    {
        public string text = "";
        [SerializeField] private int fontSize = 14;

        public TextGenerator cachedTextGenerator { get { return new TextGenerator(text, fontSize); } }

        public TextGenerationSettings GetGenerationSettings(Vector2 extents)
        {
            return new TextGenerationSettings { fontSize = fontSize };
        }
    }
}

namespace UnityEngine
{
    public struct TextGenerationSettings
    {
        internal int fontSize;
    }

    public struct UICharInfo
    {
        public Vector2 cursorPos;
    }

    /// <summary>Lays out a text as one line of fixed-width characters, starting at x = 0.</summary>
    public sealed class TextGenerator
    {
        private readonly string _text;
        private readonly int _fontSize;

        internal TextGenerator(string text, int fontSize)
        {
            _text = text ?? "";
            _fontSize = fontSize;
        }

        public IList<UICharInfo> characters
        {
            get
            {
                var list = new List<UICharInfo>();
                for (int i = 0; i < _text.Length; i++)
                    list.Add(new UICharInfo { cursorPos = new Vector2(i * Advance(_fontSize), 0f) });
                return list;
            }
        }

        public float GetPreferredWidth(string str, TextGenerationSettings settings)
        {
            return str.Length * Advance(settings.fontSize);
        }

        private static float Advance(int fontSize) { return fontSize * 0.5f; }
    }
}
