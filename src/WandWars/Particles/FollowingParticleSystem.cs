/*
 * Particle system that tracks a target GameObject's position each frame. When the target is
 * missing or inactive, or after StopEmittingAfter seconds if that is positive, it stops emitting
 * and destroys itself after the start lifetime, letting live particles fade.
 */
using UnityEngine;
using Staple;

namespace WandWars
{
	public class FollowingParticleSystem : MonoBehaviour
	{	
		private GameObject target;
		private bool finished;
		private ParticleSystem ps;
		// 0 for indefinite
		public float StopEmittingAfter;

		private void Awake()
		{
			ps = GetComponent<ParticleSystem>();
		}

		private void Start()
		{
			if(StopEmittingAfter > 0)
			{
				this.ExecuteAfter(StopEmittingAfter, StartDeath);
			}
		}

		/// <summary>
		/// Must be called before the first Update, since a null target triggers StartDeath at once.
		/// </summary>
		public void SetTarget(GameObject targetGo)
		{
			target = targetGo;
		}

		private void Update()
		{
			// Keeps StartDeath from rerunning every frame once it has started.
			if(finished) return;
			if(target != null && target.activeInHierarchy)
			{
				transform.position = target.transform.position;
			}
			else
			{
				StartDeath();
			}
		}

		private void StartDeath()
		{
			finished = true;
			ps.EnableEmission(false);
			StartCoroutine(this.DestroyAfterRoutine(ps.startLifetime));
		}
	}
}
