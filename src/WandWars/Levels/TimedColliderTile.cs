/*
 * A timed tile variant that swaps between a separate off object and on object instead of keeping
 * the off graphic visible. The off object's sprite sits on the "PlatformObjects" sorting layer
 * while the tile is off. It moves to "Default" for the whole on cycle and returns to
 * "PlatformObjects" only after the transition back to off has finished. These overrides do not
 * queue pathfinding updates the way the base tile's on and transition-to-off steps do.
 */
using System.Collections;
using UnityEngine;

namespace WandWars
{
	public class TimedColliderTile : TimedTile
	{
		private SpriteRenderer offObjectRenderer;
		private Staple.TopDown2DSorter sorter;

		protected override void Awake()
		{
			// The base Awake must run first, because it looks up the animator under OffObject and
			// the overrides below use it.
			base.Awake();

			offObjectRenderer = OffObject.GetComponent<SpriteRenderer>();

			sorter = OffObject.AddComponent<Staple.TopDown2DSorter>();
			// The offset is the negative of the off object's local height. For example, a local y
			// of 0.5 gives an OffsetY of -0.5.
			sorter.OffsetY = -OffObject.transform.localPosition.y;

			offObjectRenderer.sortingLayerName = "PlatformObjects";
		}

		protected override IEnumerator TransitionToOnAsync()
		{
			offObjectRenderer.sortingLayerName = "Default";

			animator.Play("transition_to_on");
			yield return new WaitForSeconds(TransitionToOnTime);

			SetState(TimedTileState.On);
		}

		protected override IEnumerator OnAsync()
		{
			// The off object is hidden once the tile is fully on, so only the on object shows for
			// OnTime seconds.
			OffObject.SetActive(false);
			OnObject.SetActive(true);

			yield return new WaitForSeconds(OnTime);

			SetState(TimedTileState.TransitionToOff);
		}

		protected override IEnumerator TransitionToOffAsync()
		{
			// The off object is shown before the on object is hidden, so the transition-to-off
			// animation plays on a visible object.
			OffObject.SetActive(true);
			animator.Play("transition_to_off");
			OnObject.SetActive(false);

			yield return new WaitForSeconds(TransitionToOffTime);

			// The sorting layer is restored only after the transition time has passed, so the off
			// object keeps the "Default" layer while it animates.
			offObjectRenderer.sortingLayerName = "PlatformObjects";

			SetState(TimedTileState.Off);
		}
	}
}
