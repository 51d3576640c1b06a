/*
 * Screen transition that slides its object across the view on unscaled time. Awake registers it
 * with Transitions and hides it. In picks a side from RandomUtility.Sign and slides in. Out
 * continues in that same direction, waits out the particles, and hides the object again.
 */
using Staple;
using System.Collections;
using UnityEngine;

namespace WandWars
{
	public class SwipeTransition : MonoBehaviour, ITransition
	{
		public float StartOffset = 40;
		public float MoveDuration = 0.8f;

		private AudioSource audioSource;
		private ParticleSystem ps;
		private float direction;
		GameObject ITransition.gameObject { get { return gameObject; } }

		public TransitionType TransitionType { get { return TransitionType.Swipe; } }

		void Awake()
		{
			ps = GetComponentInChildren<ParticleSystem>();
			audioSource = GetComponent<AudioSource>();
			audioSource.ignoreListenerPause = true;
			Transitions.Add(this);
			gameObject.SetActive(false);
		}

		public IEnumerator In()
		{
			gameObject.SetActive(true);
			StopAllCoroutines();

			direction = RandomUtility.Sign();
			// With direction 1 and StartOffset 40, the object starts at x = -40; In moves it to 0,
			// and Out then moves it to 40.
			transform.position = new Vector3(StartOffset * -direction, 0);
			this.ExecuteAfter(MoveDuration * 0.50f, () =>
			{
				audioSource.PlayOneShot(audioSource.clip);
			});
			yield return StartCoroutine(transform.MoveTo(transform.position + Vector3.right * StartOffset * direction, MoveDuration, Ease.Linear, GetTime));
		}

		public IEnumerator Out()
		{
			gameObject.SetActive(true);
			StopAllCoroutines();
			yield return StartCoroutine(transform.MoveTo(transform.position + Vector3.right * StartOffset * direction, MoveDuration, Ease.Linear, GetTime));
			// A realtime wait for the particle lifetime, so the particles finish before the object
			// turns off.
			yield return StartCoroutine(WaitRoutines.WaitForSecondsRealtime(ps.startLifetime));
			gameObject.SetActive(false);
		}

		void OnDestroy()
		{
			Transitions.Remove(this);
		}

		private float GetTime()
		{
			return Time.unscaledDeltaTime;
		}
	}
}
