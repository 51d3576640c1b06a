/*
 * Slides a panel of child HUD modules into view and staggers their entrances, then hides them in
 * reverse order. Awake caches every module, including inactive ones, along with the panel's
 * resting position and its canvas group, and starts the panel invisible. Show activates the object
 * before starting its coroutine, because a coroutine cannot start on an inactive object.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace WandWars
{
	public class RoundScoreModule : MonoBehaviour
	{
		private RectTransform rectTransform;
		private Vector2 initialPosition;
		private CanvasGroup canvasGroup;

		public HUDModule[] Modules { get; private set; }

		private void Awake()
		{
			Modules = GetComponentsInChildren<HUDModule>(true);
			rectTransform = transform as RectTransform;
			initialPosition = rectTransform.anchoredPosition;
			canvasGroup = GetComponent<CanvasGroup>();
			canvasGroup.alpha = 0;
		}

		public Coroutine Show()
		{
			gameObject.SetActive(true);
			canvasGroup.alpha = 1;

			return StartCoroutine(ShowAsync());
		}

		private IEnumerator ShowAsync()
		{
			// The panel starts one full height below its rest position. The layout group runs for
			// one frame so the children are arranged before each module saves its position.
			rectTransform.anchoredPosition = initialPosition - new Vector2(0, rectTransform.rect.height);
			GetComponent<UnityEngine.UI.VerticalLayoutGroup>().enabled = true;
			yield return null;
			Array.ForEach(Modules, x => x.SavePositionAndSetOffscreen());
			rectTransform.anchoredPosition = initialPosition;
			// The layout group is turned off again so it stops repositioning modules while they
			// animate.
			GetComponent<UnityEngine.UI.VerticalLayoutGroup>().enabled = false;
			HUDModule[] modules = Modules.Where(x => x.gameObject.activeInHierarchy).ToArray();
			for (int i = 0; i < modules.Length; i++)
			{
				HUDModule module = modules[i];
				if (module.gameObject.activeInHierarchy)
				{
					// Only the last module's entrance is awaited, so the returned coroutine ends
					// when that one finishes; earlier modules start 0.1 s apart.
					if (i == modules.Length - 1)
					{
						yield return StartCoroutine(module.Show());
					}
					else
					{
						StartCoroutine(module.Show());
						yield return new WaitForSeconds(0.1f);
					}
				}
			}
			yield break;
		}

		public Coroutine Hide()
		{
			return StartCoroutine(HideAsync());
		}

		private IEnumerator HideAsync()
		{
			HUDModule[] modules = Modules.Where(x => x.gameObject.activeInHierarchy).ToArray();
			// Modules hide from last to first, and only the first is awaited before the panel
			// deactivates.
			for (int i = modules.Length - 1; i >= 0; i--)
			{
				HUDModule module = modules[i];
				if (module.gameObject.activeInHierarchy)
				{
					if (i == 0)
					{
						yield return StartCoroutine(module.Hide());
					}
					else
					{
						StartCoroutine(module.Hide());
						yield return new WaitForSeconds(0.1f);
					}
				}
			}
			gameObject.SetActive(false);
			yield break;
		}
	}
}
