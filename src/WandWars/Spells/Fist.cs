/*
 * A crushing piston. It slides MoveDistance along its current direction over MoveDuration, then
 * reverses, raising UnityEvents at each phase. While moving, a collision counts only if it is with
 * a circle collider on a KillMask layer, head-on, and backed by a WallMask collider within two
 * radii. Such an object is crushed: balls explode, objects on the Spells layer are left alone, and
 * other IDamagable objects take 3 damage.
 */
using UnityEngine;
using System.Collections;
using Staple;
using UnityEngine.Events;

namespace WandWars
{
    public class Fist : Spell
    {
        public float MoveDistance = 1;
        public float MoveDuration = 1;
        public float IdleDuration = 1;
        public Vector2 StartingDirection;
        public LayerMask KillMask;
        public LayerMask WallMask;


        public UnityEvent MovingTowardsEnd;
        public UnityEvent MovingTowardsStart;
        public UnityEvent StartedMoving;
        public UnityEvent StoppedMoving;
        public UnityEvent ReachedStart;
        public UnityEvent ReachedEnd;

        Vector2 currentDirection;

        Rigidbody2D rigidbody2D;

        void Awake()
        {
            rigidbody2D = GetComponent<Rigidbody2D>();
            currentDirection = StartingDirection;
        }

        IEnumerator Start()
        {
            // Start runs once, so each Fist performs a single out-idle-back cycle, beginning after
            // 0.1 s.
            yield return new WaitForSeconds(0.1f);
            yield return StartCoroutine(Moving());
            yield return StartCoroutine(Idle());
            yield return StartCoroutine(Moving());
        }

        bool moving = false;

        RaycastHit2D[] wallCheckRays = new RaycastHit2D[1];
        IEnumerator Moving()
        {
            moving = true;
            // currentDirection equals StartingDirection only on the outward leg. Moving flips it
            // at the end, so this choice alternates between the "towards end" and "towards start"
            // events.
            if (currentDirection == StartingDirection)
            {
                MovingTowardsEnd.Invoke();
            }
            else
            {
                MovingTowardsStart.Invoke();
            }
            StartedMoving.Invoke();
            var t = 0.0f;
            var startPos = transform.position;
            var direction = (Vector3)currentDirection.normalized;
            var moveBy = direction * MoveDistance;

            var currentStep = 0;
            // A marker starts at startPos and steps 0.5 units along the path each time the body
            // comes within 0.25 of it. On a 1-unit move it visits offsets 0, 0.5 and 1.0.
            var nextNodeGraphUpdate = (Vector2)(startPos + direction * 0.5f * currentStep);

            var waitFor = new WaitForFixedUpdate();
            while (t < MoveDuration)
            {
                // While fixedDeltaTime is zero, t does not advance and the fist stays where it is.
                if (Time.fixedDeltaTime > 0)
                {
                    t += Time.fixedDeltaTime;
                    // The position is a straight linear interpolation. With MoveDuration 1 and t =
                    // 0.5, the body is placed at startPos + moveBy × 0.5.
                    rigidbody2D.MovePosition(startPos + moveBy * t / MoveDuration);

                    if (Vector2.Distance(rigidbody2D.position, nextNodeGraphUpdate) < 0.25f)
                    {
                        currentStep += 1;
                        nextNodeGraphUpdate = (Vector2)(startPos + direction * 0.5f * currentStep);
                    }
                }
                yield return waitFor;
            }

            if (currentDirection == StartingDirection)
            {
                ReachedEnd.Invoke();
            }
            else
            {
                ReachedStart.Invoke();
            }
            StoppedMoving.Invoke();
            // The direction flips before the next call, so the following Moving leg heads back
            // toward the start.
            currentDirection = -currentDirection;
            // The last loop step can leave t slightly past MoveDuration. This call puts the body
            // exactly at the end point.
            rigidbody2D.MovePosition(startPos + moveBy);
            CameraController.Camera.Shake(0.15f, 0.2f);

            moving = false;
        }

        IEnumerator Idle()
        {
            yield return new WaitForSeconds(IdleDuration);
        }

        void OnCollisionEnter2D(Collision2D coll)
        {
            OnStayAndEnter(coll);
        }

        void OnCollisionStay2D(Collision2D coll)
        {
            OnStayAndEnter(coll);
        }
        
        void OnStayAndEnter(Collision2D coll)
        {
            // Collisions are ignored while idle. Touching a resting fist never crushes anything.
            if (!moving)
            {
                return;
            }
            if (KillMask.Contains(coll.gameObject.layer))
            {
                var collider = coll.collider as CircleCollider2D;
                if (collider == null)
                {
                    return;
                }
                // Only contacts whose normal is opposite the travel direction, within Unity's
                // small Vector2 equality tolerance, continue. Glancing or side contacts return
                // here.
                if (currentDirection.normalized != -coll.contacts[0].normal)
                {
                    return;
                }

                var contactPoint = (Vector3)coll.contacts[0].point;
                // The check ray runs from the contact point two radii further in the travel
                // direction. With radius 0.5 it probes 1 unit behind the object for a wall.
                var rayEndPos = contactPoint + currentDirection.ToVector3() * collider.radius * 2;
                Rigidbody2D rb = null;
                // The results array holds one entry, so only the first WallMask hit is examined.
                if (Physics2D.LinecastNonAlloc(contactPoint, rayEndPos, wallCheckRays, WallMask) > 0)
                {

                    rb = wallCheckRays[0].rigidbody;

                    if (rb != null)
                    {
                        // If the first thing found is this fist's own rigidbody, nothing is
                        // pinning the object, and it is not crushed.
                        if (rb == rigidbody2D)
                        {
                            return;
                        }
                    }
                    if (coll.gameObject.tag == "Ball")
                    {
                        var ball = coll.gameObject.GetComponent<Ball>();
                        if (ball != null)
                        {
                            ball.Explode(null);
                        }
                    }
                    else if (coll.gameObject.layer == UnitySettings.Layers.Spells)
                    {
                        // Hazard dont do damage
                    }
                    else
                    {
                        var damagable = coll.gameObject.GetComponent<IDamagable>();
                        if (damagable != null)
                        {
                            damagable.TakeDamage(3, gameObject);
                        }
                    }
                }
            }
        }
    }
}
