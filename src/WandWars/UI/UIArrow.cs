/*
 * Arrow decoration for menu pickers. Its particle emission follows the Enabled flag every frame.
 * Interact replays the animation, plays a sound when an AudioSource exists, and flashes the
 * image's _FlashColor from clear to white. An inactive arrow ignores Interact.
 */
using Staple.Effects;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;

namespace WandWars
{
	public class UIArrow : MonoBehaviour
	{
		public Image FlashableImage;
		public AudioClip InteractionSound;

		public bool Enabled { get; set; }

		private Animation animation;
		private AudioSource audioSource;
		private ParticleSystem[] particleSystems;

		void Awake()
		{
			animation = GetComponent<Animation>();
			audioSource = GetComponent<AudioSource>();
			particleSystems = GetComponentsInChildren<ParticleSystem>();
			// Gives this arrow its own copy of the material, so its flash does not tint other
			// images that share the material.
			FlashableImage.material = new Material(FlashableImage.material);
		}
		void Update()
		{
			for (var i = 0; i < particleSystems.Length; i++)
			{
				particleSystems[i].EnableEmission(Enabled);
			}
		}

		public void Interact()
		{
			if (!gameObject.activeSelf)
			{
				return;
			}
			animation.Stop();
			animation.Play();

			if (audioSource != null)
			{
				audioSource.PlayOneShot(InteractionSound);
			}

			StopAllCoroutines();
			StartCoroutine(RendererRoutines.BlinkColorRoutine(FlashableImage, "_FlashColor", 0.08f,
				Color.white.Clear(), Color.white, 0.16f));
		}
	}
}
