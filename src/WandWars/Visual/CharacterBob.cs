/*
 * Bobs a character in 0.05-unit steps every BobRate seconds, BobbingRange steps each way, and sets
 * a shadow animation's frame to match. Awake instantiates the shadow under this object's parent.
 * Each enable stops the shadow's own playback and restarts the loop after a random delay within
 * one cycle.
 */
using System.Collections;
using UnityEngine;
using Staple;

namespace WandWars
{
	public class CharacterBob : MonoBehaviour
	{
		public float BobRate = 0.2f;
		public int BobbingRange = 3;
		private float singlePixel;
		private int currentIndex;
		public int StartingDirection = -1; // 1 for above, -1 for below
		private int direction;
		public Transform ShadowPosition;
		public Staple.SimpleAnimation ShadowAnimation;

		public float BobCycleLength
		{
			// e.g. 0.2 × (2 × 3 - 1) = 1.0 second.
			get { return BobRate * (2 * BobbingRange - 1); }
		}

		private void Awake()
		{
			ShadowAnimation = this.InstantiateAndParent<Staple.SimpleAnimation>(ShadowAnimation, ShadowPosition.localPosition, transform.parent);
			ShadowAnimation.SetFrame(0);
			direction = StartingDirection;
		}

		private void OnEnable()
		{
			singlePixel = 0.05f;
			ShadowAnimation.PlayAutomatically = false;
			ShadowAnimation.Stop();
			StartCoroutine(Bob());
		}

		private IEnumerator Bob()
		{
			yield return new WaitForSeconds(Random.value * BobCycleLength);
			while(true)
			{
				// Starting from currentIndex lets a re-enabled bob continue mid-stroke; after the
				// last step it resets to 0 and direction flips.
				for(int i = currentIndex; i < BobbingRange; i++)
				{
					currentIndex = i + 1;
					transform.position += new Vector3(0f, singlePixel*direction, 0f);
					// Moving down the frame rises and moving up it falls; e.g. with range 3,
					// frames go 0,1,2 then 2,1,0.
					int shadowFrame = (direction == -1) ? i : BobbingRange - 1 - i;
					ShadowAnimation.SetFrame(shadowFrame);
					if(i == BobbingRange - 1)
					{
						direction = -direction;
						currentIndex = 0;
					}
					yield return new WaitForSeconds(BobRate);
				}
			}
		}
	}
}
