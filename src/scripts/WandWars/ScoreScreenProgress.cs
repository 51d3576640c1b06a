using UnityEngine;
using UnityEngine.UI;
using Staple.Timing;
using Staple.UI;
using Staple;
using Staple.Audio;

namespace WandWars
{
	public class ScoreScreenProgress : MonoBehaviour
	{
		// Progression Bar
		public GameObject ProgressBarObject;
		public UIBarTiled ProgressBar;
		public GameObject ProgressBarUnlockedObject;
		public Text PointsText;

		// Unlock pop-up
		public GameObject UnlockPopup;
		public GameObject FlashEffect;
		public GameObject BlurEffect;
		public Text UnlockMessage;
		public Text UnlockName;
		public Text UnlockDescription;
		public Image UnlockImage;
		public UIDeviceButton DeviceButton;
		public MenuButton ContinueButton;

		private void Awake()
		{
			Reset();
		}

		public void Reset()
		{
			ProgressBarObject.SetActive(false);
			ProgressBarUnlockedObject.SetActive(false);
			PointsText.gameObject.SetActive(false);
			UnlockPopup.SetActive(false);
			ProgressBarUnlockedObject.SetActive(false);
			FlashEffect.SetActive(false);
			BlurEffect.SetActive(false);
		}
	}
}
