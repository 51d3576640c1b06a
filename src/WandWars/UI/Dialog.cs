/*
 * Menu dialog whose option buttons live under OptionsGroup, with an arrow that glides beside
 * whichever button was last entered. Buttons come from existing children on Awake or from
 * AddOption. Each one reports entry through OnButtonEntered, which sets the arrow's target for
 * Update. Toggle either shows the dialog with input briefly held back, or hides it and can cut off
 * UI navigation, while CleanUp destroys every option and empties the list.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Staple;

namespace WandWars
{
    /// <summary>
    /// This class represents a simple dialog module where buttons of a specified type can be added and bound to unity event actions.
    /// </summary>
    public class Dialog : MonoBehaviour
    {
        /// <summary>
        /// Smoothing time for the arrow in unscaled seconds, so the arrow still moves while the
        /// game's time scale is 0.
        /// </summary>
        public float ArrowDamp = 0.1f;
        /// <summary>
        /// Horizontal offset from the button's left edge, where negative values place the arrow
        /// further left.
        /// </summary>
        public float ArrowOffset = -30f;

        public MenuButton       OptionPrefab;
        public Transform        OptionsGroup;
        public UIArrow          Arrow;

        /// <summary>
        /// Stays null until the first button entry, which leaves the arrow still.
        /// </summary>
        private MenuButton currentButton;

        private List<MenuButton>      buttons = new List<MenuButton>();
        private Vector3         arrowVelocity;

        public List<MenuButton> Buttons { get { return buttons; } }

        private void Awake()
        {
            var options = OptionsGroup.gameObject.GetComponentsInChildren<MenuButton>();

            foreach (var option in options)
            {
                buttons.Add(option);
                option.OnEnter.AddListener(OnButtonEntered);
            }
        }

        public MenuButton AddOption(string optionText, UnityAction action = null)
        {
            var option = Instantiate(OptionPrefab);

            option.transform.SetParent(OptionsGroup, false);
            // Adds a Selectable and a MenuButtonUIHelper to the copy only if they are absent.
            option.GetOrAddComponent<Selectable>();
            option.GetOrAddComponent<MenuButtonUIHelper>();

            option.ButtonText.text = optionText;

            if (action != null)
            {
                // A null action leaves the option with no OnSelect listener.
                option.OnSelect.AddListener(action);
            }

            option.OnEnter.AddListener(OnButtonEntered);

            buttons.Add(option);
            return option;
        }

        /// <summary>
        /// Clear all buttons from this dialog. Cleanup listeners and remove button game objects.
        /// </summary>
        public void CleanUp()
        {
            // Buttons found on Awake are destroyed as well as the added ones.
            foreach (var button in buttons)
            {
                button.OnSelect.RemoveAllListeners();
                button.OnEnter.RemoveAllListeners();
                Destroy(button.gameObject);
            }

            buttons.Clear();
        }

        public void Toggle(bool value, bool disableNavigation = false)
        {
            if (value)
            {               
                gameObject.SetActive(true);
                Arrow.gameObject.SetActive(false);
                // The arrow stays hidden until the next frame and is then placed beside the first
                // button, so the list needs at least one button.
                this.ExecuteNextFrame(() =>
                {
                    Arrow.transform.localPosition = GetArrowPosition(buttons[0].transform);
                    Arrow.gameObject.SetActive(true);
                });
                // Selection and navigation come back only after a delay of 0.15 unscaled seconds.
                StartCoroutine("EnableInputWithDelay");
            }
            else
            {
                if (disableNavigation)
                {
                    // With disableNavigation set, navigation stays off until a later Toggle(true)
                    // turns it back on after its delay.
                    EventSystem.current.sendNavigationEvents = false;
                    EventSystem.current.SetSelectedGameObject(null);
                }
                gameObject.SetActive(false);
            }           
        }

        void OnButtonEntered()
        {
            // Reads the event system's current selection instead of a sender, so the entered
            // button has to be the selected one and must carry a MenuButton.
            currentButton = EventSystem.current.currentSelectedGameObject.GetComponent<MenuButton>();
        }

        private void Update()
        {
            if (currentButton != null)
            {
                var targetPos = GetArrowPosition(currentButton.transform);
                Arrow.transform.localPosition = Vector3.SmoothDamp(Arrow.transform.localPosition,
                   targetPos, ref arrowVelocity, ArrowDamp, Mathf.Infinity, Time.unscaledDeltaTime);
            }
        }

        Vector3 GetArrowPosition(Transform t)
        {
            var rTransform = t as RectTransform;
            // Takes the button's left edge plus ArrowOffset, at the button's height. A button at x
            // 200 that is 160 wide, with an offset of -30, gives x 90.
            return new Vector3(rTransform.localPosition.x - rTransform.sizeDelta.x / 2 + ArrowOffset, rTransform.localPosition.y);
        }

        IEnumerator EnableInputWithDelay()
        {
            float t = 0.15f;
            while(t > 0)
            {
                t -= Time.unscaledDeltaTime;
                yield return null;
            }

            // Selects the first active button, and needs at least one button to be active.
            EventSystem.current.SetSelectedGameObject(buttons.FirstOrDefault(x => x.gameObject.activeSelf).gameObject);
            EventSystem.current.sendNavigationEvents = true;
        }
    }
}
