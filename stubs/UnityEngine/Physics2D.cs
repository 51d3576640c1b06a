// Plain stand-in for Unity's 2D physics world. Each fixed step the bodies move (Rigidbody2D.Step); then every two
// enabled colliders that overlap, at least one on a body (a moving one unless a trigger takes part), not on the same
// body and not ignored, are in contact: OnTrigger*2D (one is a trigger) or OnCollision*2D Enter, Stay and Exit go to
// the scripts on both sides. Before those are sent, a dynamic body in a solid contact (no trigger) is pushed out of the
// other collider and bounces off it (half way each when both are dynamic; kinematic bodies and static colliders are not
// pushed). The queries are plain geometry on the colliders' shapes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct ContactPoint2D
    {
        public Vector2 point { get; internal set; }
        public Vector2 normal { get; internal set; }
    }

    public class Collision2D
    {
        /// <summary>The other collider.</summary>
        public Collider2D collider { get; internal set; }
        public Rigidbody2D rigidbody { get { return collider.attachedRigidbody; } }
        public GameObject gameObject { get { return rigidbody != null ? rigidbody.gameObject : collider.gameObject; } }
        public ContactPoint2D[] contacts { get; internal set; }
    }

    public struct RaycastHit2D
    {
        internal Collider2D collider;
        public Vector2 point { get; internal set; }
        public Vector2 normal { get; internal set; }
        public float fraction { get; internal set; }
        public Rigidbody2D rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
    }

    public static class Physics2D
    {
        private static readonly HashSet<(Collider2D, Collider2D)> ignored = new HashSet<(Collider2D, Collider2D)>();
        private static Dictionary<(Collider2D, Collider2D), bool> contacts = new Dictionary<(Collider2D, Collider2D), bool>();

        public static void IgnoreCollision(Collider2D collider1, Collider2D collider2)
        {
            IgnoreCollision(collider1, collider2, true);
        }

        public static void IgnoreCollision(Collider2D collider1, Collider2D collider2, bool ignore)
        {
            if (ignore)
                ignored.Add((collider1, collider2));
            else
            {
                ignored.Remove((collider1, collider2));
                ignored.Remove((collider2, collider1));
            }
        }

        public static Collider2D OverlapPoint(Vector2 point, int layerMask)
        {
            return Colliders(layerMask).FirstOrDefault(c => c.Shape().Contains(point));
        }

        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask)
        {
            return OverlapCircleAll(point, radius, layerMask).FirstOrDefault();
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask)
        {
            var circle = new Shape2D { circle = true, center = point, radius = radius };
            return Colliders(layerMask).Where(c => circle.Overlaps(c.Shape())).ToArray();
        }

        public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results, int layerMask)
        {
            return Fill(OverlapCircleAll(point, radius, layerMask), results);
        }

        /// <summary>The colliders that the ray meets within the distance, nearest first.</summary>
        public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results, float distance, int layerMask)
        {
            direction = direction.normalized;
            var hits = new List<RaycastHit2D>();
            foreach (Collider2D c in Colliders(layerMask))
                if (c.Shape().Raycast(origin, direction, distance, out float at, out Vector2 normal))
                    hits.Add(new RaycastHit2D { collider = c, point = origin + direction * at, normal = normal, fraction = distance > 0f ? at / distance : 0f });
            return Fill(hits.OrderBy(h => h.fraction).ToArray(), results);
        }

        public static int LinecastNonAlloc(Vector2 start, Vector2 end, RaycastHit2D[] results, int layerMask)
        {
            return RaycastNonAlloc(start, end - start, results, (end - start).magnitude, layerMask);
        }

        private static int Fill<T>(T[] found, T[] results)
        {
            int count = Mathf.Min(found.Length, results.Length);
            Array.Copy(found, results, count);
            return count;
        }

        /// <summary>The enabled colliders on active objects whose layer is in the mask.</summary>
        private static IEnumerable<Collider2D> Colliders(int layerMask)
        {
            foreach (GameObject go in FrameRunner.SceneObjects())
                if (go.activeInHierarchy && (layerMask & (1 << go.layer)) != 0)
                    foreach (Collider2D c in go.GetComponents<Collider2D>())
                        if (c.enabled)
                            yield return c;
        }

        /// <summary>The physics step, after each fixed step's FixedUpdate calls: moves the bodies, then sends the contact messages.</summary>
        internal static void Simulate()
        {
            foreach (GameObject go in FrameRunner.SceneObjects())
                if (go.activeInHierarchy)
                    foreach (Rigidbody2D body in go.GetComponents<Rigidbody2D>())
                        body.Step(Time.fixedDeltaTime);

            Collider2D[] all = Colliders(-1).ToArray();
            Shape2D[] shapes = all.Select(c => c.Shape()).ToArray();
            Rigidbody2D[] bodies = all.Select(c => c.attachedRigidbody).ToArray();
            var now = new Dictionary<(Collider2D, Collider2D), bool>();
            for (int i = 0; i < all.Length; i++)
                for (int j = 0; j < all.Length && bodies[i] != null; j++)
                {
                    if (j == i || bodies[j] != null && j < i || bodies[i] == bodies[j])
                        continue;
                    bool trigger = all[i].isTrigger || all[j].isTrigger;
                    if (!trigger && bodies[i].isKinematic && (bodies[j] == null || bodies[j].isKinematic))
                        continue;
                    var pair = Known(all[i], all[j]);
                    if (!ignored.Contains(pair) && !ignored.Contains((pair.Item2, pair.Item1)) && shapes[i].Overlaps(shapes[j]))
                        now[pair] = trigger;
                }
            foreach (var contact in now)
                if (!contact.Value)
                    Separate(contact.Key.Item1, contact.Key.Item2);
            Dictionary<(Collider2D, Collider2D), bool> before = contacts;
            contacts = now;
            foreach (var contact in now)
                SendBoth(contact.Key, contact.Value, before.ContainsKey(contact.Key) ? "Stay" : "Enter");
            foreach (var contact in before)
                if (!now.ContainsKey(contact.Key))
                    SendBoth(contact.Key, contact.Value, "Exit");
        }

        /// <summary>Pushes the dynamic bodies of a solid contact apart, each out of the other's collider as the shapes are now
        /// (an earlier push may have parted them), bouncing with the more bouncy of the two materials.</summary>
        private static void Separate(Collider2D a, Collider2D b)
        {
            Rigidbody2D bodyA = a.attachedRigidbody, bodyB = b.attachedRigidbody;
            bool movesA = bodyA != null && !bodyA.isKinematic, movesB = bodyB != null && !bodyB.isKinematic;
            if (!movesA && !movesB || !a.Shape().Penetration(b.Shape(), out Vector2 normal, out float depth))
                return;
            float bounciness = Mathf.Max(Bounciness(a), Bounciness(b)), share = movesA && movesB ? 0.5f : 1f;
            if (movesA)
                bodyA.Push(normal, depth * share, bounciness);
            if (movesB)
                bodyB.Push(-normal, depth * share, bounciness);
        }

        private static float Bounciness(Collider2D collider)
        {
            Rigidbody2D body = collider.attachedRigidbody;
            PhysicsMaterial2D material = collider.sharedMaterial != null ? collider.sharedMaterial : body != null ? body.sharedMaterial : null;
            return material != null ? material.bounciness : 0f;
        }

        /// <summary>A pair in the order it was first met in, so that it matches from step to step.</summary>
        private static (Collider2D, Collider2D) Known(Collider2D a, Collider2D b)
        {
            return contacts.ContainsKey((b, a)) ? (b, a) : (a, b);
        }

        private static void SendBoth((Collider2D, Collider2D) pair, bool trigger, string phase)
        {
            Send(pair.Item1, pair.Item2, trigger, phase);
            Send(pair.Item2, pair.Item1, trigger, phase);
        }

        /// <summary>Sends a contact message about the other collider to the scripts of the collider's object and of its body's object.</summary>
        private static void Send(Collider2D self, Collider2D other, bool trigger, string phase)
        {
            if (!self || !self.gameObject.activeInHierarchy)
                return;
            object argument = other;
            if (!trigger)
            {
                var contact = new ContactPoint2D();
                if (phase != "Exit" && other)
                {
                    Vector2 center = self.Shape().center, point = other.Shape().ClosestPoint(center);
                    Vector2 normal = (center - point).sqrMagnitude > 1e-12f ? center - point : center - other.Shape().center;
                    contact = new ContactPoint2D { point = point, normal = normal.normalized };
                }
                argument = new Collision2D { collider = other, contacts = phase == "Exit" ? new ContactPoint2D[0] : new[] { contact } };
            }
            string message = "On" + (trigger ? "Trigger" : "Collision") + phase + "2D";
            Rigidbody2D body = self.attachedRigidbody;
            foreach (GameObject go in body != null && body.gameObject != self.gameObject ? new[] { self.gameObject, body.gameObject } : new[] { self.gameObject })
                foreach (MonoBehaviour script in go.GetComponents<MonoBehaviour>())
                    script.SendMessageInternal(message, argument);
        }

        internal static void Reset()
        {
            ignored.Clear();
            contacts.Clear();
        }
    }
}
