// Plain stand-in for Unity's Rect: an axis-aligned rectangle by its corner and size.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Rect
    {
        [SerializeField] private float _x, _y, _width, _height;

        public Rect(float x, float y, float width, float height)
        {
            _x = x;
            _y = y;
            _width = width;
            _height = height;
        }

        public Rect(Rect source) : this(source._x, source._y, source._width, source._height) { }

        public float x { get { return _x; } set { _x = value; } }
        public float y { get { return _y; } set { _y = value; } }
        public float width { get { return _width; } set { _width = value; } }
        public float height { get { return _height; } set { _height = value; } }

        /// <summary>
        /// Unity's xMin is x and xMax is x + width, likewise for y; here they are ordered, so
        /// negative sizes work: Rect(10, 0, -4, 2) contains (8, 1), unlike in Unity.
        /// </summary>
        public float xMin { get { return Mathf.Min(_x, _x + _width); } }
        public float xMax { get { return Mathf.Max(_x, _x + _width); } }
        public float yMin { get { return Mathf.Min(_y, _y + _height); } }
        public float yMax { get { return Mathf.Max(_y, _y + _height); } }

        public Vector2 position
        {
            get { return new Vector2(_x, _y); }
            set { _x = value.x; _y = value.y; }
        }

        public Vector2 size
        {
            get { return new Vector2(_width, _height); }
            set { _width = value.x; _height = value.y; }
        }

        public Vector2 center
        {
            get { return new Vector2(_x + _width / 2f, _y + _height / 2f); }
            set { _x = value.x - _width / 2f; _y = value.y - _height / 2f; }
        }

        public bool Contains(Vector2 point)
        {
            return point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;
        }

        public bool Contains(Vector3 point)
        {
            return Contains((Vector2)point);
        }

        public bool Overlaps(Rect other)
        {
            return other.xMax > xMin && other.xMin < xMax && other.yMax > yMin && other.yMin < yMax;
        }
    }
}
