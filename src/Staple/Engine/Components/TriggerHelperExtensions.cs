using UnityEngine;

namespace Staple
{
    public static class TriggerHelperExtensions
    {
        /// <summary>Adds a child on the layer with a circle collider of that offset and radius, and the helper beside
        /// it; the child gets a kinematic Rigidbody2D of its own when asked for one.</summary>
        public static T AddTriggerHelperCircle<T>(this GameObject gameObject, int layer, Vector2 offset, float radius, bool isTrigger, bool addRigidbody) where T : TriggerHelper
        {
            var child = new GameObject(typeof(T).Name);
            child.layer = layer;
            child.transform.SetParent(gameObject.transform, false);

            var circle = child.AddComponent<CircleCollider2D>();
            circle.offset = offset;
            circle.radius = radius;
            circle.isTrigger = isTrigger;

            if (addRigidbody)
            {
                child.AddComponent<Rigidbody2D>().isKinematic = true;
            }

            return child.AddComponent<T>();
        }
    }
}
