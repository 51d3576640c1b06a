using UnityEngine;

namespace Staple
{
    public static class MathUtils
    {
        /// <summary>The unit vector that points at the given angle, in degrees counter-clockwise from the x axis.</summary>
        public static Vector2 DegToVector2(float degrees)
        {
            float radians = degrees * Mathf.Deg2Rad;
            return new Vector2(Mathf.Cos(radians), Mathf.Sin(radians));
        }
    }
}
