/*
 * Card-choice screen. Show builds one card from the given sprite, fades the canvas group in on
 * unscaled time, then polls its own MenuActions until Accept is pressed. The first choice calls
 * onCardPickedUp and any other calls onCardLeft. After that, Enabled turns false, Update fades the
 * group to zero, and the screen destroys its whole GameObject. SetInputDevice must be called
 * before any input is read, and OnDestroy releases the actions it created.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using InControl;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;
using WandWars;

namespace WandWars
{
	public class SpellCardSelectionScreen : MonoBehaviour
	{
		public bool Enabled;
		public float ShowSpeed = 5;
		public float CardShowInterval = 0.15f;
		public List<PerkCard> Choices = new List<PerkCard>();
		public Image CharacterPortrait;
		public Image CharacterPortraitFrame;
		public Text CardDescription;
		public Transform CardContainer;
		public PerkCard CardPrefab;
		public GameObject Disclaimer;
		public GameObject Instructions;
		public GameObject CardAlreadyPickedUpWarning;
		public UIDeviceButton DeviceButton;

		public AudioSource AudioSource;
		public AudioClip SelectionSound;
		public AudioClip AppearanceSound;

		private int selectedCardIndex;
		private MenuActions menuActions;
		private CanvasGroup canvasGroup;

		void Awake()
		{
			canvasGroup = GetComponent<CanvasGroup>();
			canvasGroup.alpha = 0;
			// Lets the selection and appearance sounds play while the audio listener is paused.
			AudioSource.ignoreListenerPause = true;
		}

		public void SetInputDevice(InputDevice device)
		{
			menuActions = new MenuActions();
			menuActions.Device = device;
			menuActions.CreateDefaultBindings();
			DeviceButton.SetInputDevice(menuActions.Device);
		}

		void OnDestroy()
		{
			if (menuActions != null)
			{
				menuActions.Destroy();
			}
		}

		public Coroutine Show(Sprite image, string description, Action onCardPickedUp, Action onCardLeft, bool showDisclaimer = false, bool showInstructions = true)
		{
			return StartCoroutine(ShowAsync(image, description, onCardPickedUp, onCardLeft, showDisclaimer, showInstructions));
		}

		private IEnumerator ShowAsync(Sprite image, string description, Action onCardPickedUp, Action onCardLeft, bool showDisclaimer, bool showInstructions)
		{
			Enabled = true;
			Disclaimer.SetActive(showDisclaimer);
			Instructions.SetActive(showInstructions);
			CardDescription.text = description;

			var newUICard = CreateCard(image);
			newUICard.PerkName.text = string.Empty;

			SetActiveCard(0);

			StartCoroutine(PlayShowEffectAsync(new PerkCard[] { newUICard }));

			// Unscaled delta keeps the fade moving when Time.timeScale is 0.
			while (canvasGroup.alpha < 1)
			{
				canvasGroup.alpha = Mathf.MoveTowards(canvasGroup.alpha, Enabled ? 1 : 0, Time.unscaledDeltaTime * ShowSpeed);
				yield return null;
			}

			while (true)
			{
				// Without a device or any choices, the loop just yields each frame.
				if (menuActions != null && Enabled && Choices.Count > 0)
				{
					if (menuActions.Right.WasPressed)
					{
						// SetActiveCard clamps, so Right on the last card or Left on the first
						// keeps the selection in place.
						SetActiveCard(selectedCardIndex + 1);
					}
					else if (menuActions.Left.WasPressed)
					{
						SetActiveCard(selectedCardIndex - 1);
					}
					if (menuActions.Accept.WasPressed)
					{
						var card = Choices[selectedCardIndex];
						card.ScalingEffect.Scale();
						AudioSource.PlayOneShot(SelectionSound);

						if (selectedCardIndex == 0)
						{
							onCardPickedUp();
						}
						else
						{
							onCardLeft();
						}

						Enabled = false;

						// Update performs the fade-out; this loop only waits for alpha to reach 0
						// before destroying the object.
						while (canvasGroup.alpha > 0)
						{
							yield return null;
						}
						Destroy(gameObject);
					}
				}
				yield return null;
			}
		}

		private void SetActiveCard(int index)
		{
			// With no choices, Mathf.Clamp(0, 0, -1) yields -1 and the loop below is skipped. The
			// input loop's Choices.Count check keeps that index from being used.
			selectedCardIndex = Mathf.Clamp(index, 0, Choices.Count - 1);
			for (int i = 0; i < Choices.Count; i++)
			{
				if (selectedCardIndex == i)
				{
					Choices[i].State = PerkCard.PerkCardState.Hovered;
				}
				else
				{
					Choices[i].State = PerkCard.PerkCardState.Normal;
				}
			}
		}

		void Update()
		{
			canvasGroup.alpha = Mathf.MoveTowards(canvasGroup.alpha, Enabled ? 1 : 0, Time.unscaledDeltaTime * ShowSpeed);
		}

		private IEnumerator PlayShowEffectAsync(params PerkCard[] cards)
		{
			// Each card scales and plays the appearance sound, and the next one follows
			// CardShowInterval seconds later in scaled time.
			foreach (var card in cards)
			{
				card.ScalingEffect.Scale();
				AudioSource.PlayOneShot(AppearanceSound);
				yield return new WaitForSeconds(CardShowInterval);
			}
		}

		private PerkCard CreateCard(Sprite image)
		{
			var instance = Instantiate(CardPrefab);
			instance.transform.SetParent(CardContainer, false);
			instance.Image.sprite = image;
			return instance;
		}
	}
}
