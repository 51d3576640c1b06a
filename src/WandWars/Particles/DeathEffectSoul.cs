/*
 * Animates a released soul: it rises MoveYDistance over MoveYDuration with sine easing, then
 * drifts at RegularVelocity. Meanwhile its scale stretches to StretchedScale and eases back to the
 * original. All motion uses the Game clock delta, and it destroys itself once no camera renders
 * it.
 */
using UnityEngine;
using System.Collections;
using Staple;

namespace WandWars
{
	public class DeathEffectSoul : MonoBehaviour
	{
		public Vector3 RegularVelocity;
		public float MoveYDistance = 10f;
		public float MoveYDuration = 1f;
		public Vector3 StretchedScale = Vector3.one;
		public float StretchInDuration = 0.2f;
		private Vector3 initialScale;

		private void Awake()
		{
			initialScale = transform.localScale;
		}

		private IEnumerator Start()
		{
			StartCoroutine(Movement());
			yield return StartCoroutine(transform.ScaleTo(StretchedScale, StretchInDuration, Ease.Linear, TimeGetter));
			// The remaining rise time makes scaling end with the rise; e.g. 1 - 0.2 = 0.8 seconds.
			yield return StartCoroutine(transform.ScaleTo(initialScale, MoveYDuration - StretchInDuration, Ease.CubeOut, TimeGetter));
		}

		private IEnumerator Movement()
		{
			yield return StartCoroutine(transform.MoveTo(transform.localPosition + new Vector3(0, MoveYDistance, 0), MoveYDuration, Ease.SineOut, TimeGetter));
			while(true)
			{
				transform.localPosition += RegularVelocity * TimeGetter();
				yield return null;
			}
		}

		private float TimeGetter()
		{
			return GameTime.Instance.DeltaTime(TimeClock.Game);
		}

		private void OnBecameInvisible()
		{
			Destroy(gameObject);
		}
	}
}
