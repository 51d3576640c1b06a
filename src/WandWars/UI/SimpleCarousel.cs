/*
 * Option picker bound to an outside setting through a getter and setter delegate pair. On Start it
 * maps each item's value, reads the current setting to pick the starting item, and writes that
 * item straight back through the setter. While the picker is selected and enabled, input steps the
 * index without wrapping. Only a real change plays the arrow, the teleport effect and
 * OnValueChanged. Arrows grow in when the picker is selected and shrink away at either end of the
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using InControl;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace WandWars
{


	public class SimpleCarousel : MonoBehaviour, ISubmitHandler, ISelectHandler, IDeselectHandler
	{
		/// <summary>
		/// Static, so every carousel shares one action set, created by the first Awake.
		/// </summary>
		private static MenuActions menuActions;

		public Action<object> ValueBindingSetter;
		public Func<object> ValueBindingGetter;
		public List<ListItem> Items = new List<ListItem>();
		public bool UseVerticalActions;
		public bool Enabled = true;
		public Text Label;
		public Text TextValue;
		public Image ImageValue;
		public UIArrow LeftArrow;
		public UIArrow RightArrow;
		public float ArrowScaleSpeed = 10;
		public float MinArrowOffset = 20;
		public float ArrowPadding = 10;
		public CarouselTeleportEffect TeleportEffect;
		public UnityEvent OnValueChanged;
		public Action OnPressed;

		/// <summary>
		/// Keyed by item value. Dictionary.Add throws on a duplicate or null key, so each Value
		/// must be distinct and non-null.
		/// </summary>
		private Dictionary<System.Object, ListItem> itemsByObject = new Dictionary<System.Object, ListItem>();
		private int currentIndex;
		private bool selected;
		private Vector3 initialLeftArrowScale;
		private Vector3 initialRightArrowScale;


		public class ListItem
		{
			public string Label;
			public System.Object Value;
			public Sprite Sprite;
		}

		public System.Object Value
		{
			get
			{
				return Items[currentIndex].Value;
			}
		}

		void Awake()
		{
			initialLeftArrowScale = LeftArrow.transform.localScale;
			initialRightArrowScale = RightArrow.transform.localScale;
			LeftArrow.transform.localScale = Vector3.zero;
			RightArrow.transform.localScale = Vector3.zero;

			if (menuActions == null)
			{
				menuActions = new MenuActions();
				menuActions.CreateDefaultBindings();
			}
		}

		void Start()
		{
			InitializeItems();
		}

		public void InitializeItems()
		{
			// Copies into a fresh list, so later edits to the list object assigned before Start no
			// longer reach the carousel.
			Items = Items.ToList();
			// With no items, the bindings are never read or written.
			if (Items.Count <= 0)
			{
				return;
			}
			foreach (var item in Items)
			{
				itemsByObject.Add(item.Value, item);
			}

			SetCurrentIndex();
			// Also pushes the value through ValueBindingSetter even when it is unchanged, so both
			// delegates must be assigned before Start.
			SetItem(currentIndex);

			if (!UseVerticalActions)
			{
				PositionArrows();
			}
		}

		private void SetCurrentIndex()
		{
			var value = ValueBindingGetter();

			ListItem item = null;
			if (itemsByObject.TryGetValue(value, out item))
			{
				currentIndex = Items.IndexOf(item);
			}
			else
			{
				// A value that matches no item falls back to the first item, which SetItem then
				// writes back.
				currentIndex = 0;
			}
		}
		void Update()
		{
			if (Enabled && selected)
			{
				var nextAction = UseVerticalActions ? menuActions.Up : menuActions.Right;
				var previousAction = UseVerticalActions ? menuActions.Down : menuActions.Left;

				if (previousAction.WasPressed)
				{
					// SetItem clamps, so pressing previous at index 0 returns false and plays
					// nothing.
					if (SetItem(currentIndex - 1))
					{
						LeftArrow.Interact();
						TeleportEffect.Play();
						OnValueChanged.Invoke();
					}
				}
				else if (nextAction.WasPressed)
				{
					if (SetItem(currentIndex + 1))
					{
						RightArrow.Interact();
						TeleportEffect.Play();
						OnValueChanged.Invoke();
					}
				}
			}

			// With three items at index 2, the right arrow shrinks to zero while the left one
			// grows back to its original scale, at ArrowScaleSpeed per second.
			var leftScale = selected && currentIndex != 0 ? initialLeftArrowScale : Vector3.zero;
			LeftArrow.transform.localScale = Vector3.MoveTowards(LeftArrow.transform.localScale, leftScale, ArrowScaleSpeed * Time.deltaTime);

			var rightScale = selected && currentIndex != Items.Count - 1 ? initialRightArrowScale : Vector3.zero;
			RightArrow.transform.localScale = Vector3.MoveTowards(RightArrow.transform.localScale, rightScale, ArrowScaleSpeed * Time.deltaTime);
		}

		private bool SetItem(int index)
		{
			index = Mathf.Clamp(index, 0, Items.Count - 1);

			var previousIndex = currentIndex;
			currentIndex = index;

			var item = Items[currentIndex];

			TextValue.text = item.Label;

			if (ImageValue != null && item.Sprite != null)
			{
				ImageValue.sprite = item.Sprite;
				ImageValue.SetNativeSize();
			}

			ValueBindingSetter(item.Value);

			// True only when the clamped index differs from the old one.
			return previousIndex != currentIndex;
		}

		private void PositionArrows()
		{
			// Picks the label with the most characters, not the widest in pixels.
			var longestItem = Items.OrderByDescending(x => x.Label.Length).First();

			TextGenerationSettings generationSettings = TextValue.GetGenerationSettings(new Vector2(-1000, 1000));
			float width = TextValue.cachedTextGenerator.GetPreferredWidth(longestItem.Label, generationSettings);
			// Converts generator pixels into canvas units. For example, a width of 120 gives
			// max(60, MinArrowOffset 20) + ArrowPadding 10 = 70, placing the arrows at -70 and
			// +70.
			width /= TextValue.canvas.GetComponent<CanvasScaler>().dynamicPixelsPerUnit;



			Vector3 arrowPosition = Vector3.zero;
			arrowPosition.x = Mathf.Max(width / 2, MinArrowOffset);
			arrowPosition.x += ArrowPadding;

			(LeftArrow.transform as RectTransform).anchoredPosition = -arrowPosition;
			(RightArrow.transform as RectTransform).anchoredPosition = arrowPosition;
		}

		public void Refresh()
		{
			// Re-reads the bound value after it has changed elsewhere.
			SetCurrentIndex();
			SetItem(currentIndex);
		}




		public void OnSelect(BaseEventData eventData)
		{
			selected = true;
		}

		public void OnDeselect(BaseEventData eventData)
		{
			selected = false;
		}

		public void Deselect()
		{
			selected = false;
		}

		public void OnSubmit(BaseEventData eventData)
		{
			if (OnPressed != null)
				OnPressed();
		}
	}
}
