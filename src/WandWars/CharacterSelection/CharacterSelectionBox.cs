/*
 * One player's seat on the select screen. It owns a MenuActions bound to one device and a
 * character list: the unlocked campaign characters of its CampaignType in campaign order, or the
 * general list. SetState stops the running state coroutine and starts the one named after the new
 * state. Active polls input to browse and confirm, Confirmed handles skins, unconfirm and ready,
 * and the other states only hide controls; the parent panel listens to the events these raise. The
 * characters' shared Confirmed flag is how boxes reserve a pick: browsing skips reserved
 * characters and idle boxes are pushed off them.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Staple;
using UnityEngine.EventSystems;
using InControl;
using System.Linq;
using System;
using Staple.Effects;

namespace WandWars
{
	public class CharacterSelectionBox : MonoBehaviour
	{
		/// <summary>
		/// Each member name must match an IEnumerator method of this class, since SetState starts
		/// the coroutine by the enum's name.
		/// </summary>
		public enum SelectionState
		{
			Inactive,
			Active,
			Confirmed,
			Frozen,
			AIConfiguration,
		}

		/// <summary>
		/// BlinkTime and BlinkDuration feed the portrait flash on confirm; ArrowScaleSpeed is the
		/// per-second rate at which the arrows, accept button and name are scaled.
		/// </summary>
		public float BlinkTime = 0.07f;
		public float BlinkDuration = 0.28f;
		public float ArrowScaleSpeed = 9;

		public event System.Action<CharacterSelectionBox> ReadyToFight;
		public event System.Action<CharacterSelectionBox> PressedConfirm;
		public event System.Action<CharacterSelectionBox> PressedUnconfirm;
		public event System.Action<CharacterSelectionBox> PressedBack;

		/// <summary>
		/// Changed only through SetState, which also swaps the running coroutine.
		/// </summary>
		public SelectionState State { get; private set; }
		/// <summary>
		/// Reads through to the input actions, so SetInputDevice is the way to change it.
		/// </summary>
		public InputDevice Device
		{
			get
			{
				return inputActions.Device;
			}
		}
		public Color PortraitTintColor;
		public UIDeviceButton AcceptButton;
        public GameObject ReadyGraphic;
        public Sprite KeyboardAcceptSprite;
		public Text PlayerNumberText;
		public Text SelectionStateText;
		public UIArrow ArrowRight;
		public UIArrow ArrowLeft;
        public Image Portrait;
        public Text Name;
        public Text Description;
        public Image DescriptionBackground;
		public Graphic[] ColorAffectedGraphics;
		public ParticleSystem[] ConfirmParticles;
        public GameObject AIGraphic;
		public BotSelectionModule BotSelectionModule;
		public Sprite BotPortrait;

		public bool CampaignCharactersOnly;
		public CampaignType CampaignType;

		public SkinSelectionCharacter SkinSelectionCharacter;

		[Space(10)]
		public UnityEvent OnCharacterChange;
		public UnityEvent OnCharacterConfirm;
		public UnityEvent OnSkinChange;

		[Header("Sounds")]
		public AudioClip PreviousNextSound;
		public AudioClip ConfirmSound;
		public AudioClip UnconfirmSound;
		public AudioClip CharacterTakenSound;

		private MenuActions inputActions;
		private int characterIndex;
		private Character[] characters;
		private AudioSource audioSource;
		private Coroutine stateCoroutine;
        public Animator Animator;

		public Character[] Characters
		{
			get
			{
				return characters;
			}
		}

		public int CharacterIndex
		{
			get
			{
				return characterIndex;
			}
		}

		public Character SelectedCharacter
		{
			get
			{
				// Indexes the list directly and relies on SetCharacterIndex wrapping
				// characterIndex into range.
				return characters[characterIndex];
			}
		}

		public CharacterSkin SelectedSkin { get; private set; }

        public CharacterSelectionConfig SelectionConfig { get; set; }

		private void Awake()
		{
			// Bindings are created before any state can poll input, and OnDestroy releases them.
			inputActions = new MenuActions();
			inputActions.CreateDefaultBindings();
			characters = Game.GlobalResources.GetCharacters(false);
            if (CampaignCharactersOnly)
            {
                characters = Game.GlobalResources.GetCharacters(true).Where(x => x.HasCampaign && x.CampaignType == CampaignType && !x.IsCampaignLocked()).OrderBy(x => x.CampaignOrderIndex).ToArray();
            }
            else
            {
				characters = Game.GlobalResources.GetCharacters(false);
            }
			audioSource = GetComponent<AudioSource>();
            // The copy gives each box its own _FlashColor, so a flash on one portrait does not
            // show on the others.
            Portrait.material = new Material(Portrait.material);
			// Inactive reads SelectedCharacter, so the character list has to be loaded before this
			// call.
			SetState(SelectionState.Inactive);
			if (BotSelectionModule != null)
			{
				BotSelectionModule.Initialize();
			}
		}

		private void OnDestroy()
		{
			inputActions.Destroy();
		}

		public void SetCharacterIndex(int index)
		{
			// The sign of the requested step gives the search direction; Mathf.Sign returns 1 for
			// zero, so setting the same index searches forward.
			int dir = (int)Mathf.Sign(index - characterIndex);

			// Mathf.Repeat wraps into range: with 5 characters, -1 becomes 4 and 6 becomes 1.
			characterIndex = (int)Mathf.Repeat(index, characters.Length);
			var character = characters[characterIndex];

			if (State != SelectionState.AIConfiguration && State != SelectionState.Confirmed)
			{
				// Skips characters reserved by other boxes, stepping in dir at most
				// characters.Length times; e.g. with 5 characters, a move right to 2 while 2 and 3
				// are reserved lands on 4.
				int tries = characters.Length;
				while (character.Confirmed && tries-- > 0)
				{
					characterIndex = (int)Mathf.Repeat(characterIndex + dir, characters.Length);
					character = characters[characterIndex];
				}
            }
			Portrait.sprite = State == SelectionState.Confirmed ? character.Portrait : character.PortraitDeselected;
			Name.text = character.Name;
			// Writes into SelectionConfig, so a config must be assigned before the first call.
			SelectionConfig.CharacterIndex = characterIndex;

			foreach (var graphic in ColorAffectedGraphics)
			{
				graphic.color = character.Color;
			}
			foreach (var particle in ConfirmParticles)
			{
				particle.startColor = MathExtensions.Alpha(character.Color, particle.startColor.a);
			}
            if (Description != null)
            {
    			Description.text = character.LongDescription;
                DescriptionBackground.StopAllRoutines("description");
                // Stopping the "description" routines first keeps an earlier blink or scale from
                // running alongside the new ones.
                DescriptionBackground.StartRoutine("description", RendererRoutines.BlinkColorRoutine(DescriptionBackground.canvasRenderer, 0.08f, Color.black, Color.white, 0.32f));
                DescriptionBackground.transform.localScale = new Vector3(0.5f, 0.9f, 1);
                DescriptionBackground.StartRoutine("description", Auto.ScaleTo(DescriptionBackground.transform, Vector3.one, 0.4f, EaseType.BackOut));
            }
        }

        public void SetInputDevice(InputDevice device)
		{
			inputActions.Device = device;
			AcceptButton.SetInputDevice(device);
		}

		/// <summary>
		/// Stopping the old coroutine first keeps just one state loop polling input at a time.
		/// </summary>
		public Coroutine SetState(SelectionState state)
		{
			State = state;
			if (stateCoroutine != null)
			{
				StopCoroutine(stateCoroutine);
			}
			stateCoroutine = StartCoroutine(state.ToString());
			return stateCoroutine;
		}

		IEnumerator Inactive()
		{
			// Leaving a seat releases its character so other boxes can take it.
			SelectedCharacter.Confirmed = false;
			SetInactiveStateVisuals();
			while (true)
			{
				ScaleArrows(Vector3.zero);
				ScaleAcceptButton(Vector3.zero);
				ScaleName(Vector3.zero);
				// Keeps an idle box off any character another box confirms.
				CheckIfCharacterConfirmed();
				yield return null;
			}
		}

		private void SetInactiveStateVisuals()
		{
			this.StopAllRoutines("buttons");
			EnableParticles(false);
			Portrait.color = PortraitTintColor;
			Portrait.sprite = SelectedCharacter.PortraitDeselected;
			Portrait.material.SetColor("_FlashColor", Color.white.Clear());
			AcceptButton.gameObject.SetActive(false);
			ReadyGraphic.transform.localScale = Vector3.zero;
            if (AIGraphic != null)
            {
                AIGraphic.gameObject.SetActive(false);
            }
            if (Device != null)
            {
                Device.SetDefaultDeviceColor();
            }
		}

        /// <summary>
        /// If another box holds this character, jumps 1 to 3 places, and SetCharacterIndex then
        /// skips further taken characters in that direction.
        /// </summary>
        public void CheckIfCharacterConfirmed()
        {
            if (SelectedCharacter.Confirmed)
            {
                SetCharacterIndex(characterIndex + GetRandomConfirmationPushNumber());
            }
        }

		IEnumerator Active()
		{
			// Coming back from Confirmed releases the reservation.
			SelectedCharacter.Confirmed = false;
            if (SkinSelectionCharacter != null)
            {
                SkinSelectionCharacter.DestroySkinPreview();
            }

			EnableParticles(false);
			Portrait.sprite = SelectedCharacter.PortraitDeselected;
			Portrait.material.SetColor("_FlashColor", Color.white.Clear());
			AcceptButton.gameObject.SetActive(true);
			this.StopAllRoutines("buttons");
			this.StartRoutine(Auto.ScaleTo(ReadyGraphic.transform, Vector3.zero, 0.2f, EaseType.BackIn), "buttons");
            if (AIGraphic != null)
            {
                AIGraphic.gameObject.SetActive(false);
            }
			if (Device != null && !SelectionConfig.IsBot)
			{
				Device.SetDefaultDeviceColor();
			}
			while (true)
			{
				if (inputActions.Back.WasPressed)
				{
					if (PressedBack != null)
					{
						PressedBack(this);
					}
				}
				else if (inputActions.Accept.WasPressed)
				{
					// Waits a frame so the Accept press has passed before SetState starts
					// Confirmed, whose first loop pass runs at once and would otherwise read the
					// same press as a ready request.
					yield return null;
					if (SelectedCharacter.Confirmed)
					{
						audioSource.PlayOneShot(CharacterTakenSound);
					}
					else
					{
						audioSource.PlayOneShot(ConfirmSound);
						InputVibrator.Instance.Vibrate(Device, 0.5f, 0.5f);
                        SetState(SelectionState.Confirmed);
						if (PressedConfirm != null)
						{
							PressedConfirm(this);
						}
					}
				}
				else if (inputActions.Left.WasPressed)
				{
					ArrowLeft.Interact();
					SetCharacterIndex(characterIndex - 1);
					audioSource.PlayOneShot(PreviousNextSound);
					if (OnCharacterChange != null)
					{
						OnCharacterChange.Invoke();

					}
				}
				else if (inputActions.Right.WasPressed)
				{
					ArrowRight.Interact();
					SetCharacterIndex(characterIndex + 1);
					audioSource.PlayOneShot(PreviousNextSound);
					if (OnCharacterChange != null)
					{
						OnCharacterChange.Invoke();
					}
				}
                else
                {
                    // Only on a frame with no input is the box checked against characters others
                    // have taken.
                    CheckIfCharacterConfirmed();
                }

				ScaleArrows(Vector3.one);
				ScaleAcceptButton(Vector3.one);
				ScaleName(Vector3.one);

				yield return null;
			}
		}

		IEnumerator Confirmed()
		{
			// Humans reserve their character; bots do not, since ProcessCharacterSelectionData
			// picks their characters later.
			SelectedCharacter.Confirmed = !SelectionConfig.IsBot;
			Portrait.sprite = SelectedCharacter.Portrait;
            StartCoroutine(RendererRoutines.BlinkColorRoutine(Portrait, "_FlashColor", BlinkTime, Color.white.Clear(), (Color.white + SelectedCharacter.Color) / 2, BlinkDuration));

			EnableParticles(true);
			if (SelectionConfig.IsBot)
			{
                Name.text = SelectionConfig.GetDifficultyString();
				Portrait.sprite = BotPortrait;
			}
			else
			{
				AcceptButton.gameObject.SetActive(true);
				AcceptButton.transform.localScale = Vector3.one * 1.5f;

				InputVibrator.Instance.Vibrate(Device, 0.6f, 0.3f);

				if (Device != null)
				{
					Device.SetDeviceColor(SelectedCharacter);
				}
			}


			ReadyGraphic.transform.localScale = Vector3.zero;
			this.StopAllRoutines("buttons");
			this.StartRoutine(Auto.ScaleTo(ReadyGraphic.transform, Vector3.one, 0.3f, EaseType.BackOut), "buttons");

			OnCharacterConfirm.Invoke();
            if (SkinSelectionCharacter && !SelectionConfig.IsBot)
            {
                SkinSelectionCharacter.CreateSkinPreview(SelectedCharacter);
                // Restores this character's last skin from the config by CharacterIndex; the loop
                // below keeps writing the current skin back.
                SkinSelectionCharacter.SetSkinIndex(SelectionConfig.SkinIndeces[CharacterIndex]);
                SkinSelectionCharacter.PlayerController.SpeechBubble.transform.localScale = Vector3.one * 0.05f;
                SkinSelectionCharacter.PlayerController.SpeechBubble.Speech.Say("Ready!");
            }
			while (true)
			{
				if (!SelectionConfig.IsBot)
				{
                    if (SkinSelectionCharacter != null)
                    {
                        SelectedSkin = SkinSelectionCharacter.CurrentSkin;
                        SelectionConfig.SkinIndeces[CharacterIndex] = SkinSelectionCharacter.CurrentSkinIndex;
                    }
                    if (inputActions.Back.WasPressed)
					{
						// Same one-frame wait as in Active, so Active does not read this Back
						// press as a request to leave the panel.
						yield return null;
						audioSource.PlayOneShot(UnconfirmSound);
						SetState(SelectionState.Active);
						if (PressedUnconfirm != null)
						{
							PressedUnconfirm(this);
						}
					}
					else if (inputActions.Accept.WasPressed)
					{
						if (ReadyToFight != null)
						{
							ReadyToFight(this);
						}
					}
					else if (SkinSelectionCharacter != null && SkinSelectionCharacter.HasSkins)
					{
						if (inputActions.Right.WasPressed)
						{
							SkinSelectionCharacter.NextSkin();
							ArrowRight.Interact();
							audioSource.PlayOneShot(PreviousNextSound);
							OnSkinChange.Invoke();

							SkinSelectionCharacter.PlayerController.ActivateImmunity(0.2f);
						}
						else if (inputActions.Left.WasPressed)
						{
							SkinSelectionCharacter.PreviousSkin();
							ArrowLeft.Interact();
							audioSource.PlayOneShot(PreviousNextSound);
							OnSkinChange.Invoke();

							SkinSelectionCharacter.PlayerController.ActivateImmunity(0.2f);
						}
					}
				}
				// Arrows show only for a human whose character has skins to cycle; the name shows
				// only for bots, where it holds the difficulty text.
				ScaleArrows(!SelectionConfig.IsBot && SkinSelectionCharacter != null && SkinSelectionCharacter.HasSkins ? Vector3.one : Vector3.zero);
				ScaleAcceptButton(Vector3.zero);
				ScaleName(SelectionConfig.IsBot ? Vector3.one : Vector3.zero);

				yield return null;
			}
		}


		IEnumerator AIConfiguration()
		{
			SelectedCharacter.Confirmed = false;
			SetInactiveStateVisuals();
			while (true)
			{
				ScaleArrows(Vector3.zero);
				ScaleAcceptButton(Vector3.zero);

				yield return null;
			}
		}

		/// <summary>
		/// Ends at once, so a frozen box runs no loop and ignores input until SetState is called
		/// again.
		/// </summary>
		private IEnumerator Frozen()
		{
			yield break;
		}

		private void EnableParticles(bool value)
		{
			foreach (var particle in ConfirmParticles)
			{
				particle.EnableEmission(value);
			}
		}

		private void ScaleArrows(Vector3 scale)
		{
			// The left arrow's x scale is the negated target, mirroring the right arrow;
			// MoveTowards moves at most ArrowScaleSpeed units per second.
			ArrowLeft.transform.localScale = Vector3.MoveTowards(ArrowLeft.transform.localScale, new Vector3(-scale.x, scale.y, scale.z), ArrowScaleSpeed * Time.deltaTime);
			ArrowRight.transform.localScale = Vector3.MoveTowards(ArrowRight.transform.localScale, scale, ArrowScaleSpeed * Time.deltaTime);
		}

		private void ScaleAcceptButton(Vector3 scale)
		{
			AcceptButton.transform.localScale = Vector3.MoveTowards(AcceptButton.transform.localScale, scale, ArrowScaleSpeed * Time.deltaTime);
		}

		private void ScaleName(Vector3 scale)
		{
			Name.transform.localScale = Vector3.MoveTowards(Name.transform.localScale, scale, ArrowScaleSpeed * Time.deltaTime);
		}

		private int GetRandomConfirmationPushNumber()
		{
			// Random.Range(1, 4) gives 1, 2 or 3 because its upper bound is exclusive, and
			// RandomUtility.Sign supplies the direction.
			return (int)RandomUtility.Sign() * UnityEngine.Random.Range(1, 4);
		}
	}
}
