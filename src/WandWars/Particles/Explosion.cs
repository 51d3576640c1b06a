/*
 * Self-destroying explosion: Awake caches the particle system and renderer and schedules
 * destruction 0.16 seconds after the system's duration. Setup colors the main and spark systems
 * and can swap in the black-center material.
 */
using UnityEngine;
using Staple;

namespace WandWars
{
	[RequireComponent(typeof(ParticleSystem))]
	public class Explosion : MonoBehaviour
	{	
		public ParticleSystem Sparks;
		public Material BlackCenterMaterial;
		private ParticleSystem particleSys;
		private Renderer particleSysRenderer;

		public void Setup(Color color, bool black = false)
		{
			particleSys.startColor = color;
			Sparks.startColor = color;
			if(black)
			{
				particleSysRenderer.material = BlackCenterMaterial;
			}
		}

		private void Awake()
		{
			particleSys = GetComponent<ParticleSystem>();
			particleSysRenderer = GetComponent<Renderer>();
			this.DestroyAfter(particleSys.duration + 0.16f);
		}
	}
}
