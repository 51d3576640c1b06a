/*
 * Setup tints a death effect. The soul sprite is moved to the scene root and set upright, and it,
 * the shockwave (at 0.9 alpha) and each listed particle system take the given color.
 */
using UnityEngine;
using Staple;

namespace WandWars
{
	public class DeathEffect : MonoBehaviour
	{	
		public SpriteRenderer Soul;
		public ParticleSystem Shockwave;
		public ParticleSystem[] ParticleSystems;
		public Transform RandomRotatedSprite;


		public void Setup(Color color)
		{
			Soul.transform.SetParent(Scene.CurrentScene);
			Soul.transform.rotation = Quaternion.identity;
			Soul.color = color;
			Shockwave.startColor = color.Alpha(0.9f);
			foreach(var ps in ParticleSystems)
			{
				ps.startColor = color;
			}
			RandomRotatedSprite.rotation = Random.insideUnitCircle.ToZQuaternion();
		}
	}
}
