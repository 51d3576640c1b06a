/*
 * Vignette whose intensity and chromatic aberration spikes decay back to their starting values.
 * Each frame intensity is first raised to at least minIntensity and aberration lowered to at most
 * maxAbberation. Both then move toward their initial values at 5 and 25 units per Game-clock
 * second.
 */
using UnityStandardAssets.ImageEffects;
using UnityEngine;
using Staple;

namespace WandWars
{
	public class CustomVignette : VignetteAndChromaticAberration
	{
		private float initialIntensity;
		private float initialAbberation;
		private float minIntensity = -3;
		private float maxAbberation = 15;
		private float reduceIntensitySpeed = 5;
		private float reduceAberrationSpeed = 25;
		private int clockID = TimeClock.Game;


		private void Awake()
		{
			initialIntensity = intensity;
			initialAbberation = chromaticAberration;
		}

		private void Update()
		{
			intensity = Mathf.MoveTowards(Mathf.Max(minIntensity, intensity), initialIntensity, GameTime.Instance.DeltaTime(clockID) * reduceIntensitySpeed);
			chromaticAberration = Mathf.MoveTowards(Mathf.Min(maxAbberation, chromaticAberration), initialAbberation, GameTime.Instance.DeltaTime(clockID) * reduceAberrationSpeed);
		}

		/// <summary>
		/// a sets the aberration cap and i the intensity floor that Update clamps to before
		/// decaying.
		/// </summary>
		public void SetMaxAbberationAndIntensity(float a, float i)
		{
			maxAbberation = a;
			minIntensity = i;
		}
	}
}
