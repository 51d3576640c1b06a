/*
 * Smoothly moves this object toward the Target's world position every frame with SmoothDamp. It
 * keeps its velocity between frames and takes about SmoothTime seconds to catch up, so Target must
 * be assigned before the first Update.
 */
using UnityEngine;

namespace WandWars
{
    public class UIPositionFollower : MonoBehaviour
    {
        public Transform Target;
        public float SmoothTime = 0.2f;
        public void SetTarget(Transform target)
        {
            Target = target;
        }
        private Vector3 velocity;
        void Update()
        {
            transform.position = Vector3.SmoothDamp(transform.position, Target.transform.position, ref velocity, SmoothTime);
        }
    }
}
