/*
 * Moves this object smoothly toward the target's position plus Offset each frame. Optionally, it
 * circles around that point at CirclingRadius.
 */
using UnityEngine;

namespace WandWars
{
    public class TransformFollowerSmooth : MonoBehaviour
    {
        public Transform Target;
        public Vector3 Offset;

        public float SmoothDamp = 0.9f;
        public float MaxSpeed = 10;

        public bool CircleAround;
        public float CirclingRadius = 1.5f;
        public float CirclingSpeed = 10;

        Vector2 velocity;

        float currentRotation;

        void Update()
        {
            if (Target != null)
            {
                var pos = Target.transform.position + Offset;

                if (CircleAround)
                {
                    // The angle wraps within 0 to 360 degrees; at 10 degrees per second, a full
                    // circle takes 36 s.
                    currentRotation = Mathf.Repeat(currentRotation + CirclingSpeed * Time.deltaTime, 360);
                    pos += Quaternion.AngleAxis(currentRotation, Vector3.forward) * Vector3.up * CirclingRadius;
                }

                // Smoothing runs in 2D, and assigning the Vector2 result sets this object's z to
                // 0; MaxSpeed caps how fast it moves.
                transform.position = Vector2.SmoothDamp(transform.position, pos, ref velocity, SmoothDamp, MaxSpeed);
            }
        }
    }
}
