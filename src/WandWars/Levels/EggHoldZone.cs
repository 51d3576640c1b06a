/*
 * A circular or rectangular zone that eggs score time in. Its size is scaled by the transform's
 * local scale. Zones register in a static list and with the level's reset handlers while enabled,
 * and are reset on enable and on level reset. Each frame the zone fills its progress image from
 * TimeInsideZone and fires OnLit or OnUnlit once per change of IsEggInside. That flag is written
 * by Egg.Update, not here.
 */
using UnityEngine;
using System.Collections.Generic;
using Staple;
using UnityEngine.UI;
using UnityEngine.Events;

namespace WandWars
{
	public class EggHoldZone : MonoBehaviour, ILevelResetHandler
	{
		public enum ZoneShape
		{
			Rectangle,
			Circle
		}

		public bool Enabled = true;
		public ZoneShape Shape;
		public Vector2 Size = Vector2.one;
		public FractionFloat TimeInsideZone = new FractionFloat(0, 1, true);
		public PlayerNumber PlayerNumber;
		public Image ProgressImage;
		public UnityEvent OnLit;
		public UnityEvent OnUnlit;
		public GameObject LitGraphic;
		public GameObject UnlitGraphic;

		public static List<EggHoldZone> All = new List<EggHoldZone>();
		public bool IsEggInside { get; set; }

		Rect rect;
		bool prevIsEggInside;

		public bool IsInside(Vector2 position) {
			if (Shape == ZoneShape.Circle) {
				// A circle uses the scaled Size.x as its radius; Size.y is ignored.
				return Vector2.Distance(position, (Vector2)transform.position) <= GetSize().x;
			}
			else if (Shape == ZoneShape.Rectangle) {
				rect.center = (Vector2)transform.position;
				// For example, Size (2, 1) with local scale (3, 1) gives a 6 by 1 rectangle
				// centred on the zone.
				rect.size = GetSize();
				return rect.Contains(position);
			}

			return false;
		}

		public void SetColor(Color color) {
			LitGraphic.GetComponent<SpriteRenderer>().color = color;
			UnlitGraphic.GetComponent<SpriteRenderer>().color = color;
			ProgressImage.color = color;
		}

		public void OnLevelReset() {
			Reset();
		}

		/// <summary>
		/// prevIsEggInside is not cleared, so if the zone was lit, the next Update sees the change
		/// and fires OnUnlit.
		/// </summary>
		public virtual void Reset() {
			TimeInsideZone.Value = 0;

			if (LitGraphic != null && UnlitGraphic != null) {
				LitGraphic.SetActive(false);
				UnlitGraphic.SetActive(true);
			}
			IsEggInside = false;
		}

		protected virtual void OnEnable() {
			Reset();
			All.Add(this);
			Level.AddResetable(this);
		}

		protected virtual void OnDisable() {
			All.Remove(this);
			Level.RemoveResetable(this);
		}

		private void Update() {
			if (ProgressImage != null) {
				ProgressImage.fillAmount = TimeInsideZone.Normalized;
			}

			// Comparing with last frame's value makes OnLit and OnUnlit fire once per transition
			// rather than every frame.
			if (prevIsEggInside != IsEggInside) {
				if (IsEggInside) {
					OnLit.Invoke();
				}
				else {
					OnUnlit.Invoke();
				}
			}

			if (LitGraphic != null && UnlitGraphic != null) {
				LitGraphic.SetActive(IsEggInside);
				UnlitGraphic.SetActive(!IsEggInside);
			}

			prevIsEggInside = IsEggInside;
		}

		Vector2 GetSize() {
			var actualSize = Size;
			actualSize.x *= transform.localScale.x;
			actualSize.y *= transform.localScale.y;
			return actualSize;
		}
	}
}
