// Plain stand-ins for Unity's renderers and their assets (Renderer, SpriteRenderer, MeshRenderer, TrailRenderer,
// Sprite, Material, Texture): nothing is drawn; they keep what the code sets and answer from it.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FilterMode
    {
        Point,
        Bilinear
    }

    public class Texture : Object
    {
        public FilterMode filterMode = FilterMode.Bilinear;
    }

    public class Sprite : Object
    {
        [SerializeField] internal Vector2 size;
        [SerializeField] internal float pixelsPerUnit = 100f;

        /// <summary>The sprite's area in pixels.</summary>
        public Rect rect { get { return new Rect(0f, 0f, size.x, size.y); } }
    }

    public class Material : Object
    {
        private Dictionary<string, float> floats = new Dictionary<string, float>();
        private Dictionary<string, Color> colors = new Dictionary<string, Color> { { "_Color", Color.white } };
        public Texture mainTexture = new Texture();

        private Material() { }

        internal Material(string name)
        {
            this.name = name;
        }

        public Material(Material source)
        {
            name = source.name;
            floats = new Dictionary<string, float>(source.floats);
            colors = new Dictionary<string, Color>(source.colors);
            mainTexture = source.mainTexture;
        }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        /// <summary>A material has the properties that it was given a value for.</summary>
        public bool HasProperty(string name) { return floats.ContainsKey(name) || colors.ContainsKey(name); }

        public void SetFloat(string name, float value) { floats[name] = value; }
        public void SetColor(string name, Color value) { colors[name] = value; }
        public Color GetColor(string name) { return colors.TryGetValue(name, out Color c) ? c : default(Color); }
    }

    public class Renderer : Component
    {
        private static readonly List<string> sortingLayers = new List<string> { "Default" };

        public bool enabled = true;
        public string sortingLayerName = "Default";
        public int sortingOrder;
        private Material _material;
        [System.NonSerialized] private bool _ownMaterial;

        /// <summary>This renderer's own material: on first use, a copy of the material it was given (or of a default one).</summary>
        public Material material
        {
            get
            {
                if (!_ownMaterial)
                    _material = _material != null ? new Material(_material) : new Material("Default Material");
                _ownMaterial = true;
                return _material;
            }
            set
            {
                _material = value;
                _ownMaterial = false;
            }
        }

        /// <summary>Sorting layers are numbered in the order their names were first used, "Default" first.</summary>
        public int sortingLayerID
        {
            get
            {
                if (!sortingLayers.Contains(sortingLayerName))
                    sortingLayers.Add(sortingLayerName);
                return sortingLayers.IndexOf(sortingLayerName);
            }
            set { sortingLayerName = value >= 0 && value < sortingLayers.Count ? sortingLayers[value] : "Default"; }
        }

        /// <summary>The world box around what it draws, centred on the object.</summary>
        public Bounds bounds
        {
            get { return new Bounds(transform.position, Vector3.Scale(LocalSize, transform.lossyScale)); }
        }

        internal virtual Vector3 LocalSize { get { return Vector3.zero; } }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public bool flipX;

        internal override Vector3 LocalSize
        {
            get { return sprite == null ? Vector3.zero : (Vector3)(sprite.size / sprite.pixelsPerUnit); }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class TrailRenderer : Renderer
    {
        public float time = 5f;
        public float startWidth = 1f;
        public float endWidth = 1f;
    }
}
