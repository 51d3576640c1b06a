/*
 * On Start, the particle start color becomes the parent GameEntity's DefaultColor multiplied by
 * Tint.
 */
using UnityEngine;

namespace WandWars
{
	public class GameEntityParticleColor : MonoBehaviour
	{	
		public Color Tint = new Color(0.7f, 0.7f, 0.7f, 0.3f);

		private void Start()
		{
			GetComponent<ParticleSystem>().startColor = GetComponentInParent<GameEntity>().DefaultColor * Tint;
		}
	}
}
