/*
 * Forwards this object's 2D collision callbacks as C# events, so code on other objects can react
 * to its collisions. SetParent can make its collider ignore another object's collider.
 */
using System;
using UnityEngine;

namespace Staple
{
    public class Collision2DHelper : MonoBehaviour
    {
        public event Action<Collision2D> CollisionEnter;
        public event Action<Collision2D> CollisionStay;
        public event Action<Collision2D> CollisionExit;

        public void SetParent(GameObject parent)
        {
            // Both objects need a Collider2D, and the ignore applies only to this pair of
            // colliders.
            Physics2D.IgnoreCollision(this.GetComponent<Collider2D>(), parent.GetComponent<Collider2D>(), true);
        }

        private void OnCollisionEnter2D(Collision2D col)
        {
            // An event with no subscribers is null, so each callback checks for null before
            // invoking.
            if (CollisionEnter != null)
            {
                CollisionEnter.Invoke(col);
            }
        }

        private void OnCollisionStay2D(Collision2D col)
        {
            if (CollisionStay != null)
            {
                CollisionStay.Invoke(col);
            }
        }

        private void OnCollisionExit2D(Collision2D col)
        {
            if (CollisionExit != null)
            {
                CollisionExit.Invoke(col);
            }
        }
    }
}
