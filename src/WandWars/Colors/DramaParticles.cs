/*
 * Particle groups whose emission rates DramaDirector sets from the drama amount.
 */
using UnityEngine;

namespace WandWars
{
	public class DramaParticles : MonoBehaviour
	{
		public ParticleSystem[] StreakParticles;
		public ParticleSystem[] LightningParticles;
	}
}
