/*
 * Builds a horizontal row of fire objects and scales each one's height from the playing music's
 * spectrum. Each column reads one bin and holds its peak, which then falls linearly at DecayRate
 * per second.
 */
using UnityEngine;
using Staple;

namespace WandWars
{
	public class FireWall : MonoBehaviour 
	{
		public GameObject FirePrefab;
		public int WallWidth = 24;
		public Vector3 MinScale = new Vector3(1f, 0.3f, 0);
		public float TransformScaleFactor = 1f;
		public float DecayRate = 1f;

		[Header("Audio Properties")]
		public float SpectrumDataValueFactor = 10;
		[Range(0, 63)]
		public int SamplingStart = 3;
		[Range(0, 63)]
		public int SamplingRange = 20;
		public float MaxSpectrumValue = 0.8f;

		float[] spectrumData = new float[64];
		float[] peaks = new float[64];
		Transform[] sprites;
		float currentPeak;

		void Awake()
		{
			sprites = new Transform[WallWidth];

			// get rid of any test objects already in the rig
			this.transform.DestroyChildren();

			// populate the wall with fire objects, formatted into a horizontal line
			for (int i = 0; i < sprites.Length; i++)
			{
				// Objects are spaced one unit apart around the centre; with WallWidth 24, x runs
				// from -12 to 11.
				GameObject obj = Instantiate(FirePrefab) as GameObject;
				obj.transform.SetParent(this.transform, false);
				obj.transform.localPosition = new Vector3(-WallWidth / 2f + i, 0, 0);
				sprites[i] = obj.transform;
			}

		}

		void Update() 
		{
			if (SingletonBehaviour<AudioManager>.Instance.Source.isPlaying) {
				SingletonBehaviour<AudioManager>.Instance.Source.GetSpectrumData(spectrumData, 0, FFTWindow.Rectangular);
			}
			else {
				// While no music plays the fire freezes at its last scales, since peaks also stop
				// decaying.
				return;
			}

			for (int i = 0; i < sprites.Length; i++)
			{
				var sprite = sprites[i];
				// Columns spread evenly across SamplingRange bins starting at SamplingStart: with
				// 24 columns and range 20, column 12 reads bin 3 + floor(0.5 × 20) = 13.
				float spectrumValue = spectrumData[SamplingStart + Mathf.FloorToInt(i / (float)sprites.Length * SamplingRange)] * SpectrumDataValueFactor;
				float peak = peaks[i];
				
				if(spectrumValue > peak) {
					peaks[i] = peak = spectrumValue;
				}

				peaks[i] -= DecayRate * Time.deltaTime;

				// The height uses the peak as it was before this frame's decay, capped at
				// MaxSpectrumValue and added to MinScale.
				sprite.localScale = MinScale + new Vector3(0, Mathf.Min(MaxSpectrumValue, peak) * TransformScaleFactor, 0);
			}
		}
	}
}
