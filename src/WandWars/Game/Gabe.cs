/*
 * Plays the game's menus with no person at the controls by sending button presses through an
 * InControl device that code controls. GabeInputDevice keeps a pressed flag for each control.
 * Press and Release write these flags, and its Update reports them to InControl on each input
 * tick. Gabe attaches one such device in Awake. Its Start coroutine then loops forever: it walks
 * the main menu into the campaign panel once per character index until NumCampaigns runs are
 * started, then into endless trials until NumTrials runs are counted, and then starts over. Every
 * button tap goes through PressAndWait, which holds a control down for one frame and then pauses.
 */
namespace WandWars
{
    using InControl;
    using Staple;
    using System.Collections;
   
    using System.Collections.Generic;
    using UnityEngine;

    public class GabeInputDevice : InputDevice
    {
        /// <summary>
        /// Pressed flag for each of the nine controls registered in the constructor. Press or
        /// Release on any other control adds a key that Update never reads.
        /// </summary>
        private Dictionary<InputControlType, bool> controlState;

        public GabeInputDevice() : base("Gabe")
        {
            this.controlState = new Dictionary<InputControlType, bool>()
            {
                { InputControlType.LeftStickLeft, false },
                { InputControlType.LeftStickRight, false },
                { InputControlType.LeftStickUp, false },
                { InputControlType.LeftStickDown, false },
                { InputControlType.Action1, false },
                { InputControlType.Action2, false },
                { InputControlType.Action3, false },
                { InputControlType.Action4, false },
                { InputControlType.Menu, false }
            };

            AddControl(InputControlType.LeftStickLeft, "Left Stick Left");
            AddControl(InputControlType.LeftStickRight, "Left Stick Right");
            AddControl(InputControlType.LeftStickUp, "Left Stick Up");
            AddControl(InputControlType.LeftStickDown, "Left Stick Down");
            AddControl(InputControlType.Action1, "A");
            AddControl(InputControlType.Action2, "B");
            AddControl(InputControlType.Action3, "X");
            AddControl(InputControlType.Action4, "Y");
            AddControl(InputControlType.Menu, "Menu");
        }
        /// <summary>
        /// Pushes every flag into its control, then Commit closes the tick. A control set by Press
        /// is reported as down on each tick until Release clears it.
        /// </summary>
        public override void Update(ulong updateTick, float deltaTime)
        {
            UpdateWithState(InputControlType.LeftStickLeft, controlState[InputControlType.LeftStickLeft], updateTick, deltaTime);
            UpdateWithState(InputControlType.LeftStickRight, controlState[InputControlType.LeftStickRight], updateTick, deltaTime);
            UpdateWithState(InputControlType.LeftStickUp, controlState[InputControlType.LeftStickUp], updateTick, deltaTime);
            UpdateWithState(InputControlType.LeftStickDown, controlState[InputControlType.LeftStickDown], updateTick, deltaTime);
            UpdateWithState(InputControlType.Action1, controlState[InputControlType.Action1], updateTick, deltaTime);
            UpdateWithState(InputControlType.Action2, controlState[InputControlType.Action2], updateTick, deltaTime);
            UpdateWithState(InputControlType.Action3, controlState[InputControlType.Action3], updateTick, deltaTime);
            UpdateWithState(InputControlType.Action4, controlState[InputControlType.Action4], updateTick, deltaTime);
            UpdateWithState(InputControlType.Menu, controlState[InputControlType.Menu], updateTick, deltaTime);
            Commit(updateTick, deltaTime);
        }

        public void Press(InputControlType control)
        {
            this.controlState[control] = true;
        }

        public void Release(InputControlType control)
        {
            this.controlState[control] = false;
        }
    }

    public class Gabe : MonoBehaviour
    {
        private GabeInputDevice input;
        private GabeObjective objective;
        /// <summary>
        /// Character index that the next campaign run selects. It also counts the runs started,
        /// which the phase loop checks against NumCampaigns.
        /// </summary>
        private int campaignIndex;
        private int trialRunIndex;
        public int NumCampaigns = 6;
        public int NumTrials = 6;
        public GabeObjective CurrentObjective => this.objective;

        /// <summary>
        /// Switches phase and resets both counters. Start calls this at the head of each phase, and
        /// a call from elsewhere with another objective ends the running phase loop at its next
        /// check.
        /// </summary>
        public void SetGabeObjective(GabeObjective objective)
        {
            this.objective = objective;
            this.campaignIndex = 0;
            this.trialRunIndex = 0;
        }
        private void Awake()
        {
            input = new GabeInputDevice();
            InputManager.AttachDevice(input);
        }

        IEnumerator Start()
        {
            while (true)
            {
                SetGabeObjective(GabeObjective.TestCampaign);
                while (objective == GabeObjective.TestCampaign && campaignIndex < NumCampaigns)
                {
                    // Acts only from the lobby. The 1.2 s wait lets the lobby settle before its
                    // panels are read.
                    if (Game.State is GameLobby)
                    {
                        yield return new WaitForSeconds(1.2f);
                        while (GameLobby.CurrentPanel.name == "main_menu")
                        {
                            RectTransformCarousel mainMenuCarousel = GameObject.FindObjectOfType<MainMenuPanel>().MainMenuCarousel;
                            // Taps left until the carousel sits on item 0, then confirms. For
                            // example, from item 2 that is two taps 0.1 s apart, then Action1 and
                            // a 1 s pause.
                            while (mainMenuCarousel.CurrentItemIndex != 0)
                            {
                                yield return PressAndWait(InputControlType.LeftStickLeft, 0.1f);
                            }

                            yield return PressAndWait(InputControlType.Action1, 1);
                            yield return null;
                        }

                        while (Game.State is GameLobby && GameLobby.CurrentPanel.name == "campaign")
                        {
                            // Taps left until the character box reports the index of the next run,
                            // so index 0 is played first, then 1, and so on.
                            while ((GameLobby.CurrentPanel as CampaignCharacterSelection).CharacterBox.CharacterIndex != this.campaignIndex)
                            {
                                yield return PressAndWait(InputControlType.LeftStickLeft, 0.1f);
                            }
                            // Counted before confirming, so the phase loop already sees the run as
                            // started while the match is still loading.
                            this.campaignIndex++;
                            // Three confirms half a second apart, then a 3 s wait. The loop
                            // repeats only while the lobby still shows the campaign panel.
                            yield return PressAndWait(InputControlType.Action1, .5f);
                            yield return PressAndWait(InputControlType.Action1, .5f);
                            yield return PressAndWait(InputControlType.Action1, .5f);
                            yield return new WaitForSeconds(3.0f);
                        }

                        // While a match is running, presses Action1 once a second until Game.State
                        // is a GameLobby again.
                        while (!(Game.State is GameLobby))
                        {
                            yield return PressAndWait(InputControlType.Action1, 1);
                        }
                    }
                    yield return null;
                }

                SetGabeObjective(GabeObjective.TestTrials);
                while (objective == GabeObjective.TestTrials && trialRunIndex < NumTrials)
                {
                    if (Game.State is GameLobby)
                    {
                        yield return new WaitForSeconds(1.2f);
                        while (GameLobby.CurrentPanel.name == "main_menu")
                        {
                            RectTransformCarousel mainMenuCarousel = GameObject.FindObjectOfType<MainMenuPanel>().MainMenuCarousel;
                            // Moves toward item 1 from either side: right when below it, left when
                            // above it.
                            while (mainMenuCarousel.CurrentItemIndex != 1)
                            {
                                if (mainMenuCarousel.CurrentItemIndex < 1)
                                    yield return PressAndWait(InputControlType.LeftStickRight, 0.1f);
                                else
                                    yield return PressAndWait(InputControlType.LeftStickLeft, 0.1f);
                            }

                            yield return PressAndWait(InputControlType.Action1, 1);
                            yield return null;
                        }

                        // Confirms every 3 s for as long as the endless trials panel stays up.
                        while (Game.State is GameLobby && GameLobby.CurrentPanel.name == "endless_trials")
                        {
                            yield return PressAndWait(InputControlType.Action1, 3.0f);
                        }
                        
                        // Counted once per pass through this lobby branch, after the trials panel
                        // has been left.
                        this.trialRunIndex++;
                        while (!(Game.State is GameLobby))
                        {
                            yield return PressAndWait(InputControlType.Action1, 1);
                        }
                    }
                    yield return null;
                }

                // Yields one frame, then the outer loop restarts with a fresh campaign phase.
                yield return null;
            }
        }

        /// <summary>
        /// Returns the Coroutine so Start can yield on it and resume only after the tap and its
        /// pause have both finished.
        /// </summary>
        private Coroutine PressAndWait (InputControlType control, float t)
        {
            return StartCoroutine(PressAndWaitAsync(control, t));
        }

        private IEnumerator PressAndWaitAsync (InputControlType control, float t)
        {
            input.Press(control);
            // Keeps the control down across one frame, so at least one device Update can report it
            // as pressed before Release clears it.
            yield return null;
            input.Release(control);
            yield return new WaitForSeconds(t);
        }
    }
}
