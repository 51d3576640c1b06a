/*
 * Paired trigger tiles: a rigidbody entering one is moved to the connected tile at the same
 * offset, and is listed on the destination so its arrival there does not send it back until it
 * leaves that trigger.
 */
using System.Collections;using System.Collections.Generic;using System.Linq;using UnityEngine;using Staple;

namespace WandWars
{
	public class TeleportTile : MonoBehaviour 
	{
		public TeleportTile ConnectedTile;

		[System.NonSerialized]
		public List<Rigidbody2D> RecentlyTeleported = new List<Rigidbody2D>();

		private void Awake()
		{
			gameObject.layer = UnitySettings.Layers.GroundDetectors;
		}

		private void OnTriggerEnter2D(Collider2D col)
		{
			if (col.attachedRigidbody != null && !RecentlyTeleported.Contains(col.attachedRigidbody))
			{
				Vector3 feetOffset = Vector3.zero;
				GameEntity entity = col.attachedRigidbody.GetComponent<GameEntity>();

				if (entity != null)
				{
					feetOffset = entity.Feet.localPosition;
				}

				Vector3 offsetFromTile = col.transform.position - transform.position;

				ConnectedTile.RecentlyTeleported.Add(col.attachedRigidbody);
				// For a GameEntity the feet's local position is subtracted, so feet at (0, -0.5)
				// raise the body by 0.5.
				col.attachedRigidbody.position = ConnectedTile.transform.position + offsetFromTile - feetOffset;
			}
		}

		private void OnTriggerExit2D(Collider2D col)
		{
			if (RecentlyTeleported.Contains(col.attachedRigidbody))
			{
				RecentlyTeleported.Remove(col.attachedRigidbody);
			}
		}
	}
}
