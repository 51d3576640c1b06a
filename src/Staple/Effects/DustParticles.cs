/*
 * Emits dust from a particle system while a 2D body moves. FixedUpdate watches for the change from
 * nearly stopped to moving and starts WalkingDust. That coroutine emits EmissionAmount particles
 * every BurstInterval seconds until the body nearly stops again.
 */
using UnityEngine;
using System.Collections;

namespace Staple.Effects
{
    /// <summary>
    /// Particle effects for walking on dust or soot
    /// </summary>
	public class DustParticles : MonoBehaviour 
	{   
		public ParticleSystem ParticleSystem;
        public Rigidbody2D Body;

        public int EmissionAmount = 10;

        public float BurstInterval = 1f;

        private bool wasStopped;
        /// <summary>
        /// Compared with the squared speed, so 6 means about 2.45 units per second.
        /// </summary>
        private float stoppedThreshold = 6f;

		private void FixedUpdate()
		{
            // wasStopped starts false, so a body that is already moving at spawn makes no dust
            // until it has stopped once.
            if (wasStopped && !ApproximatelyStopped())
            {
                StopAllCoroutines();
                StartCoroutine(WalkingDust());
            }
            wasStopped = ApproximatelyStopped();
		}

        private IEnumerator WalkingDust()
        {
            while (true)
            {
                if (ApproximatelyStopped())
                {
                    break;
                }

                Burst(EmissionAmount);

                // wait before the next burst
                yield return new WaitForSeconds(BurstInterval);
            }
        }

        private bool ApproximatelyStopped()
        {
            return Vector2.SqrMagnitude(Body.velocity) < stoppedThreshold;
        }

		private void Burst(int amount)
		{
            ParticleSystem.Emit(amount);
		}
	}
}
