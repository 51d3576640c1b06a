/*
 * Predicts where a moving ball will travel over a given time and reports that path as a run of
 * square areas an AI can treat as dangerous. Enabling the component registers it with the
 * EntityTracker and disabling removes it, so the tracker only sees active balls.
 * GetDangerExtentsIn casts rays along the ball's velocity, bounces them off barrier colliders, and
 * yields boxes spaced along each straight leg. PredictedPosition is updated as a side effect while
 * that sequence is enumerated.
 */
using System.Collections.Generic;
using UnityEngine;

namespace WandWars
{
    [RequireComponent(typeof(Ball))]
    public class BallDanger : MonoBehaviour, IDanger
    {
        /// <summary>
        /// By default only the barrier layer is set, so the predicted path bounces off barriers and
        /// passes through everything else.
        /// </summary>
        public LayerMask CollisionCheckMask = 1 << UnitySettings.Layers.Barrier; // our collision mask

        private Ball ball;

        /// <summary>
        /// A ball without an owner reports tag 0.
        /// </summary>
        public int SpellTag { get { return ball.Owner == null ? 0 : ball.Owner.SpellTag; } }

        public ISpell Spell { get { return ball; } }

        public Vector2 PredictedPosition { get; private set; }

        /// <summary>
        /// A one-slot buffer reused by every raycast, so each cast keeps at most one hit and
        /// allocates nothing.
        /// </summary>
        private RaycastHit2D[] hits = new RaycastHit2D[1];

        private void Awake()
        {
            ball = GetComponent<Ball>();
        }

        private void OnEnable()
        {
            EntityTracker.Instance.AddDanger(this);
        }

        private void OnDisable()
        {
            EntityTracker.Instance.RemoveDanger(this);
        }

        public IEnumerable<Tuple<Vector2, Vector2>> GetDangerExtentsIn(float time)
        {
            // This is an iterator, so none of it runs until the caller enumerates it.
            // PredictedPosition only reaches the end point if the sequence is read to the end; a
            // caller that stops early sees the start position.
            if (ball.Rigidbody2D == null) yield break;
            PredictedPosition = ball.Rigidbody2D.position;
            // A stationary ball yields no boxes, and its prediction stays at its current position.
            if (ball.Rigidbody2D.velocity.magnitude <= 0f) yield break;
            // Half-size of each box is the radius times the square root of two, plus 0.5; a radius
            // of 1 gives about 1.91.
            var ballBoxSize = Mathf.Sqrt(Mathf.Pow(ball.Radius, 2) * 2) + .5f;
            var delta = ball.Rigidbody2D.velocity * time;
            var currentPos = ball.Rigidbody2D.position;
            var futurePos = currentPos + delta;
            var distanceSoFar = 0f;
            var totalDistance = delta.magnitude;
            var distance = totalDistance;
            var direction = delta.normalized;
            // this is a ray march
            while (distance > 0f)
            {
                var hitCount = Physics2D.RaycastNonAlloc(currentPos, direction, hits, distance, CollisionCheckMask);
                if (hitCount > 0)
                {
                    // The hit point is pulled back 0.02 along the ray so the next cast starts
                    // outside the barrier.
                    futurePos = hits[0].point - direction * .02f;
                    direction = Vector3.Reflect(direction, hits[0].normal);
                    distanceSoFar += hits[0].fraction;
                    // With 10 units left and a hit at fraction 0.3, 10 × 0.7 − 0.01 = 6.99 units
                    // continue along the reflected direction.
                    distance = distance * (1f - hits[0].fraction) - .01f; // little extra bit to compensate for the reflection not being perfect
                }
                else
                {
                    distanceSoFar += distance;
                    distance = 0f;
                }
                var current = currentPos;
                var end = futurePos;
                // Box centres go from the start of the leg towards its end, one every 1.7
                // half-sizes, so neighbouring boxes overlap; the loop stops once the centre
                // reaches the end point.
                while (Vector2.Distance(current, end) > 0f)
                {
                    var bottomLeft = current - Vector2.one * ballBoxSize;
                    var topRight = current + Vector2.one * ballBoxSize;
                    yield return Tuple.New(bottomLeft, topRight);
                    current = Vector2.MoveTowards(current, end, ballBoxSize * 1.7f);
                }
                currentPos = futurePos;
                // Sets up the next leg along the reflected direction; when no distance is left,
                // the outer loop ends and this equals the current position.
                futurePos = currentPos + direction * distance;
            }
            PredictedPosition = futurePos;
        }
    }
}
