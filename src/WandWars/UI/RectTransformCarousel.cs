/*
 * Shows one MenuButton at a time from a horizontal row. The container slides so the current button
 * sits at the parent's origin, and the current button grows to full size and opacity while the
 * others collapse to zero height and fade out. Awake registers the buttons already under Container
 * and can jump to StartingItem. Each frame, Update eases the arrows, position and scales, and
 * while the carousel holds UI selection it reads left, right and accept input. SetItem changes the
 * current item and raises the change events, while SetItemInstantly also snaps the visuals.
 * buttons and selectableGraphics must stay in step.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Staple;

namespace WandWars
{
    /// <summary>
	/// A container that takes its children and lays them out horizontally. Useful for large menus and lists.
	/// </summary>
    public class RectTransformCarousel : MonoBehaviour, ISelectHandler, IDeselectHandler
    {
        public RectTransform Container;
        public MenuButton StartingItem;
        public UIArrow ArrowRight;
        public UIArrow ArrowLeft;
        public UnityEvent OnValueChanged;
        public UnityEvent OnConfirm;
        public bool ItemsAreSelectable = true;

        /// <summary>
        /// Maps each registered button to the CanvasGroup that Update and SetItemInstantly fade.
        /// Every entry in buttons needs one here, or the dictionary lookups in those loops throw.
        /// </summary>
        private Dictionary<MenuButton, CanvasGroup> selectableGraphics = new Dictionary<MenuButton, CanvasGroup>();
        private List<MenuButton> buttons = new List<MenuButton>();
        private MenuButton currentTarget;
        /// <summary>
        /// Position of currentTarget in buttons, from IndexOf, so it is -1 for a button that is not
        /// registered.
        /// </summary>
        private int currentTargetIndex;
        /// <summary>
        /// SmoothDamp's running velocity, carried from frame to frame.
        /// </summary>
        private Vector2 velocity;
        private MenuActions inputActions;
        private Vector3 targetLeftArrowScale = Vector3.one;
        private Vector3 targetRightArrowScale = Vector3.one;
        /// <summary>
        /// Set by OnSelect and OnDeselect. It decides whether arrows are enabled and whether input
        /// is read in Update.
        /// </summary>
        private bool selected;
        private CanvasGroup canvasGroup;

        public float DampAmount = 0.15f;
        public float SelectableScaleSpeed = 5f;
        public float ArrowScaleSpeed = 6f;

        public event System.Action<string> ValueChanged;

        public List<MenuButton> Buttons { get { return buttons; } }
        public int CurrentItemIndex { get { return currentTargetIndex; } }
        /// <summary>
        /// Reads by index, so it needs at least one registered button.
        /// </summary>
        public MenuButton CurrentItem { get { return buttons[currentTargetIndex]; } }
        public MenuButton PreviousItem { get; private set; }

        private void Awake()
        {
            // Grab all of the available menu buttons.
            foreach (MenuButton button in Container.gameObject.GetComponentsInChildren<MenuButton>())
            {
                // GetComponentsInChildren without includeInactive finds only active buttons, so
                // inactive ones under Container start unregistered.
                EnableButton(button);
            }
            inputActions = new MenuActions();
            inputActions.CreateDefaultBindings();

            if (StartingItem != null)
            {
                // Snaps rather than animates, so the carousel opens already centred on
                // StartingItem.
                SetItemInstantly(StartingItem);
            }

            canvasGroup = GetComponent<CanvasGroup>();
        }

        private void OnDestroy()
        {
            inputActions.Destroy();
        }

        public void Clear()
        {
            Container.DestroyChildren();
            selectableGraphics.Clear();
            buttons.Clear();
        }

        public void EnableButton(MenuButton button)
        {
            // A button already listed is ignored.
            if (!buttons.Contains(button))
            {
                button.gameObject.SetActive(true);
                buttons.Add(button);
                // Takes the first CanvasGroup found on the button or its children, so each button
                // needs at least one.
                selectableGraphics.Add(button, button.GetComponentsInChildren<CanvasGroup>()[0]);
            }
        }

        public void DisableButton(MenuButton button)
        {
            // Worked example with 4 buttons and focus at index 2. Removing index 1 moves focus to
            // 1, which is the same button now shifted down. Removing index 2 moves focus to the
            // previous button. Removing index 3 leaves focus at 2.
            int currentIndex = CurrentItemIndex;
            if (buttons.Contains(button))
            {
                // Focus needs to stay on safe item.
                if (currentIndex >= buttons.IndexOf(button)) currentIndex = Mathf.Max(0, currentIndex - 1);
                buttons.Remove(button);
                selectableGraphics.Remove(button);
                button.gameObject.SetActive(false);
            }
            // Need to wait until the next frame to select new item. Otherwise you can end up biting yourself in the ass
            // if the item we're reselecting is at the end of another loop that we haven't fully broken out of.
            this.ExecuteAfter(0.03f, () => SetItemInstantly(buttons[currentIndex]));
        }

        public void SetItemInstantly(MenuButton target)
        {
            // currentTarget is set before SetItem, so SetItem sees no change. It raises no
            // ValueChanged or OnValueChanged and calls no Exit on the old item.
            this.currentTarget = target;
            SetItem(target);

            if (target != null)
            {
                // Places Container so the target's local position lands at the parent's origin,
                // the same point Update eases toward.
                Container.localPosition = -currentTarget.transform.localPosition;

                for (int i = 0; i < buttons.Count; i++)
                {
                    var button = buttons[i];
                    var graphicGroup = selectableGraphics[button];
                    if (i == currentTargetIndex)
                    {
                        button.transform.localScale = Vector3.one;
                        graphicGroup.alpha = 1;
                    }
                    else
                    {
                        // Hidden items are flattened to zero height and stretched to 1.5 width,
                        // matching the target Update uses.
                        var targetScale = new Vector3(1.5f, 0, 1);
                        button.transform.localScale = targetScale;
                        graphicGroup.alpha = 0;
                    }
                }
                // Enter is called here because SetItem skipped it.
                target.Enter();
            }
        }

        public void Add(MenuButton button)
        {
            // Reparents without keeping world position so the button follows the container's
            // layout. Unlike EnableButton, this does not activate the button or skip one already
            // listed.
            button.transform.SetParent(Container, false);
            buttons.Add(button);
            selectableGraphics.Add(button, button.GetComponentInChildren<CanvasGroup>());
        }

        public bool SetItem(MenuButton button)
        {
            var old = currentTarget;
            currentTargetIndex = buttons.IndexOf(button);
            currentTarget = button;
            // Setting the current button again returns false and does nothing. Update relies on
            // this to give no arrow feedback at either end.
            bool changedValue = old != currentTarget;
            if (changedValue)
            {
                // Subscribers receive the new button's label text.
                if (ValueChanged != null) ValueChanged(currentTarget.ButtonText.text);
                OnValueChanged.Invoke();

                if (old != null)
                {
                    old.Exit();
                    PreviousItem = old;
                }

                currentTarget.Enter();
            }
            return changedValue;
        }

        private void Update()
        {
            if (currentTarget != null)
            {
                // At the first item the left arrow shrinks to nothing and is disabled. Otherwise
                // it is mirrored by a -1 x scale and enabled only while the carousel is selected.
                if (currentTargetIndex == 0)
                {
                    ArrowLeft.Enabled = false;
                    targetLeftArrowScale = Vector3.zero;
                }
                else
                {
                    ArrowLeft.Enabled = selected;
                    targetLeftArrowScale = new Vector3(-1, 1, 1);
                }
                // The right arrow follows the same rule at the last item.
                if (currentTargetIndex == (buttons.Count - 1))
                {
                    ArrowRight.Enabled = false;
                    targetRightArrowScale = Vector3.zero;
                }
                else
                {
                    ArrowRight.Enabled = selected;
                    targetRightArrowScale = Vector3.one;
                }

                // MoveTowards advances by ArrowScaleSpeed per second, so at 6 an arrow grows from
                // zero to full in about 1/6 s.
                ArrowLeft.transform.localScale = Vector3.MoveTowards(ArrowLeft.transform.localScale, targetLeftArrowScale, ArrowScaleSpeed * Time.deltaTime);
                ArrowRight.transform.localScale = Vector3.MoveTowards(ArrowRight.transform.localScale, targetRightArrowScale, ArrowScaleSpeed * Time.deltaTime);
				
                // Scroll towards the new value.
                var target = (Vector2)(-currentTarget.transform.localPosition);
                // DampAmount is SmoothDamp's approximate time to reach the target.
                Container.localPosition = Vector2.SmoothDamp(Container.localPosition, target, ref velocity, DampAmount);

                // Update the sizes of the graphics.
                for (int i = 0; i < buttons.Count; i++)
                {
                    var button = buttons[i];
                    var graphicGroup = selectableGraphics[button];
                    if (i == currentTargetIndex)
                    {
                        // Scale and alpha share SelectableScaleSpeed; at 5, a full fade from 0 to
                        // 1 takes 0.2 s.
                        button.transform.localScale = Vector3.MoveTowards(button.transform.localScale, Vector3.one, SelectableScaleSpeed * Time.deltaTime);
                        graphicGroup.alpha = Mathf.MoveTowards(graphicGroup.alpha, 1, SelectableScaleSpeed * Time.deltaTime);
                    }
                    else
                    {
                        var targetScale = new Vector3(1.5f, 0, 1);
                        button.transform.localScale = Vector3.MoveTowards(button.transform.localScale, targetScale, SelectableScaleSpeed * Time.deltaTime);
                        graphicGroup.alpha = Mathf.MoveTowards(graphicGroup.alpha, 0, SelectableScaleSpeed * Time.deltaTime);
                    }
                }

                // Input is read only while selected and while the EventSystem sends navigation
                // events, which ScoreScreen switches off when it finishes.
                if (selected && EventSystem.current.sendNavigationEvents)
                {
                    if (inputActions.Left.WasPressed)
                    {
                        // Clamping keeps the index in range. Pressing left at index 0 sets the
                        // same item, SetItem returns false, and the arrow does not react.
                        if (SetItem(buttons[Mathf.Clamp(currentTargetIndex - 1, 0, buttons.Count - 1)]))
                        {
                            ArrowLeft.Interact();
                        }
                    }
                    else if (inputActions.Right.WasPressed)
                    {
                        if (SetItem(buttons[Mathf.Clamp(currentTargetIndex + 1, 0, buttons.Count - 1)]))
                        {
                            ArrowRight.Interact();
                        }
                    }

                    if (ItemsAreSelectable && inputActions.Accept.WasPressed)
                    {
                        OnConfirm.Invoke();
                        currentTarget.Select();
                    }
                }
            }
        }

        /// <summary>
        /// Gaining selection re-enters the current item and losing it exits the item, so its
        /// highlight follows focus.
        /// </summary>
        public void OnSelect(BaseEventData eventData)
        {
            Select();
            if (currentTarget != null) currentTarget.Enter();
        }

        public void OnDeselect(BaseEventData eventData)
        {
            Deselect();
            if (currentTarget != null) currentTarget.Exit();
        }

        public void Select()
        {
            selected = true;
        }

        public void Deselect()
        {
            selected = false;
        }

        /// <summary>
        /// Only hides and blocks interaction. The object stays active and Update keeps running.
        /// </summary>
        public void Hide()
        {
            if (canvasGroup != null) 
            {
                canvasGroup.alpha = 0;
                canvasGroup.interactable = false;
            }
        }

        public void Show()
        {
            if (canvasGroup != null) 
            {
                canvasGroup.alpha = 1;
                canvasGroup.interactable = true;
            }
        }
    }
}
