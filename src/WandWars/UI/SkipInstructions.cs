/*
 * Shows and hides a skip prompt through UnityEvents. PressButton forwards only while the object is
 * active. Hide fires OnHide at once but deactivates the object only after HideDisableDelay, which
 * leaves that much time for whatever OnHide starts.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using Staple;

namespace WandWars
{
	public class SkipInstructions : MonoBehaviour
	{
		public UIDeviceButton DeviceButton;
		public UnityEvent OnShow;
		public UnityEvent OnHide;
		public UnityEvent OnButtonPressed;
		public float HideDisableDelay;

		public void Show()
		{
			gameObject.SetActive(true);
			OnShow.Invoke();
		}

		public void PressButton()
		{
			if (gameObject.activeInHierarchy)
			{
				OnButtonPressed.Invoke();
			}
		}

		public void Hide()
		{
			if (gameObject.activeInHierarchy)
			{
				OnHide.Invoke();
				this.ExecuteAfter(HideDisableDelay, () =>
				{
					gameObject.SetActive(false);
				});
			}
		}
	}
}
