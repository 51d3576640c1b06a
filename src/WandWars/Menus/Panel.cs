/*
 * Base menu panel that moves between linked panels. Next and Previous stop input, wait a delay,
 * then Exit this panel and Enter the target. Enter activates the panel, makes it
 * GameLobby.CurrentPanel and restores its selection. After InputActiveDelay it turns navigation
 * back on and starts the Run coroutine, which polls Back. Exit turns off interaction and
 * deactivates the object after DisableDelay unless the panel was entered again in the meantime.
 * OnEnable creates the menu input actions and OnDisable destroys them, so they only exist while
 * the panel is active.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using Staple;

namespace WandWars
{
    [RequireComponent(typeof(CanvasGroup))]
    public class Panel : MonoBehaviour 
    {	
        public Panel NextPanel;
        public float TransitionDelay;
        public float PreviousTransitionDelay;
        public float DisableDelay;
        /// <summary>
        /// Seconds after Enter before navigation events resume and Run starts; during this window
        /// Back is not polled.
        /// </summary>
        public float InputActiveDelay = 0.3f;
        /// <summary>
        /// Set by the panel whose Next leads here; Previous returns to it and does nothing while it
        /// is null.
        /// </summary>
        public Panel PreviousPanel { get; set; }
        public UIDeviceButton[] UIDeviceButtons;
        public UnityEvent OnEnter;
        public UnityEvent OnExit;
        public UnityEvent OnGoToPrevious;

        protected MenuActions menuActions;
        /// <summary>
        /// True from Exit until the next Enter; the delayed deactivation in Exit checks it, so a
        /// panel re-entered within DisableDelay stays active.
        /// </summary>
        protected bool disable;
        protected CanvasGroup canvasGroup;
        /// <summary>
        /// Saved by StopInput when leaving and restored by TrySetSelectedGameObject on the next
        /// Enter.
        /// </summary>
        protected GameObject lastSelectedGameObject;

        protected virtual void Awake()
        {
            canvasGroup = gameObject.GetComponent<CanvasGroup>();
        }

        public void SetNextPanel(Panel panel)
        {
            NextPanel = panel;
        }
	
        public virtual void Enter()
        {
            gameObject.SetActive(true);
            canvasGroup.interactable = true;
            GameLobby.CurrentPanel = this;
            TrySetSelectedGameObject();
            OnEnter.Invoke();
            disable = false;
            this.ExecuteAfter(InputActiveDelay, () => {
                UnityEngine.EventSystems.EventSystem.current.sendNavigationEvents = true;
                StartCoroutine("Run");
            });

            // If every device is a keyboard, the first device drives the button prompts; otherwise
            // the first non-keyboard device is used.
            var onlyKeyboards = InControl.InputManager.Devices.All(x => x.Name.ToLower().StartsWith("keyboard"));
            InControl.InputDevice newDevice = null;

            if (onlyKeyboards)
            {
                newDevice = InControl.InputManager.Devices[0];
            }
            else
            {
                newDevice = InControl.InputManager
                    .Devices
                    .FirstOrDefault(x => !x.Name.ToLower().StartsWith("keyboard"));
            }

            foreach (var button in UIDeviceButtons)
            {
                button.SetInputDevice(newDevice);
            }
        }
	
        public virtual void Exit()
        {
            OnExit.Invoke();
            disable = true;
            canvasGroup.interactable = false;
            this.ExecuteAfter(DisableDelay, () => {
                if (disable)
                {
                    gameObject.SetActive(false);
                }
            });
        }
	
        public virtual void Next()
        {
            if (NextPanel != null)
            {
                // Input stops before the delay, so Back or navigation during the transition is
                // ignored; the delayed step then exits this panel and enters the next one.
                StopInput();
                NextPanel.PreviousPanel = this;
                this.ExecuteAfter(TransitionDelay, () => {
                    Exit();
                    NextPanel.Enter();
                });
            }
        }
	
        public virtual void Previous()
        {
            if (PreviousPanel != null)
            {
                StopInput();
                OnGoToPrevious.Invoke();
                this.ExecuteAfter(PreviousTransitionDelay, () => {
                    Exit();
                    PreviousPanel.Enter();
                });
            }
        }

        public virtual void TrySetSelectedGameObject()
        {
            if (lastSelectedGameObject != null)
            {
                UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(lastSelectedGameObject);
            }
            else
            {
                // With no saved selection, the first Selectable found among the children gets
                // focus, or the selection is cleared when there is none.
                var selectable = GetComponentInChildren<UnityEngine.UI.Selectable>();

                if (UnityEngine.EventSystems.EventSystem.current != null)
                {
                    UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(selectable != null ? selectable.gameObject : null);
                }
            }
        }

        protected virtual void OnEnable()
        {
            menuActions = new MenuActions();
            menuActions.CreateDefaultBindings();
        }
	
        protected virtual void OnDisable()
        {
            menuActions.Destroy();
        }

        protected virtual void StopInput()
        {
            lastSelectedGameObject = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
            UnityEngine.EventSystems.EventSystem.current.sendNavigationEvents = false;
            StopCoroutine("Run");
        }

        /// <summary>
        /// Checks Back once per frame; Previous calls StopInput, which ends this coroutine.
        /// </summary>
        protected virtual IEnumerator Run()
        {
            while(true)
            {
                if (menuActions.Back.WasPressed)
                {
                    Previous();
                }

                yield return null;
            }
        }
    }
}
