/*
 * Base for a left/right selector on a UI Selectable. While it is the EventSystem's selected
 * object, it reads the active InControl device's direction, steps Next or Previous once per push,
 * animates the label and the matching arrow, and raises ValueChanged. Subclasses supply the option
 * storage through Label, Value, Next and Previous. Next and Previous only move the selection, and
 * Update calls NotifyValueChanged after them. The arrows are shown only while the control is
 * selected.
 */
using InControl;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Staple;

namespace WandWars
{
    [RequireComponent(typeof(Selectable))]
	public abstract class ListControl<T> : MonoBehaviour
	{
        public event Action<T> ValueChanged;
        public Text Text;

        public float ArrowSpeed = 0.15f;
        public Vector2 MoveBy = new Vector2(20, 0);
        public RectTransform NextArrow;
        public RectTransform PrevArrow;
        /// <summary>
        /// Arrow rest positions captured in Awake; each nudge moves away from these and back, so
        /// repeated presses never drift.
        /// </summary>
        private Vector3 nextInitPos;
        private Vector3 prevInitPos;

        private TwoAxisInputControl direction;
        private float analogThreshold = 0.5f;
        /// <summary>
        /// Latch that allows one step per push; it clears only once the stick's X returns inside
        /// the threshold.
        /// </summary>
        private bool beingPressed;

        public abstract string Label { get; }
        public abstract T Value { get; set; }
        
        protected abstract void Next();
        protected abstract void Previous();

        protected virtual void Awake()
        {
            nextInitPos = NextArrow.anchoredPosition3D;
            prevInitPos = PrevArrow.anchoredPosition3D;
        }

        protected virtual void Update()
        {
            if(EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
            {
                NextArrow.gameObject.SetActive(true);
                PrevArrow.gameObject.SetActive(true);

                direction = InControl.InputManager.ActiveDevice.Direction;

                // With the 0.5 threshold, an X of 0.3 re-arms the latch, while holding 0.8 keeps
                // it set and blocks repeated steps.
                if(Mathf.Abs(direction.X) <= analogThreshold)
                {
                    beingPressed = false;
                }

                if(!beingPressed && direction.Right.IsPressed && direction.Right > analogThreshold)
                {
                    beingPressed = true;
                    Next();
                    // Stops a scale effect still running so the text restarts from its current
                    // scale on rapid presses.
                    StopAllCoroutines();
                    StartCoroutine(ScaleEffect());
                    NextArrow.StopAllRoutines();
                    NextArrow.StartRoutine(MoveArrow(NextArrow, nextInitPos, MoveBy));
                    NotifyValueChanged();
                }
                else if (!beingPressed && direction.Left.IsPressed && direction.Left > analogThreshold)
                {
                    beingPressed = true;
                    Previous();
                    StopAllCoroutines();
                    StartCoroutine(ScaleEffect());
                    PrevArrow.StopAllRoutines();
                    PrevArrow.StartRoutine(MoveArrow(PrevArrow, prevInitPos, -MoveBy));
                    NotifyValueChanged();
                }
            }
            else
            {
                NextArrow.gameObject.SetActive(false);
                PrevArrow.gameObject.SetActive(false);
            }

        }

        protected virtual void NotifyValueChanged()
        {
            Text.text = Label;
            if (ValueChanged != null) ValueChanged.Invoke(Value);
        }

        protected virtual IEnumerator MoveArrow(RectTransform arrow, Vector3 initialPos, Vector2 offset)
        {
            // Each leg takes half of ArrowSpeed, so the full nudge out and back lasts ArrowSpeed
            // seconds (0.15 s by default).
            yield return arrow.StartRoutine(Auto.MoveTo(arrow, initialPos + offset.ToVector3(), ArrowSpeed * 0.5f));
            yield return arrow.StartRoutine(Auto.MoveTo(arrow, initialPos, ArrowSpeed * 0.5f));
        }

        protected virtual IEnumerator ScaleEffect()
        {
            // The text pops to 110% with a back-out ease, then returns to 100%, each half lasting
            // ArrowSpeed / 2.
            yield return StartCoroutine(Auto.ScaleTo(Text.transform, new Vector3(1.1f, 1.1f, 1f), ArrowSpeed * 0.5f, EaseType.BackOut));
            yield return StartCoroutine(Auto.ScaleTo(Text.transform, new Vector3(1f, 1f, 1f), ArrowSpeed * 0.5f));
        }
    }
}
