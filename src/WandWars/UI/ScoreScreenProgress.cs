/*
 * Shows unlock progress after a match. It adds the human players' points to the saved unlock
 * points, capped at the maximum, and saves them. It then animates the bar from the old total to
 * the new one and shows each new unlock in a popup until Accept is pressed. Reset hides every part
 * and runs on Awake and after each score screen.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Staple.UI;
using Staple;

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

		// The players' points of the match go to the unlock points (unless all content is unlocked in the settings):
		// the bar fills up to the new total, then each thing newly unlocked pops up until a player goes on.
		public IEnumerator Show(MatchBase match)
		{
			if (Game.Settings.DisableXP) yield break;

			int points = match.Players.Where(x => !x.IsBot).Sum(x => x.Points);
			int max = Game.GlobalResources.UnlockPointsMax;
			int previousPoints = Game.Progress.UnlockPoints;
			// Worked example: with 900 saved, 250 earned and a max of 1000, the total becomes
			// 1000, while the text still reads +250.
			Game.Progress.UnlockPoints = Mathf.Min(previousPoints + points, max);
			// Unlocks are worked out and saved before any animation plays.
			List<UnlockItem> unlocks = Game.Progress.UpdateAndGetUnlocks();
			Game.Progress.Save();

			gameObject.SetActive(true);
			ProgressBarObject.SetActive(true);
			PointsText.gameObject.SetActive(true);
			PointsText.text = "+" + points;
			// The bar shows a fraction of max; going from 900 to 1000 of 1000 eases from 0.9 to 1
			// over one second.
			yield return StartCoroutine(Auto.Float(previousPoints, Game.Progress.UnlockPoints, 1f, val => ProgressBar.Value = val / max, EaseType.QuadOut));
			ProgressBarUnlockedObject.SetActive(unlocks.Count > 0);

			// Its own MenuActions listens for Accept during the popups and is destroyed after the
			// last one.
			var actions = new MenuActions();
			actions.CreateDefaultBindings();
			DeviceButton.SetInputDevice(InControl.InputManager.ActiveDevice);
			foreach (UnlockItem unlock in unlocks)
			{
				UnlockMessage.text = "New " + unlock.Type.ToString().ToLower() + " unlocked!";
				UnlockName.text = unlock.DisplayName;
				UnlockDescription.text = unlock.Description;
				UnlockImage.sprite = unlock.Sprite;
				UnlockPopup.SetActive(true);
				FlashEffect.SetActive(true);
				BlurEffect.SetActive(true);
				while (!actions.Accept.WasPressed) yield return null;
				// After Accept, the continue button is selected and the popup stays for 0.4 s
				// before closing. Each later unlock needs a fresh press.
				ContinueButton.Select();
				yield return new WaitForSeconds(0.4f);
				UnlockPopup.SetActive(false);
				FlashEffect.SetActive(false);
				BlurEffect.SetActive(false);
			}
			actions.Destroy();
		}
	}
}
