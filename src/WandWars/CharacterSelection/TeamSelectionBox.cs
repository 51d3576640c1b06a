/*
 * A team picker box for one player on the character selection screen. It either reads left/right
 * from the player's own device or, in CPU mode, up/down from shared menu actions while the box is
 * hovered. Awake must run before SetPlayer, and SetPlayer before SetTeam, because SetTeam reads
 * the copied team list and writes to Player.Team. The State value decides which arrows grow or
 * shrink each frame and which input is read. Select and deselect events move a CPU box between
 * CPUActive and CPUHovered.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using Staple;

namespace WandWars
{
    public class TeamSelectionBox : MonoBehaviour, ISelectHandler, IDeselectHandler
    {
        /// <summary>
        /// Active takes input from the player's own device. CPUActive is a CPU-controlled box that
        /// is not focused. CPUHovered is a focused CPU box that reacts to the shared Up/Down
        /// actions. Inactive reads no input.
        /// </summary>
        public enum SelectionState
        {
            Inactive,
            Active,
            CPUActive,
            CPUHovered
        }

        public SelectionState State { get; private set; }
        public Image Portrait;
        public Image TeamImage;
        public UIArrow ArrowRight;
        public UIArrow ArrowLeft;
        public Text CPUDifficulty;
        public UIArrow CPUArrowDown;
        public UIArrow CPUArrowUp;
        public Image Outline;
        public Color OutlineFrom;
        public Color OutlineTo;
        public float ArrowScaleSpeed = 6f;
        public float BlinkTime = 0.5f;
        public UnityEvent OnValueChanged;
        /// <summary>
        /// Null for bots, because SetPlayer clears the device on the box's own action set.
        /// </summary>
        public InControl.InputDevice Device
        {
            get
            {
                return inputActions.Device;
            }
        }
        /// <summary>
        /// The box's own action set, bound only to this player's device. globalActions is the
        /// shared set handed in by EnableCPUMode.
        /// </summary>
        private MenuActions inputActions;
        private Team[] teams;
        private Vector3 initialLeftArrowScale;
        private Vector3 initialRightArrowScale;
        private MenuActions globalActions;
        private Selectable selectable;
        public Team SelectedTeam { get; private set; }
        public int TeamIndex { get; private set; }
        public Player Player
        {
            get; private set;
        }
        /// <summary>
        /// Stays non-interactable until EnableCPUMode, so the event system can't focus a human
        /// player's box. The arrow scales recorded here are the targets that arrows grow back to.
        /// </summary>
        void Awake()
        {
            inputActions = new MenuActions();
            inputActions.CreateDefaultBindings();
            teams = Game.GlobalResources.Teams.ToArray();
            initialLeftArrowScale = ArrowLeft.transform.localScale;
            initialRightArrowScale = ArrowRight.transform.localScale;
            selectable = GetComponent<Selectable>();
            selectable.interactable = false;
        }

        void OnDestroy()
        {
            inputActions.Destroy();
        }

        /// <summary>
        /// Humans get their device bound to the action set. Bots get a null device, which hides the
        /// left/right arrows in Update and shows the difficulty name instead.
        /// </summary>
        public void SetPlayer(Player player)
        {
            Player = player;
            Portrait.sprite = player.Character.Portrait;
            if (!player.IsBot)
            {
                inputActions.Device = player.InputDevice;
            }
            else
            {
                inputActions.Device = null;
            }
            if (player.IsBot)
            {
                CPUDifficulty.text = player.BotDifficultyName;
            }
            else
            {
                CPUDifficulty.text = string.Empty;
            }
        }

        /// <summary>
        /// Any state except CPUHovered clears the outline, so the blink colour left over from
        /// hovering doesn't stay on screen.
        /// </summary>
        public void SetState(SelectionState state)
        {
            State = state;
            if (State != SelectionState.CPUHovered)
            {
                Outline.color = Color.clear;
            }
        }

        /// <summary>
        /// Wraps the index into range, so with 4 teams, -1 gives 3 and 4 gives 0. The team is
        /// reassigned even when the index doesn't change, but OnValueChanged fires and true comes
        /// back only on a real change. That lets callers play the arrow animation only when the
        /// team moved.
        /// </summary>
        public bool SetTeam(int index)
        {
            int originalTeamIndex = TeamIndex;
            TeamIndex = (int)Mathf.Repeat(index, teams.Length);
            SelectedTeam = teams[TeamIndex];
            Player.Team = SelectedTeam;
            TeamImage.sprite = SelectedTeam.HUDPortrait;
            bool teamChanged = originalTeamIndex != TeamIndex;
            if (teamChanged)
            {
                OnValueChanged.Invoke();
            }
            // Tints the human player's physical device with the team colour. Bots and players
            // without a device are skipped.
            if (!Player.IsBot && Player.InputDevice != null)
            {
                Player.InputDevice.SetDeviceColor(SelectedTeam.Color);
            }
            return teamChanged;
        }

        /// <summary>
        /// Makes the box focusable and stores the shared actions that CPUHovered reads Up/Down
        /// from. It must be called before the box can be hovered, or Update reads a null
        /// globalActions.
        /// </summary>
        public void EnableCPUMode(MenuActions actions)
        {
            selectable.interactable = true;
            globalActions = actions;
            SetState(SelectionState.CPUActive);
        }

        public void DisableCPUMode()
        {
            selectable.interactable = false;
            SetState(SelectionState.Inactive);
        }

        void Update()
        {
            // The side arrows show only when a device is bound, so a bot box in Active state just
            // shrinks them away.
            if (this.State == SelectionState.Active)
            {
                ScaleArrow(CPUArrowDown.transform, Vector3.zero);
                ScaleArrow(CPUArrowUp.transform, Vector3.zero);
                ScaleArrow(ArrowLeft.transform, inputActions.Device != null ? initialLeftArrowScale : Vector3.zero);
                ScaleArrow(ArrowRight.transform, inputActions.Device != null ? initialRightArrowScale : Vector3.zero);
                if (inputActions.Device != null && !Player.IsBot)
                {
                    // else-if means left wins when both are pressed in the same frame.
                    if (inputActions.Left.WasPressed)
                    {
                        bool changed = SetTeam(TeamIndex - 1);
                        if (changed)
                        {
                            ArrowLeft.Interact();
                        }
                    }
                    else if (inputActions.Right.WasPressed)
                    {
                        bool changed = SetTeam(TeamIndex + 1);
                        if (changed)
                        {
                            ArrowRight.Interact();
                        }
                    }
                }
            }
            else
            {
                ScaleArrow(ArrowLeft.transform, Vector3.zero);
                ScaleArrow(ArrowRight.transform, Vector3.zero);
                // Inactive and CPUActive shrink the CPU arrows. Active shrinks them above, so only
                // a hovered CPU box shows them.
                if (this.State == SelectionState.CPUActive || this.State == SelectionState.Inactive)
                {
                    ScaleArrow(CPUArrowDown.transform, Vector3.zero);
                    ScaleArrow(CPUArrowUp.transform, Vector3.zero);
                }
                else if (this.State == SelectionState.CPUHovered)
                {
                    Outline.color = Auto.Wave(BlinkTime, OutlineFrom, OutlineTo);
                    // The CPU arrows reuse the scales recorded from the side arrows in Awake.
                    ScaleArrow(CPUArrowDown.transform, initialLeftArrowScale);
                    ScaleArrow(CPUArrowUp.transform, initialRightArrowScale);
                    // Up moves to the next team and Down to the previous one, wrapping at both
                    // ends through SetTeam.
                    if (globalActions.Up.WasPressed)
                    {
                        bool changed = SetTeam(TeamIndex + 1);
                        if (changed)
                        {
                            CPUArrowUp.Interact();
                        }
                    }
                    else if (globalActions.Down.WasPressed)
                    {
                        bool changed = SetTeam(TeamIndex - 1);
                        if (changed)
                        {
                            CPUArrowDown.Interact();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Losing focus only matters while hovered, and SetState then clears the outline.
        /// </summary>
        public void OnDeselect(BaseEventData eventData)
        {
            if (State == SelectionState.CPUHovered)
            {
                SetState(SelectionState.CPUActive);
            }
        }

        /// <summary>
        /// Only a CPU box in CPUActive state becomes hovered, so focus events on Active or Inactive
        /// boxes change nothing.
        /// </summary>
        public void OnSelect(BaseEventData eventData)
        {
            if (State == SelectionState.CPUActive)
            {
                SetState(SelectionState.CPUHovered);
            }
        }

        /// <summary>
        /// Moves the scale by at most ArrowScaleSpeed per second as a vector distance. At 6 and 60
        /// fps that is 0.1 per frame, so shrinking a (1,1,1) scale to zero (length about 1.73)
        /// takes about 18 frames.
        /// </summary>
        void ScaleArrow(Transform t, Vector3 target)
        {
            t.localScale = Vector3.MoveTowards(t.localScale, target, ArrowScaleSpeed * Time.deltaTime);
        }
    }
}
