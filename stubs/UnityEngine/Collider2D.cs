// Plain stand-ins for Unity's 2D colliders: a circle or a box on the object's transform (offset, size and radius
// scaled by the transform, the box turned with it), with the physics material it bounces with. Physics2D answers its
// queries, finds contacts and pushes bodies out of solid colliders from these shapes.
using System;

namespace UnityEngine
{
    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;
        public PhysicsMaterial2D sharedMaterial;

        public Rigidbody2D attachedRigidbody { get { return GetComponentInParent<Rigidbody2D>(); } }

        internal abstract Shape2D Shape();
    }

    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;

        internal override Shape2D Shape()
        {
            Vector3 scale = transform.lossyScale;
            return new Shape2D
            {
                center = transform.TransformPoint(offset),
                half = new Vector2(Mathf.Abs(size.x * scale.x), Mathf.Abs(size.y * scale.y)) / 2f,
                axisX = ((Vector2)(transform.rotation * Vector3.right)).normalized,
                axisY = ((Vector2)(transform.rotation * Vector3.up)).normalized
            };
        }
    }

    public sealed class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        internal override Shape2D Shape()
        {
            Vector3 scale = transform.lossyScale;
            return new Shape2D { circle = true, center = transform.TransformPoint(offset), radius = radius * Mathf.Max(Mathf.Abs(scale.x), Mathf.Abs(scale.y)) };
        }
    }

    /// <summary>A collider's shape in the world: a circle, or a box by its centre, half size and axes.</summary>
    internal struct Shape2D
    {
        public bool circle;
        public Vector2 center, half, axisX, axisY;
        public float radius;

        /// <summary>The point of the shape (inside or on it) nearest to p.</summary>
        public Vector2 ClosestPoint(Vector2 p)
        {
            Vector2 d = p - center;
            if (circle)
                return d.magnitude <= radius ? p : center + d.normalized * radius;
            return center + axisX * Mathf.Clamp(Vector2.Dot(d, axisX), -half.x, half.x) + axisY * Mathf.Clamp(Vector2.Dot(d, axisY), -half.y, half.y);
        }

        public bool Contains(Vector2 p)
        {
            return (ClosestPoint(p) - p).sqrMagnitude < 1e-10f;
        }

        public bool Overlaps(Shape2D other)
        {
            if (circle)
                return (other.ClosestPoint(center) - center).magnitude < radius;
            if (other.circle)
                return other.Overlaps(this);
            foreach (Vector2 axis in new[] { axisX, axisY, other.axisX, other.axisY })
                if (Mathf.Abs(Vector2.Dot(other.center - center, axis)) >= Extent(axis) + other.Extent(axis))
                    return false;
            return true;
        }

        /// <summary>How far this shape is into the other, and the unit normal (from the other towards this) along which
        /// it comes out: a circle away from the other's nearest point or centre, a box (or a circle whose centre is in a box)
        /// along the axis of least overlap. False when they do not overlap.</summary>
        public bool Penetration(Shape2D other, out Vector2 normal, out float depth)
        {
            if (!circle && other.circle)
            {
                bool overlaps = other.Penetration(this, out normal, out depth);
                normal = -normal;
                return overlaps;
            }
            Vector2 d = center - other.center;
            if (circle && other.circle)
            {
                normal = d.sqrMagnitude > 1e-12f ? d.normalized : Vector2.up;
                depth = radius + other.radius - d.magnitude;
            }
            else if (circle && !other.Contains(center))
            {
                Vector2 outward = center - other.ClosestPoint(center);
                normal = outward.normalized;
                depth = radius - outward.magnitude;
            }
            else
            {
                normal = Vector2.up;
                depth = float.PositiveInfinity;
                foreach (Vector2 axis in circle ? new[] { other.axisX, other.axisY } : new[] { axisX, axisY, other.axisX, other.axisY })
                {
                    float along = Vector2.Dot(d, axis), overlap = (circle ? radius : Extent(axis)) + other.Extent(axis) - Mathf.Abs(along);
                    if (overlap < depth)
                    {
                        depth = overlap;
                        normal = along < 0f ? -axis : axis;
                    }
                }
            }
            return depth > 0f;
        }

        private float Extent(Vector2 axis)
        {
            return half.x * Mathf.Abs(Vector2.Dot(axisX, axis)) + half.y * Mathf.Abs(Vector2.Dot(axisY, axis));
        }

        /// <summary>Where a ray from origin along the unit direction first meets the shape, within maxDistance;
        /// a ray that starts inside meets it at once, its normal against the ray.</summary>
        public bool Raycast(Vector2 origin, Vector2 direction, float maxDistance, out float distance, out Vector2 normal)
        {
            distance = 0f;
            normal = -direction;
            if (Contains(origin))
                return true;
            Vector2 d = origin - center;
            if (circle)
            {
                float b = Vector2.Dot(d, direction), c = d.sqrMagnitude - radius * radius, disc = b * b - c;
                distance = -b - Mathf.Sqrt(Mathf.Max(disc, 0f));
                normal = (origin + direction * distance - center).normalized;
                return disc >= 0f && distance >= 0f && distance <= maxDistance;
            }
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            Vector2[] axes = { axisX, axisY };
            float[] halves = { half.x, half.y };
            for (int i = 0; i < 2; i++)
            {
                float o = Vector2.Dot(d, axes[i]), v = Vector2.Dot(direction, axes[i]);
                if (Mathf.Abs(v) < 1e-9f)
                {
                    if (Mathf.Abs(o) > halves[i])
                        return false;
                    continue;
                }
                float t1 = (-halves[i] - o) / v, t2 = (halves[i] - o) / v;
                if (Mathf.Min(t1, t2) > near)
                {
                    near = Mathf.Min(t1, t2);
                    normal = axes[i] * -Mathf.Sign(v);
                }
                far = Mathf.Min(far, Mathf.Max(t1, t2));
            }
            distance = near;
            return near <= far && near >= 0f && near <= maxDistance;
        }
    }
}
