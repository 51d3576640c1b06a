/*
 * Drives a player-select panel built from its CharacterSelectionBox children. On Enter it gives
 * each box a selection config from the shared UI settings, binds attached input devices to boxes
 * by position, and subscribes to the boxes' confirm, unconfirm, back and ready events and to
 * device attach and detach. Box events show or hide the ready button based on the `ready` count. A
 * ready-to-fight press writes the Player list to GameLobby.Players and moves to the next panel.
 * Run polls menu input and, on Action3, switches every box into bot configuration until Back is
 * pressed, then restores each box's state; Exit removes the subscriptions Enter made.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using InControl;
using System.Linq;
using Staple;

namespace WandWars
{
	public class CharacterSelection : Panel
	{
		/// <summary>
		/// Number of confirmed boxes, humans and bots together, needed before `ready` can be true;
		/// at least one of them must also be human.
		/// </summary>
		public int MinimumConfirmedPlayers = 2;
		public MenuButton ReadyButton;
        public MenuButton ResetAllButton;
        public UIDeviceButton ReadyDeviceButton;

        public MenuButton BotEnterButton;
        public MenuButton BotExitButton;

        /// <summary>
        /// Filled once in Awake in hierarchy order; a box's position here is its player number, its
        /// config slot and its device slot.
        /// </summary>
        protected CharacterSelectionBox[] boxes;
		private BotSelectionModule[] modules;

		protected override void Awake()
		{
			base.Awake();	
			boxes = GetComponentsInChildren<CharacterSelectionBox>();
			// Parallel to boxes, so modules[i] is the bot module of boxes[i] and Run can select a
			// module by box index.
			modules = boxes.Select(x => x.BotSelectionModule).ToArray();
		}

		public override void Enter()
		{
			base.Enter();
			if (BotEnterButton != null)
			{
                BotEnterButton.gameObject.SetActive(true);
                BotExitButton.gameObject.SetActive(false);
            }
            if (ReadyButton != null)
            {
                ReadyButton.gameObject.SetActive(false);
			}

            // Boxes skip characters whose Confirmed flag is set, so flags left over from an
            // earlier visit are cleared before any box picks an index.
            foreach (Character character in Game.GlobalResources.GetCharacters(true))
            {
                character.Confirmed = false;
            }

			for (int i = 0; i < boxes.Length; i++)
			{
				CharacterSelectionBox box = boxes[i];
                // The config must be assigned before SetCharacterIndex below, which writes the
                // chosen index into box.SelectionConfig.
                SetSelectionConfig(box, i);
				// Devices are handed out by index; with 2 devices and 4 boxes, boxes 0 and 1 are
				// rebound and boxes 2 and 3 keep whatever device they were already bound to.
				if (i < InputManager.Devices.Count)
				{
					box.SetInputDevice(InputManager.Devices[i]);
				}
                // Clamping keeps a stored index inside this box's list, e.g. a stored 7 with 5
                // characters becomes 4; SetCharacterIndex may still step on past a character that
                // is already taken.
                box.SetCharacterIndex(Mathf.Clamp(box.SelectionConfig.CharacterIndex, 0, box.Characters.Length - 1));
                // Bots start confirmed, humans with a device start active and empty seats start
                // inactive; Run applies the same order when bot setup ends.
                if (box.SelectionConfig.IsBot)
				{
					box.SetState(CharacterSelectionBox.SelectionState.Confirmed);
				}
				else if (box.Device != null)
				{
					box.SetState(CharacterSelectionBox.SelectionState.Active);
				}
				else
				{
					box.SetState(CharacterSelectionBox.SelectionState.Inactive);
				}

				box.ReadyToFight += OnReadyToFight;
				box.PressedBack += OnPressedBack;
				box.PressedConfirm += OnPressedConfirm;
				box.PressedUnconfirm += OnPressedUnconfirm;
			}
			// The hot-plug handlers are removed again in both Exit and OnDestroy.
			InputManager.OnDeviceAttached += AddDevice;
			InputManager.OnDeviceDetached += RemoveDevice;
		}

        /// <summary>
        /// Campaign boxes all share the one campaign config; other boxes read the entry at their
        /// own index, so CharacterSelectionConfig needs an entry for every non-campaign box.
        /// </summary>
        protected virtual void SetSelectionConfig(CharacterSelectionBox box, int boxIndex)
        {
            if (box.CampaignCharactersOnly)
            {
                box.SelectionConfig = Game.UISettings.CampaignSelectionConfig;
            }
            else
            {
                box.SelectionConfig = Game.UISettings.CharacterSelectionConfig[boxIndex];
            }
        }

		public override void Exit()
		{
			base.Exit();
			if (ReadyButton != null)
			{
				ReadyButton.gameObject.SetActive(false);
			}

			for (int i = 0; i < boxes.Length; i++)
			{
				CharacterSelectionBox box = boxes[i];
				box.ReadyToFight -= OnReadyToFight;
				box.PressedBack -= OnPressedBack;
				box.PressedConfirm -= OnPressedConfirm;
				box.PressedUnconfirm -= OnPressedUnconfirm;
				// Stores the final pick so the next Enter starts from it through the clamp there.
				box.SelectionConfig.CharacterIndex = box.CharacterIndex;
			}
			InputManager.OnDeviceAttached -= AddDevice;
			InputManager.OnDeviceDetached -= RemoveDevice;
		}

		/// <summary>
		/// Handles destruction while the panel is still entered, when Exit has not yet removed the
		/// handlers from the static InputManager events.
		/// </summary>
		private void OnDestroy()
		{
			InputManager.OnDeviceAttached -= AddDevice;
			InputManager.OnDeviceDetached -= RemoveDevice;
		}

		/// <summary>
		/// A new device goes to the first box without one, in array order; a bot box takes the
		/// device but keeps its state, and if every box already has a device the new one is
		/// ignored.
		/// </summary>
		private void AddDevice(InputDevice device)
		{
			foreach (var item in boxes)
			{
				if (item.Device == null)
				{
					item.SetInputDevice(device);
					if (!item.SelectionConfig.IsBot)
					{
						item.SetState(CharacterSelectionBox.SelectionState.Active);
					}
					break;

				}
			}
		}

		/// <summary>
		/// Only the first box holding this device is cleared; a bot box loses the device but stays
		/// in its current state.
		/// </summary>
		private void RemoveDevice(InputDevice device)
		{
			foreach (var item in boxes)
			{
				if (item.Device == device)
				{
					item.SetInputDevice(null);
					if (!item.SelectionConfig.IsBot)
					{
					    item.SetState(CharacterSelectionBox.SelectionState.Inactive);
                    }
                    break;
				}
			}
		}

		/// <summary>
		/// Polls once per frame; Action3 opens bot configuration, and inside it Back returns to
		/// normal selection while Action4 resets every box's difficulty.
		/// </summary>
		protected override IEnumerator Run()
		{
			while (true)
			{
				if (menuActions.Action3.WasPressed)
				{
					// Releases every character so no reservation survives into bot configuration.
					Array.ForEach(boxes[0].Characters, x => x.Confirmed = false);
					// Starts at 3 and is lowered to the first box index that has no device or is a
					// bot; with humans in boxes 0 and 1 and box 2 empty it ends at 2, and with no
					// such box modules[3] is selected.
					int firstSelectedIndex = 3;
					for (int i = 0; i < boxes.Length; i++)
					{
					    CharacterSelectionBox box = boxes[i];
						if (box.Device == null || box.SelectionConfig.IsBot)
                        {
                            firstSelectedIndex = Mathf.Min(i, firstSelectedIndex);
                        }
						box.SetState(CharacterSelectionBox.SelectionState.AIConfiguration);
						if (i > 0)
						{
						    box.BotSelectionModule.SetState(BotSelectionModule.SelectionState.Inactive);
						}
						box.Name.text = string.Empty;
                    }

                    for (int i = 0; i < boxes.Length; i++)
					{
						var box = boxes[i];
						box.BotSelectionModule.PlayerTypeCarousel.Refresh();
					}

					BotEnterButton.gameObject.SetActive(false);
					BotExitButton.gameObject.SetActive(true);
					BotExitButton.Select();
					ReadyButton.gameObject.SetActive(false);
					ResetAllButton.gameObject.SetActive(true);
					// Waits a frame, after the button visibility changes and BotExitButton takes
					// selection, before moving selection to a bot module.
					yield return null;

					EventSystem.current.SetSelectedGameObject(modules[firstSelectedIndex].gameObject);

					while (true)
					{
						if (menuActions.Back.WasPressed)
						{
							break;
						}
						else if (menuActions.Action4.WasPressed)
						{
							for (int i = 0; i < boxes.Length; i++)
							{
								CharacterSelectionBox box = boxes[i];
								// Writes -1 into every box's difficulty and refreshes each
								// carousel so it displays the new value.
								box.SelectionConfig.Difficulty = -1;
								box.BotSelectionModule.PlayerTypeCarousel.Refresh();
							}
							ResetAllButton.Select();
						}
						yield return null;
					}

					ResetAllButton.gameObject.SetActive(false);
                    ReadyButton.Exit();
					ReadyButton.gameObject.SetActive(false);
					BotEnterButton.gameObject.SetActive(true);
					BotEnterButton.Select();
					BotExitButton.gameObject.SetActive(false);
                    // Lets a frame pass after the buttons switch back before the boxes return to
                    // their normal states.
                    yield return null;

                    foreach (var box in boxes)
                    {
                        // Moves a box off any character another box has confirmed in the meantime,
                        // before its state is restored.
                        box.CheckIfCharacterConfirmed();
                        if (box.SelectionConfig.IsBot)
                        {
                            box.SetState(CharacterSelectionBox.SelectionState.Confirmed);
                        }
                        else if (box.Device != null)
                        {
                            box.SetState(CharacterSelectionBox.SelectionState.Active);
                        }
                        else
                        {
                            box.SetState(CharacterSelectionBox.SelectionState.Inactive);
                        }

						box.BotSelectionModule.SetState(BotSelectionModule.SelectionState.Hidden);
				    }
				}

                yield return null;
			}
		}

		/// <summary>
		/// Freezing every box ends its input coroutine, so no box reacts to input once the panel
		/// changes; Next does the same.
		/// </summary>
		public override void Previous()
		{
			base.Previous();
			foreach (var box in boxes)
			{
				box.SetState(CharacterSelectionBox.SelectionState.Frozen);
			}
		}

		public override void Next()
		{
			base.Next();
			foreach (var box in boxes)
			{
				box.SetState(CharacterSelectionBox.SelectionState.Frozen);
			}
		}

		/// <summary>
		/// Shows the ready button only if this confirmation brings the count up to the `ready`
		/// threshold.
		/// </summary>
		private void OnPressedConfirm(CharacterSelectionBox box)
		{
			if (ready && ReadyButton != null)
			{
				ReadyButton.gameObject.SetActive(true);
				ReadyButton.Enter();
			}
		}

		/// <summary>
		/// Hides the ready button only once this unconfirm drops the count below the threshold.
		/// </summary>
		protected void OnPressedUnconfirm(CharacterSelectionBox box)
		{
			if (!ready && ReadyButton != null)
			{
				ReadyButton.Exit();
				ReadyButton.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// A ready press from a confirmed box proceeds only while the panel is ready; otherwise it
		/// is ignored.
		/// </summary>
		private void OnReadyToFight(CharacterSelectionBox box)
		{

			if (ready)
			{
                if (ReadyButton != null)
                {
                    ReadyButton.Select();
                }
				ProcessCharacterSelectionData();
				Next();
			}
		}

		private void OnPressedBack(CharacterSelectionBox box)
		{
			PressedBack(box);
		}

        /// <summary>
        /// Goes back only while the event system sends navigation events; subclasses can override
        /// this.
        /// </summary>
        protected virtual void PressedBack(CharacterSelectionBox box)
        {
            if (EventSystem.current.sendNavigationEvents)
			{
				Previous();
			}
        }

		/// <summary>
		/// Builds one Player per confirmed box and uses the box index as the PlayerNumber, so
		/// confirmed boxes 0 and 2 give (PlayerNumber)0 and (PlayerNumber)2 with no player 1.
		/// </summary>
		protected List<Player> ProcessCharacterSelectionData()
		{
			List<Player> players = new List<Player>();
			for (int i = 0; i < boxes.Length; i++)
			{
				CharacterSelectionBox box = boxes[i];
				if (box.State == CharacterSelectionBox.SelectionState.Confirmed)
				{
					Character character = box.SelectedCharacter;
					if (box.SelectionConfig.IsBot)
					{
						// A bot ignores its box's pick and takes a random character not yet
						// confirmed, then marks it so later bots in this loop skip it; human picks
						// are already marked by their box's Confirmed state.
						character = Game.GlobalResources.GetCharacters(true).Where(x => x.Confirmed == false).ToList().PickRandom();
						character.Confirmed = true;
					}

					Player player = new Player(character, (PlayerNumber)i, box.Device, null, box.SelectionConfig.IsBot);
                    if (!box.SkinSelectionCharacter.IsUsingDefaultSkin)
                    {
                        player.CharacterSkin = box.SelectedSkin;
                    }
                    // For bots this replaces any skin chosen above with a coin flip between the
                    // default (null) and a random skin.
                    if (box.SelectionConfig.IsBot && character.Skins != null && character.Skins.Length > 0)
                    {
                        player.CharacterSkin = Staple.RandomUtility.Bool() ? null : character.Skins.PickRandom();
                    }
                    player.BotDifficulty = box.SelectionConfig.Difficulty;
					players.Add(player);
				}
			}
			GameLobby.Players = players;
			return players;
		}

        /// <summary>
        /// Counts confirmed boxes in order and returns as soon as MinimumConfirmedPlayers are
        /// reached with at least one human; with the default 2, one bot plus one human is ready but
        /// two bots are not.
        /// </summary>
        private bool ready
        {
			get
			{
				int confirmedCount = 0;
				int humanConfirmedCount = 0;

				for (int i = 0; i < boxes.Length; i++)
				{
					CharacterSelectionBox box = boxes[i];
					if (box.State == CharacterSelectionBox.SelectionState.Confirmed)
					{
						confirmedCount++;
						if (!box.SelectionConfig.IsBot)
						{
							humanConfirmedCount++;
						}
						if (confirmedCount >= MinimumConfirmedPlayers && humanConfirmedCount > 0)
						{
							return true;
						}
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Does nothing, so selection is left to Run and the button handling.
		/// </summary>
		public override void TrySetSelectedGameObject()
		{
		}
	}
}
