/*
 * Fades an overlay image to opaque (true) or transparent (false) over FadeTime, ignoring time
 * scale, then runs the optional callback after FadeTime.
 */
using UnityEngine;
using UnityEngine.UI;
using Staple;

namespace WandWars
{
	public class TransitionScreen : MonoBehaviour
	{
		public Image TransitionImage;
		public float FadeTime = 0.5f;

		public void Show(bool value, System.Action callback = null)
		{
			gameObject.SetActive(true);
			TransitionImage.CrossFadeAlpha(value ? 1 : 0, FadeTime, true);
			this.ExecuteAfter(FadeTime, () =>
			{
				if (callback != null)
				{
					callback();
				}
			});
		}
	}
}
