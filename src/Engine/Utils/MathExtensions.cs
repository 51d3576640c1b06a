using UnityEngine;
using WandWars;

// Vector, angle, color, rect and layer mask helpers of Staple; angles are in degrees, counter-clockwise from the x axis.
public static class MathExtensions
{
    public static Vector2 ToVector2(this Vector3 vector)
    {
        // Drops z.
        return new Vector2(vector.x, vector.y);
    }

    public static Vector3 ToVector3(this Vector2 vector)
    {
        return new Vector3(vector.x, vector.y, 0f);
    }

    public static float ToAngle(this Vector2 direction)
    {
        // Gives -180 to 180. The zero vector gives 0.
        return Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
    }

    /// <summary>The rotation about the z axis that turns the x axis onto the direction.</summary>
    public static Quaternion ToZQuaternion(this Vector2 direction)
    {
        return Quaternion.Euler(0f, 0f, direction.ToAngle());
    }

    public static Vector2 Rotate(this Vector2 vector, float degrees)
    {
        float radians = degrees * Mathf.Deg2Rad;
        float cos = Mathf.Cos(radians);
        float sin = Mathf.Sin(radians);
        // Counter-clockwise rotation: (1, 0) turned by 90 gives (0, 1).
        return new Vector2(vector.x * cos - vector.y * sin, vector.x * sin + vector.y * cos);
    }

    /// <summary>The signed angle, in (-180, 180], that turns the vector onto the other.</summary>
    public static float AngleTo(this Vector2 from, Vector2 to)
    {
        // From (1, 0) to (0, -1) gives -90, the shorter way round.
        return Mathf.DeltaAngle(from.ToAngle(), to.ToAngle());
    }

    public static Vector2 NormalizedDirection(this Vector2 direction)
    {
        // A zero vector stays zero.
        return direction.normalized;
    }

    public static Vector3 GetDirection(Vector3 from, Vector3 to)
    {
        // Includes z, unlike GetDirection2D. Equal points give zero.
        return (to - from).normalized;
    }

    public static Vector2 GetDirection2D(this Vector2 from, Vector2 to)
    {
        return (to - from).normalized;
    }

    public static Vector2 GetDirection2D(this Vector3 from, Vector3 to)
    {
        // z is dropped before the difference, so depth gaps don't shorten the 2D direction.
        return from.ToVector2().GetDirection2D(to.ToVector2());
    }

    public static Vector2 GetDirection2D(this Transform from, Transform to)
    {
        return from.position.GetDirection2D(to.position);
    }

    public static Vector2 GetDirection2D(this Transform from, Vector3 to)
    {
        return from.position.GetDirection2D(to);
    }

    public static float Distance2D(this Transform from, Transform to)
    {
        return from.Distance2D(to.position);
    }

    public static float Distance2D(this Transform from, Vector3 to)
    {
        // Ignores z.
        return Vector2.Distance(from.position.ToVector2(), to.ToVector2());
    }

    /// <summary>The position moved, as little as it takes, to within the camera's view (its z kept).</summary>
    public static Vector3 ClampToViewPort2D(this Vector3 position, Camera camera)
    {
        Vector3 viewport = camera.WorldToViewportPoint(position);
        // Keeps the viewport depth so the clamped point lies on the same plane from the camera.
        Vector3 clamped = camera.ViewportToWorldPoint(new Vector3(Mathf.Clamp01(viewport.x), Mathf.Clamp01(viewport.y), viewport.z));
        return new Vector3(clamped.x, clamped.y, position.z);
    }

    public static bool Contains(this LayerMask mask, int layer)
    {
        // Layer 0 to 31: layer 8 tests bit 256.
        return (mask & (1 << layer)) != 0;
    }

    public static Color Alpha(this Color color, float alpha)
    {
        return new Color(color.r, color.g, color.b, alpha);
    }

    public static Color Clear(this Color color)
    {
        return color.Alpha(0f);
    }

    /// <summary>Each channel moved towards the target's by at most maxDelta.</summary>
    public static Color MoveTowardsColor(this Color color, Color target, float maxDelta)
    {
        // Channels move independently, so they can reach the target on different frames.
        return new Color(Mathf.MoveTowards(color.r, target.r, maxDelta), Mathf.MoveTowards(color.g, target.g, maxDelta),
            Mathf.MoveTowards(color.b, target.b, maxDelta), Mathf.MoveTowards(color.a, target.a, maxDelta));
    }

    /// <summary>"#RRGGBBAA", as rich text's color tags take it.</summary>
    public static string ToHex(this Color color)
    {
        return "#" + ToHexByte(color.r) + ToHexByte(color.g) + ToHexByte(color.b) + ToHexByte(color.a);
    }

    private static string ToHexByte(float channel)
    {
        // Clamped so HDR values over 1 give FF. 0.5 gives 127.5, which rounds to even 128, "80".
        return Mathf.RoundToInt(Mathf.Clamp01(channel) * 255f).ToString("X2");
    }

    /// <summary>
    /// Rect y grows upward here, so yMax is the top. BottomLeft and any other value fall to
    /// default.
    /// </summary>
    public static Vector2 Corner(this Rect rect, BoxCorner corner)
    {
        switch (corner)
        {
            case BoxCorner.TopLeft:
                return new Vector2(rect.xMin, rect.yMax);
            case BoxCorner.TopRight:
                return new Vector2(rect.xMax, rect.yMax);
            case BoxCorner.BottomRight:
                return new Vector2(rect.xMax, rect.yMin);
            default:
                return new Vector2(rect.xMin, rect.yMin);
        }
    }

    /// <summary>The world coordinate rounded to the nearest screen pixel of the orthographic camera.</summary>
    public static float RoundToNearestPixel(this float value, Camera camera)
    {
        // orthographicSize is half the view height in world units. Size 1.8 over 360 pixels gives
        // 0.01 units per pixel, so 0.123 becomes 0.12.
        float unitsPerPixel = 2f * camera.orthographicSize / camera.pixelRect.height;
        return Mathf.Round(value / unitsPerPixel) * unitsPerPixel;
    }
}
