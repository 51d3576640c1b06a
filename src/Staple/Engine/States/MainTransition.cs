/*
 * Fades a CanvasGroup overlay in and out as a screen transition: it registers with Transitions on
 * Awake, unregisters on OnDestroy, and starts inactive. In fades alpha from 0 to 1 and leaves the
 * object shown, while Out fades from 1 to 0 and then deactivates it. Both run AlphaTo for FadeTime
 * seconds.
 */
using UnityEngine;
using System.Collections;

namespace Staple
{
	public class MainTransition : MonoBehaviour, ITransition 
	{	
		[SerializeField]
		private TransitionType transitionType;

		public float FadeTime = 0.5f;

		private CanvasGroup canvasGroup;

		public TransitionType TransitionType 
		{ 
			get { return transitionType; } 
		}

		private void Awake()
		{
			Transitions.Add(this);
			canvasGroup = GetComponent<CanvasGroup>();
			gameObject.SetActive(false);
		}

		public IEnumerator In()
		{
			gameObject.SetActive(true);
			canvasGroup.alpha = 0;
			yield return StartCoroutine(AlphaTo(1, FadeTime));
		}

		public IEnumerator Out()
		{
			gameObject.SetActive(true);
			canvasGroup.alpha = 1;
			yield return StartCoroutine(AlphaTo(0, FadeTime));
			gameObject.SetActive(false);
		}

		private IEnumerator AlphaTo(float target, float duration)
		{
			float elapsed = 0f;
			float start = canvasGroup.alpha;
			float range = target - start;
			while(elapsed < duration)
			{
				// MoveTowards caps elapsed at duration, so the last frame lands on the target
				// fraction; e.g. FadeTime 0.5 with 0.2s frames gives 0.4, 0.8, then 1.0.
				elapsed = Mathf.MoveTowards(elapsed, duration, Time.deltaTime);
				canvasGroup.alpha = start + (range * (elapsed / duration));
				yield return null;
			}

			// Also covers a zero duration, where the loop never runs and alpha jumps straight to
			// target.
			canvasGroup.alpha = target;
		}

		private void OnDestroy()
		{
			Transitions.Remove(this);
		}

		GameObject ITransition.gameObject
		{
			get { return gameObject; }
		}
	}
}
