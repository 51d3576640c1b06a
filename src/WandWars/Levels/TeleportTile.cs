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
			gameObject.layer = 19;
		}

		private void OnTriggerEnter2D(Collider2D col)
		{
			if (col.attachedRigidbody != null && !RecentlyTeleported.Contains(col.attachedRigidbody))
			{
				Vector3 offsetFromTile = Vector3.zero;
				GameEntity entity = col.attachedRigidbody.GetComponent<GameEntity>();

				if (entity != null)
				{
					offsetFromTile = entity.Feet.localPosition;
				}

				Vector3 gap = col.transform.position - transform.position;

				ConnectedTile.RecentlyTeleported.Add(col.attachedRigidbody);
				col.attachedRigidbody.position = ConnectedTile.transform.position + gap - offsetFromTile;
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
